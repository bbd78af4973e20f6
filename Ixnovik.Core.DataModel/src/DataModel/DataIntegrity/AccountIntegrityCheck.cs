
/*
 * Integrity rules for Account entities that accept every account: validity, publishing and
 * receiving each return true unconditionally.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
	public class AccountIntegrityCheck : ITypedIntegrityCheck<Account>
	{
		public bool IsValid(Account account)
		{
			return true;
		}

		public bool CanPublish (Account account)
		{
			return true;
		}

		public bool CanReceive (Account account)
		{
			return true;
		}
	}
}
