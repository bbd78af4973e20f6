/*
 * MvvmCross messenger message carrying MQTT connection state; its internal setters and constructor
 * mean only this assembly creates and fills it.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace Ixnovik.Core.Background.Messages
{
	public class MqttConnectionStatusMessage : MvxMessage
	{
		public MqttConnectionStatus Status { get; internal set;}
		public bool IsIdle { get; internal set;}
		public bool MessageSent { get; internal set;}
		public bool MessageReceived { get; internal set;}

		internal MqttConnectionStatusMessage(object sender) : base(sender) { }
	}
}
