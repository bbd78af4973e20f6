
/*
 * Integrity rules for Contact. A contact is valid with Account, Company and CreatedBy loaded.
 * Publishing needs all three global ids plus a global address id when a local address is set.
 * Receiving needs the three local ids.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
	public class ContactIntegrityCheck : ITypedIntegrityCheck<Contact>
	{
		public bool IsValid(Contact contact)
		{
			if (contact.Account == null) {
				return false;
			}

			if (contact.Company == null) {
				return false;
			}

			if (contact.CreatedBy == null) {
				return false;
			}

			return true;
		}

		public bool CanPublish (Contact contact)
		{
			if (contact.GlobalAccountId == 0) {
				return false;
			}

			if (contact.GlobalCompanyId == 0) {
				return false;
			}

			if (contact.GlobalCreatedById == 0) {
				return false;
			}

			// The address is optional. Only a positive local id demands a global one, so zero or
			// negative LocalAddressId passes.
			if (contact.LocalAddressId > 0 && contact.GlobalAddressId == 0) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// The address link is not checked on the receiving side.
		/// </summary>
		public bool CanReceive (Contact contact)
		{
			if (contact.LocalAccountId == 0) {
				return false;
			}

			if (contact.LocalCompanyId == 0) {
				return false;
			}

			if (contact.LocalCreatedById == 0) {
				return false;
			}

			return true;
		}
	}
}
