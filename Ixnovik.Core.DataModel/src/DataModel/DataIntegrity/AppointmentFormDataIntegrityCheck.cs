
/*
 * Integrity rules for the link between an appointment and its form data. A link is valid when both
 * related objects are loaded.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
	public class AppointmentFormDataIntegrityCheck : ITypedIntegrityCheck<AppointmentFormData>
	{
		public bool IsValid (AppointmentFormData appointmentFormData)
		{
			if (appointmentFormData.Appointment == null) {
				return false;
			}

			if (appointmentFormData.FormData == null) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Both ends must carry a nonzero global id; for example GlobalAppointmentId 5 with
		/// GlobalFormDataId 0 is rejected.
		/// </summary>
		public bool CanPublish (AppointmentFormData appointmentFormData)
		{
			if (appointmentFormData.GlobalAppointmentId == 0) {
				return false;
			}

			if (appointmentFormData.GlobalFormDataId == 0) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Mirrors CanPublish on the local side: both local ids must be nonzero before an incoming
		/// link is accepted.
		/// </summary>
		public bool CanReceive (AppointmentFormData appointmentFormData)
		{
			if (appointmentFormData.LocalAppointmentId == 0) {
				return false;
			}

			if (appointmentFormData.LocalFormDataId == 0) {
				return false;
			}

			return true;
		}
	}
}
