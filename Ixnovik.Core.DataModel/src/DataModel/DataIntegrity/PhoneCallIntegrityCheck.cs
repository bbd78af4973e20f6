/*
 * Checks a phone call. IsValid needs the Account and Appointment objects, and CanReceive needs the
 * local account and appointment ids. CanPublish needs the global appointment id and applies an
 * address rule.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class PhoneCallIntegrityCheck : ITypedIntegrityCheck<PhoneCall>
    {
        public bool IsValid(PhoneCall phoneCall)
        {
            if (phoneCall.Account == null)
            {
                return false;
            }

            if (phoneCall.Appointment == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(PhoneCall phoneCall)
        {
            // The address is optional, but a local one must already have its global id. For
            // example, LocalAddressId 5 with GlobalAddressId 0 is refused, while both set to 0
            // passes.
            if (phoneCall.GlobalAddressId == 0 && phoneCall.LocalAddressId > 0)
            {
                return false;
            }

            if (phoneCall.GlobalAppointmentId == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(PhoneCall phoneCall)
        {
            if (phoneCall.LocalAccountId == 0)
            {
                return false;
            }

            if (phoneCall.LocalAppointmentId == 0)
            {
                return false;
            }

            return true;
        }
    }
}
