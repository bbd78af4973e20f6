namespace Ixnovik.Core.Messages
{
	/// <summary>
	/// Change notice for an appointment; Created tells a new record from an update.
	/// </summary>
	public class AppointmentMessage : BaseModelMessage
	{
		public AppointmentMessage(DataModel.Appointment appointment, bool created)
			: base(appointment, created)
		{
		}
	}
}
