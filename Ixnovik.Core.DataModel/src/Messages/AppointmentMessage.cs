/*
 * Typed model message for an appointment; Sender casts the base sender back to Appointment.
 */
namespace Ixnovik.Core.Messages
{
	public class AppointmentMessage : BaseModelMessage
	{
		public new DataModel.Appointment Sender => (DataModel.Appointment)base.Sender;

		public AppointmentMessage(DataModel.Appointment appointment, bool created)
			: base(appointment, created)
		{
		}
	}
}
