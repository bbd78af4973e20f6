
/*
 * Checks a working-day record against its owning account: IsValid needs Account loaded, CanPublish
 * a nonzero GlobalAccountId and CanReceive a nonzero LocalAccountId.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
	public class AccountWorkingDayIntegrityCheck : ITypedIntegrityCheck<AccountWorkingDay>
	{
		public bool IsValid(AccountWorkingDay accountWorkingDay)
		{
			// Only the loaded Account object is tested here; the id fields matter only to the sync
			// checks below.
			if (accountWorkingDay.Account == null) {
				return false;
			}

			return true;
		}

		public bool CanPublish (AccountWorkingDay accountWorkingDay)
		{
			// Publishing needs the account's server id; receiving needs its local id.
			if (accountWorkingDay.GlobalAccountId == 0) {
				return false;
			}

			return true;
		}

		public bool CanReceive (AccountWorkingDay accountWorkingDay)
		{
			if (accountWorkingDay.LocalAccountId == 0) {
				return false;
			}

			return true;
		}
	}
}
