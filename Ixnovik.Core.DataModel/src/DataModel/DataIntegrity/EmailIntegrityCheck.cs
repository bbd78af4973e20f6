/*
 * Validates an email record. IsValid needs a loaded Account plus at least one owner among Company,
 * Address, Contact and UserProfile. CanPublish needs at least one nonzero global owner id and does
 * not look at the account. CanReceive needs a nonzero local account id and at least one nonzero
 * local owner id.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class EmailIntegrityCheck : ITypedIntegrityCheck<Email>
    {
        public bool IsValid(Email email)
        {
            if (email.Account == null)
            {
                return false;
            }

            // An email with only a Contact loaded passes; it fails only when all four are null.
            if (email.Company == null && email.Address == null && email.Contact == null && email.UserProfile == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(Email email)
        {
            if (email.GlobalCompanyId == 0
                && email.GlobalAddressId == 0
                && email.GlobalContactId == 0
                && email.GlobalUserProfileId == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(Email email)
        {
            if (email.LocalAccountId == 0)
            {
                return false;
            }

            if (email.LocalCompanyId == 0
                && email.LocalAddressId == 0
                && email.LocalContactId == 0
                && email.LocalUserProfileId == 0)
            {
                return false;
            }

            return true;
        }
    }
}
