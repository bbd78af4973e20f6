/*
 * Holds an appointment's scheduled start and end plus lateness data, and snaps the planned span to
 * a fixed set of durations.
 */
using System;
using System.Collections.Generic;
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
using Ixnovik.Core.DataModel.Serializers;

namespace Ixnovik.Core.DataModel
{
	public class Scheduling : BaseModel
	{
		[Indexed]
		public DateTime Beginning { get; set; }

		public DateTime End { get; set; }

		[Indexed]
		public Boolean Late { get; set; }

		[ForeignKeyAttribute(typeof(Appointment))]
		public int LocalAppointmentId { get; set; }

		[Indexed]
		public int GlobalAppointmentId { get; set; }

		[ManyToOne("LocalAppointmentId")]
		public Appointment Appointment { get; set; }

		public DateTime SchedulingTime { get; set; }

		public DateTime LatenessTimestamp { get; set; }

		/// <summary>
		/// Returns the first listed duration that, added to Beginning, reaches End. Example:
		/// Beginning 9:00 and End 9:40 skip 15 and 30 and return 45. Unset times or a span over 120
		/// minutes give 60; End at or before Beginning gives 15.
		/// </summary>
		public TimeSpan Duration ()
		{
			if (Beginning == default(DateTime) || End == default(DateTime)) {
				return GetDefaultDuration ();
			}

			foreach (var duration in GetDurations()) {
				if (Beginning.Add (duration) >= End) {
					return duration;
				}
			}

			return GetDefaultDuration ();
		}

		/// <summary>
		/// Ascending order matters: Duration returns the first match, so it picks the smallest
		/// covering step.
		/// </summary>
		public static List<TimeSpan> GetDurations ()
		{
			return new List<TimeSpan >{
				TimeSpan.FromMinutes (15),
				TimeSpan.FromMinutes (30),
				TimeSpan.FromMinutes (45),
				TimeSpan.FromMinutes (60),
				TimeSpan.FromMinutes (75),
				TimeSpan.FromMinutes (90),
				TimeSpan.FromMinutes (105),
				TimeSpan.FromMinutes (120)
			};
		}

		public static TimeSpan GetDefaultDuration ()
		{
			return TimeSpan.FromMinutes (60);
		}
	}
}
