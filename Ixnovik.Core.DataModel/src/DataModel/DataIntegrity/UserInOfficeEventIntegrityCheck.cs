/*
 * Checks an in-office event for a user. IsValid needs the Account and User objects loaded, and
 * CanReceive needs the local account and user ids. CanPublish reads only the global user id, so
 * the account's global id does not affect publishing.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class UserInOfficeEventIntegrityCheck : ITypedIntegrityCheck<UserInOfficeEvent>
    {
        public bool IsValid(UserInOfficeEvent userInOfficeEvent)
        {
            if (userInOfficeEvent.Account == null)
            {
                return false;
            }

            if (userInOfficeEvent.User == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(UserInOfficeEvent userInOfficeEvent)
        {
            if (userInOfficeEvent.GlobalUserId == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(UserInOfficeEvent userInOfficeEvent)
        {
            if (userInOfficeEvent.LocalAccountId == 0)
            {
                return false;
            }

            if (userInOfficeEvent.LocalUserId == 0)
            {
                return false;
            }

            return true;
        }
    }
}
