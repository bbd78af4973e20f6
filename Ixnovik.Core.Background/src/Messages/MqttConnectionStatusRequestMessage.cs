/*
 * Carries no data, so subscribers react to its type alone.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Ixnovik.Core.Background.Messages
{
	public class MqttConnectionStatusRequestMessage : MvxMessage
	{
		public MqttConnectionStatusRequestMessage(object sender) : base (sender) { }
	}
}
