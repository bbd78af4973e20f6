/*
 * Typed model message for a phone call; Sender casts the base sender back to PhoneCall.
 */
namespace Ixnovik.Core.Messages
{
	public class PhoneCallMessage : BaseModelMessage
	{
		public new DataModel.PhoneCall Sender => (DataModel.PhoneCall)base.Sender;

		public PhoneCallMessage(DataModel.PhoneCall phoneCall, bool created)
			: base(phoneCall, created)
		{
		}
	}
}
