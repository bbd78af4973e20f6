
/*
 * Integrity rules for Appointment. An appointment is valid when Account, Person and Company are
 * loaded. Publishing and receiving need the required ids on the matching side. The optional
 * contact and origin suggestion links only have to be resolved on that side when they are present.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
	public class AppointmentIntegrityCheck : ITypedIntegrityCheck<Appointment>
	{
		public bool IsValid(Appointment appointment)
		{
			if (appointment.Account == null) {
				return false;
			}

			if (appointment.Person == null) {
				return false;
			}

			if (appointment.Company == null) {
				return false;
			}

			return true;
		}

		public bool CanPublish (Appointment appointment)
		{
			if (appointment.GlobalPersonId == 0) {
				return false;
			}

			if (appointment.GlobalCompanyId == 0) {
				return false;
			}

			// Optional link: LocalOriginSuggestionId 0 passes, but a set local id needs its global
			// id too. For example, local 7 with global 0 is rejected.
			if (appointment.LocalOriginSuggestionId != 0 && appointment.GlobalOriginSuggestionId == 0) {
				return false;
			}

			// Same optional-link rule for the contact: a contact known locally must already have a
			// global id before the appointment can be published.
			if (appointment.LocalContactId != 0 && appointment.GlobalContactId == 0) {
				return false;
			}

			return true;
		}

		public bool CanReceive (Appointment appointment)
		{
			// Unlike CanPublish, the account id is required on the receiving side.
			if (appointment.LocalAccountId == 0) {
				return false;
			}

			if (appointment.LocalPersonId == 0) {
				return false;
			}

			if (appointment.LocalCompanyId == 0) {
				return false;
			}

			// Reverse of the publish rule: a contact or suggestion referenced globally must
			// already exist locally, otherwise the incoming appointment is refused.
			if (appointment.GlobalContactId != 0 && appointment.LocalContactId == 0) {
				return false;
			}

			if (appointment.GlobalOriginSuggestionId != 0 && appointment.LocalOriginSuggestionId == 0) {
				return false;
			}

			return true;
		}
	}
}
