/*
 * Links an appointment to an indexed SendTime, keeping the appointment reference both as a local
 * foreign key with a OneToOne object and as an indexed global id.
 */
using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Platform;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Plugins.File;
using Ixnovik.Core.DataModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
	public class SendEmail : BaseModel
	{
		[ForeignKeyAttribute(typeof(Appointment))]
		public int LocalAppointmentId { get; set;}

		[Indexed]
		public int GlobalAppointmentId { get; set; }

		[OneToOne]
		public Appointment Appointment { get; set; }

		[Indexed]
		public DateTime SendTime {get; set;}
	}
}
