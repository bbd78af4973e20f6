
/*
 * Integrity rules for appointment confirmation emails: valid with Account and Appointment loaded,
 * publishable once GlobalAppointmentId is nonzero, and never receivable.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
	public class AppointmentConfirmationEmailIntegrityCheck : ITypedIntegrityCheck<AppointmentConfirmationEmail>
	{
		public bool IsValid(AppointmentConfirmationEmail appointment)
		{
			if (appointment.Account == null) {
				return false;
			}

			if (appointment.Appointment == null) {
				return false;
			}

			return true;
		}

		public bool CanPublish (AppointmentConfirmationEmail appointment)
		{
			if (appointment.GlobalAppointmentId == 0) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns false for every input, so no confirmation email passes the receive check.
		/// </summary>
		public bool CanReceive (AppointmentConfirmationEmail appointment)
		{
			return false;
		}
	}
}
