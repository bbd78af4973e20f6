
/*
 * Integrity rules for Address entities. An address is valid once its Account and Company objects
 * are loaded. It can be published only when both global ids are set, and received only when both
 * local ids are set.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
	public class AddressIntegrityCheck : ITypedIntegrityCheck<Address>
	{
		public bool IsValid(Address address)
		{
			if (address.Account == null) {
				return false;
			}

			if (address.Company == null) {
				return false;
			}

			return true;
		}

		public bool CanPublish (Address address)
		{
			// A zero id counts as unset, so either missing global id blocks publishing.
			if (address.GlobalAccountId == 0) {
				return false;
			}

			if (address.GlobalCompanyId == 0) {
				return false;
			}

			return true;
		}

		public bool CanReceive (Address address)
		{
			if (address.LocalAccountId == 0) {
				return false;
			}

			if (address.LocalCompanyId == 0) {
				return false;
			}

			return true;
		}
	}
}
