/*
 * Checks a send-email record against its account and appointment. IsValid needs both objects
 * loaded, CanPublish needs both global ids nonzero, and CanReceive needs both local ids nonzero.
 * Each method tests the account first and returns false at the first missing link.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class SendEmailIntegrityCheck : ITypedIntegrityCheck<SendEmail>
    {
        public bool IsValid(SendEmail sendEmail)
        {
            if (sendEmail.Account == null)
            {
                return false;
            }

            if (sendEmail.Appointment == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(SendEmail sendEmail)
        {
            if (sendEmail.GlobalAccountId == 0)
            {
                return false;
            }

            if (sendEmail.GlobalAppointmentId == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(SendEmail sendEmail)
        {
            if (sendEmail.LocalAccountId == 0)
            {
                return false;
            }

            if (sendEmail.LocalAppointmentId == 0)
            {
                return false;
            }

            return true;
        }
    }
}
