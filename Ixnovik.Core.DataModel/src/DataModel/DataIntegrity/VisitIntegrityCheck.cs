/*
 * Checks a visit. IsValid needs the Account, Appointment and Address objects loaded, and
 * CanReceive needs the three matching local ids. CanPublish needs the global appointment id and
 * treats the address as optional, refusing only an address that is known locally but has no global
 * id yet.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class VisitIntegrityCheck : ITypedIntegrityCheck<Visit>
    {
        public bool IsValid(Visit visit)
        {
            if (visit.Account == null)
            {
                return false;
            }

            if (visit.Appointment == null)
            {
                return false;
            }

            if (visit.Address == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(Visit visit)
        {
            if (visit.GlobalAppointmentId == 0)
            {
                return false;
            }

            // For example, LocalAddressId 8 with GlobalAddressId 0 is refused, while
            // LocalAddressId 0 passes whatever the global id is.
            if (visit.LocalAddressId != 0 && visit.GlobalAddressId == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(Visit visit)
        {
            if (visit.LocalAccountId == 0)
            {
                return false;
            }

            if (visit.LocalAppointmentId == 0)
            {
                return false;
            }

            if (visit.LocalAddressId == 0)
            {
                return false;
            }

            return true;
        }
    }
}
