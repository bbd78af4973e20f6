/*
 * Checks a scheduling record. IsValid needs the Account and Appointment objects loaded, and
 * CanReceive needs the local account and appointment ids. CanPublish looks at the global
 * appointment id alone, so a record whose account has no global id can still pass it.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class SchedulingIntegrityCheck : ITypedIntegrityCheck<Scheduling>
    {
        public bool IsValid(Scheduling scheduling)
        {
            if (scheduling.Account == null)
            {
                return false;
            }

            if (scheduling.Appointment == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(Scheduling scheduling)
        {
            if (scheduling.GlobalAppointmentId == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(Scheduling scheduling)
        {
            if (scheduling.LocalAccountId == 0)
            {
                return false;
            }

            if (scheduling.LocalAppointmentId == 0)
            {
                return false;
            }

            return true;
        }
    }
}
