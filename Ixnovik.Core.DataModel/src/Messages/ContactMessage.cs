/*
 * Typed model message for a contact, whose Sender is cast back to Contact.
 */
namespace Ixnovik.Core.Messages
{
	public class ContactMessage : BaseModelMessage
	{
		public new DataModel.Contact Sender => (DataModel.Contact)base.Sender;

		public ContactMessage(DataModel.Contact contact, bool created)
			: base(contact, created)
		{
		}
	}
}
