
/*
 * Integrity rules for CompanyPermission: valid with Account and Company loaded, publishable with
 * both global ids set, receivable with only the local account id set.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
	public class CompanyPermissionIntegrityCheck : ITypedIntegrityCheck<CompanyPermission>
	{
		public bool IsValid(CompanyPermission perm)
		{
			if (perm.Account == null) {
				return false;
			}

			if (perm.Company == null) {
				return false;
			}

			return true;
		}

		public bool CanPublish (CompanyPermission perm)
		{
			if (perm.GlobalAccountId == 0) {
				return false;
			}

			if (perm.GlobalCompanyId == 0) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Unlike CanPublish, the company id is not checked here; LocalCompanyId may still be zero.
		/// </summary>
		public bool CanReceive (CompanyPermission perm)
		{
			if (perm.LocalAccountId == 0) {
				return false;
			}

			return true;
		}
	}
}
