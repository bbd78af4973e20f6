/*
 * Link row that ties one appointment to one custom form data record. Each side is held by a local
 * foreign key, an indexed global id, and a navigation property resolved through that local key.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using SQLite;
using System.Net.Http;

namespace Ixnovik.Core.DataModel
{
	public class AppointmentFormData : BaseModel
	{
		[ForeignKey(typeof(Appointment))]
		public int LocalAppointmentId{ get; set; }

		[Indexed]
		public int GlobalAppointmentId{ get; set; }

		[ManyToOne("LocalAppointmentId")]
		public Appointment Appointment{ get; set; }

		[ForeignKey(typeof(CustomFormData))]
		public int LocalFormDataId{ get; set; }

		[Indexed]
		public int GlobalFormDataId{ get; set; }

		[ManyToOne("LocalFormDataId")]
		public CustomFormData FormData{ get; set; }
	}
}
