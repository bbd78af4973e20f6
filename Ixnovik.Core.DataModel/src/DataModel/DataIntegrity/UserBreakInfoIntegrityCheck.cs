/*
 * Checks a user's break record. IsValid needs the Account and User objects loaded, and CanPublish
 * needs both global ids nonzero. CanReceive accepts every record without reading it, so incoming
 * break records are never refused here.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class UserBreakInfoIntegrityCheck : ITypedIntegrityCheck<UserBreakInfo>
    {
        public bool IsValid(UserBreakInfo breakInfo)
        {
            if (breakInfo.Account == null)
            {
                return false;
            }

            if (breakInfo.User == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(UserBreakInfo breakInfo)
        {
            if (breakInfo.GlobalAccountId == 0)
            {
                return false;
            }

            if (breakInfo.GlobalUserId == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(UserBreakInfo element)
        {
            return true;
        }
    }
}
