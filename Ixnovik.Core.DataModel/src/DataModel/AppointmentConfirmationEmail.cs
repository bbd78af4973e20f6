/*
 * Holds a name and an email address tied to one appointment through a local foreign key, an
 * indexed global id and a navigation property over the local key.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
	public class AppointmentConfirmationEmail : BaseModel
	{
		public string Name { get; set; }
		public string Email { get; set; }

		[ForeignKey(typeof(Appointment))]
		public int LocalAppointmentId{ get; set; }

		[Indexed]
		public int GlobalAppointmentId{ get; set; }

		[ManyToOne("LocalAppointmentId")]
		public Appointment Appointment{ get; set; }
	}
}
