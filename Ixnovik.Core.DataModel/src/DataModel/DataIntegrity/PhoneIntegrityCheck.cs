/*
 * Checks a phone number against its owners. IsValid needs a loaded Account and at least one owner
 * among UserProfile, Company, Address and Contact. CanPublish needs at least one nonzero global
 * owner id. CanReceive needs a nonzero local account id plus at least one nonzero local owner id.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class PhoneIntegrityCheck : ITypedIntegrityCheck<Phone>
    {
        public bool IsValid(Phone phone)
        {
            if (phone.Account == null)
            {
                return false;
            }

            if (phone.UserProfile == null && phone.Company == null && phone.Address == null && phone.Contact == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(Phone phone)
        {
            if (phone.GlobalAddressId == 0
                && phone.GlobalCompanyId == 0
                && phone.GlobalContactId == 0
                && phone.GlobalUserProfileId == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(Phone phone)
        {
            if (phone.LocalAccountId == 0)
            {
                return false;
            }

            // The check fails only when all four are zero; LocalContactId 3 on its own is enough.
            if (phone.LocalAddressId == 0
                && phone.LocalCompanyId == 0
                && phone.LocalContactId == 0
                && phone.LocalUserProfileId == 0)
            {
                return false;
            }

            return true;
        }
    }
}
