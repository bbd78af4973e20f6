/*
 * Logs a phone call tied to an appointment and an address, with start and end times and a rating,
 * and offers two per-user counts run as raw SQL. Both counts inner-join each call to its
 * appointment, match the user through the appointment's LocalPersonId, and skip rows flagged
 * WasDeleted on either side.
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
	public class PhoneCall : BaseModel
	{
		[ForeignKeyAttribute(typeof(Appointment))]
		public int LocalAppointmentId { get; set;}

		[Indexed]
		public int GlobalAppointmentId { get; set; }

		[OneToOne]
		public Appointment Appointment { get; set; }


		[ForeignKeyAttribute(typeof(Address))]
		public int LocalAddressId { get; set;}

		[Indexed]
		public int GlobalAddressId { get; set;}

		[ManyToOne]
		public Address Address { get; set;}

		[Indexed]
		public DateTime StartTime {get; set;}

		[Indexed]
		public DateTime EndTime {get; set;}

		public int Rating {get; set;}

		/// <summary>
		/// Counts only calls whose StartTime and EndTime are both set; default(DateTime) is what an
		/// unassigned time holds, so passing it as the parameter excludes those rows.
		/// </summary>
		public static int CountByUser(User user) 
		{
			using (var connection = IxnovikDatabase.GetConnection ()) 
			{
				return connection.ExecuteScalar<int>(@"
					SELECT COUNT(p.LocalId)
					FROM PhoneCall p, Appointment a
					WHERE a.WasDeleted = 0
					AND p.WasDeleted = 0
					AND p.LocalAppointmentId = a.LocalId
					AND a.LocalPersonId = ?
					AND p.StartTime != ?
					and p.EndTime != ?
					",
					user.LocalId, 
					default(DateTime),
					default(DateTime)
				);
			}
		}

		/// <summary>
		/// Counts calls starting within the 24 hours after day, including any time of day it
		/// carries. Both bounds are strict, so a call starting exactly at day is not counted, and
		/// EndTime is not checked.
		/// </summary>
		public static int CountByUserInDay(User user, DateTime day) 
		{
			using (var connection = IxnovikDatabase.GetConnection ()) 
			{
				return connection.ExecuteScalar<int>(@"
					SELECT COUNT(p.LocalId)
					FROM PhoneCall p, Appointment a
					WHERE a.WasDeleted = 0
					AND p.WasDeleted = 0
					AND p.LocalAppointmentId = a.LocalId
					AND a.LocalPersonId = ?
					AND p.StartTime > ?
					and p.StartTime < ?
					",
					user.LocalId, 
					day,
					day + TimeSpan.FromDays(1.0)
				);
			}
		}
	}
}
