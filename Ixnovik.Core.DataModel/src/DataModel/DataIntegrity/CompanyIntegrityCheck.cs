
/*
 * Integrity rules for Company. Validity demands a loaded Account and at least one appointment,
 * address and contact. Publishing and receiving look only at the account id on the matching side.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
	public class CompanyIntegrityCheck : ITypedIntegrityCheck<Company>
	{
		public bool IsValid(Company company)
		{
			if (company.Account == null) {
				return false;
			}

			// Each collection is checked for null before Count so that an unloaded relationship
			// fails instead of throwing. An empty list also fails, so a company with no
			// appointments is invalid.
			if (company.Appointments == null) {
				return false;
			}

			if (company.Appointments.Count == 0) {
				return false;
			}

			if (company.Addresses == null) {
				return false;
			}

			if (company.Addresses.Count == 0) {
				return false;
			}

			if (company.Contacts == null) {
				return false;
			}

			if (company.Contacts.Count == 0) {
				return false;
			}

			return true;
		}


		public bool CanPublish (Company company)
		{
			if (company.GlobalAccountId == 0) {
				return false;
			}

			return true;
		}

		public bool CanReceive (Company company)
		{
			if (company.LocalAccountId == 0) {
				return false;
			}

			return true;
		}
	}
}
