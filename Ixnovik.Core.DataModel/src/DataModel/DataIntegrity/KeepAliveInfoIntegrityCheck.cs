/*
 * Checks keep-alive records against their account and user links. IsValid needs both navigation
 * objects loaded, CanPublish needs both global ids nonzero, and CanReceive needs both local ids
 * nonzero. Each method checks the account first and returns false at the first failure.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class KeepAliveInfoIntegrityCheck : ITypedIntegrityCheck<KeepAliveInfo>
    {
        public bool IsValid(KeepAliveInfo keepAliveInfo)
        {
            if (keepAliveInfo.Account == null)
            {
                return false;
            }

            if (keepAliveInfo.User == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(KeepAliveInfo keepAliveInfo)
        {
            if (keepAliveInfo.GlobalAccountId == 0)
            {
                return false;
            }

            if (keepAliveInfo.GlobalUserId == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(KeepAliveInfo keepAliveInfo)
        {
            if (keepAliveInfo.LocalAccountId == 0)
            {
                return false;
            }

            if (keepAliveInfo.LocalUserId == 0)
            {
                return false;
            }

            return true;
        }
    }
}
