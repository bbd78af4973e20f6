using System;
using Cirrious.CrossCore;
using SQLiteNetExtensions.Attributes;
using System.Linq;
using System.Collections.Generic;
using SQLite;

namespace Ixnovik.Core.DataModel
{
	/// <summary>
	/// One-letter codes stored in Status, a column limited to one character; the SQL text in
	/// Appointment compares against these same letters.
	/// </summary>
	public static class AppointmentStatus
	{
		public static readonly string ToDo = "T";
		public static readonly string InProgress = "P";
		public static readonly string RatingPending = "R";
		public static readonly string Canceled = "C";
		public static readonly string Done = "D";
	}

	public class Appointment : BaseModel
	{
		/// <summary>
		/// When an appointment is ended with no start time, or its visit spans more than
		/// MAX_DURATION, the visit is given a length of FIX_DURATION.
		/// </summary>
		public static readonly TimeSpan MAX_DURATION = TimeSpan.FromHours(24);
		public static readonly TimeSpan FIX_DURATION = TimeSpan.FromMinutes(15);
		/// <summary>
		/// Minutes on either side of now within which IsOnTime accepts the latest scheduling's
		/// beginning.
		/// </summary>
		private const int LATE_TOLERANCE = 30;

		[MaxLength(128)]
		public string Name{ get; set; }

		[ForeignKey(typeof(User))]
		public int LocalPersonId{ get; set; }

		[Indexed]
		public int GlobalPersonId{ get; set; }

		[ManyToOne("LocalPersonId")]
		public User Person{ get; set; }

		[Indexed]
		[MaxLength(1)]
		public string Status{ get; set; }

		[ForeignKey(typeof(Company))]
		public int LocalCompanyId{ get; set; }

		[Indexed]
		public int GlobalCompanyId{ get; set; }

		[ManyToOne("LocalCompanyId")]
		public Company Company{ get; set; }

		[ForeignKey(typeof(Suggestion))]
		public int LocalOriginSuggestionId{ get; set; }

		[Indexed]
		public int GlobalOriginSuggestionId{ get; set; }

		[ManyToOne("LocalOriginSuggestionId")]
		public Suggestion OriginSuggestion{ get; set; }

		[IgnoreSerialization]
		public bool IsSuggestionMode{ get; set; }

		[ForeignKey(typeof(Contact))]
		public int LocalContactId{ get; set; }

		[Indexed]
		public int GlobalContactId{ get; set; }

		[ManyToOne("LocalContactId")]
		public Contact Contact{ get; set; }

		[ForeignKey(typeof(Opportunity))]
		public int LocalOpportunityId{ get; set; }

		[Indexed]
		public int GlobalOpportunityId{ get; set; }

		[ManyToOne("LocalOpportunityId")]
		public Opportunity Opportunity{ get; set; }

		[ForeignKey(typeof(User))]
		public int LocalCreatedById{ get; set; }

		[Indexed]
		public int GlobalCreatedById{ get; set; }

		[ManyToOne("LocalCreatedById")]
		public User CreatedBy{ get; set; }

		[OneToMany("LocalAppointmentId")]
		public List<Scheduling> Schedulings{ get; set; }
	
		[OneToOne("LocalAppointmentId")]
		public AppointmentFormData AppointmentFormData{ get; set; }

		[OneToOne("LocalAppointmentId")]
		public PhoneCall PhoneCall{ get; set; }

		[OneToOne("LocalAppointmentId")]
		public SendEmail SendEmail{ get; set; }

		[OneToOne("LocalAppointmentId")]
		public Visit Visit{ get; set; }

		[OneToOne]
		public Note Note{ get; set; }

		[IgnoreSerialization]
		public Scheduling BeginningScheduling
		{
			get
			{
				// Returns null while Schedulings is unloaded; otherwise returns the last entry of
				// the loaded list, which IsLate and IsOnTime also treat as current.
				if(Schedulings != null)
				{
					return Schedulings.LastOrDefault();
				}
				else
				{
					return null;
				}
			}
		}

		[IgnoreSerialization]
		public string BeginningSchedulingString
		{
			get
			{
				var s = BeginningScheduling;
				if(s == null)
					return null;

				var now = DateTime.Now;
				// A beginning on a later calendar day shows as day/month, such as 25/12; a
				// beginning today or on an earlier day shows as hour:minute, such as 09:05.
				if(DateTime.Compare(s.Beginning.Date, now.Date) > 0)
					return string.Format("{0:dd/MM}", s.Beginning);
				else
					return string.Format("{0:HH:mm}", s.Beginning);
			}
		}

		public bool IsLate()
		{
			// Reads Schedulings directly, so the list must be loaded first, as GetDetails does;
			// with no scheduling the appointment is never late.
			Scheduling s = Schedulings.LastOrDefault();
			if(s != null)
			{
				return DateTime.Now > s.Beginning;
			}

			return false;
		}

		public bool IsComplete()
		{
			// Complete means at least one loaded scheduling and at least one loaded visit, email
			// or phone call; relations not yet loaded count as missing.
			return Schedulings != null && Schedulings.Count > 0 && (Visit != null || SendEmail != null || PhoneCall != null);
		}

		public void GetDetails()
		{
			// Each relation is fetched through Db.GetChild only while it is still null. The visit
			// comes first because its address, that address's locations and its form are all read
			// from it.
			if(Visit == null)
			{
				Db.GetChild(this, "Visit");
			}

			if(Schedulings == null)
			{
				Db.GetChild(this, "Schedulings");
			}

			if(Visit != null)
			{
				if(Visit.Address == null)
				{
					Db.GetChild(Visit, "Address");
				}

				if(Visit.Address != null && Visit.Address.Locations == null)
				{
					Db.GetChild(Visit.Address, "Locations");
				}

				if(Visit.Form == null)
				{
					Db.GetChild(Visit, "Form");
				}
			}
		}

		public static void StartAppointment(Appointment appointment, Location location)
		{
			// Expects Visit to be loaded. When a location is given, it records where the visit
			// started.
			appointment.Status = AppointmentStatus.InProgress;

			appointment.Visit.StartTime = DateTime.Now;
			if(location != null)
			{
				appointment.Visit.StartLatitude = location.Latitude;
				appointment.Visit.StartLongitude = location.Longitude;
				appointment.Visit.StartAccuracy = location.Accuracy;
			}
			if(appointment.OriginSuggestion != null)
			{
				// The origin suggestion is kept only when its suggestion date is today: its
				// acceptance time is then stamped and saved. Otherwise the object, global id and
				// local id links to it are all cleared.
				if(appointment.OriginSuggestion.SuggestionDate.Date == DateTime.Today)
				{
					appointment.OriginSuggestion.AcceptanceDate = DateTime.Now;
					appointment.OriginSuggestion.Save(true, autoSync: false);
				}
				else
				{
					appointment.OriginSuggestion = null;
					appointment.GlobalOriginSuggestionId = 0;
					appointment.LocalOriginSuggestionId = 0;
				}
			}

			appointment.Save(true, autoSync: false);
			appointment.Visit.Save(true, autoSync: false);

		}

		public static void CancelAppointment(Appointment appointment)
		{
			appointment.Status = AppointmentStatus.Canceled;

			// Start and end are both stamped with the current time, so the canceled visit has a
			// near-zero duration.
			appointment.Visit.StartTime = DateTime.Now;
			appointment.Visit.EndTime = DateTime.Now;

			appointment.Save(true, autoSync: false);
			appointment.Visit.Save(true, autoSync: false);
		}

		public static void EndAppointment(Appointment appointment, Location location)
		{
			// Records the end position when a location is given, then leaves the status change,
			// time repair and saving to the overload below.
			if(location != null)
			{
				appointment.Visit.EndLatitude = location.Latitude;
				appointment.Visit.EndLongitude = location.Longitude;
				appointment.Visit.EndAccuracy = location.Accuracy;
			}
			EndAppointment(appointment);
		}

		public static void EndAppointment(Appointment appointment)
		{
			appointment.Status = AppointmentStatus.RatingPending;
			appointment.Visit.EndTime = DateTime.Now;
			// Repairs implausible times. With no start, an end of 10:00 gives a start of 09:45.
			// With a span over 24 hours, such as 08:00 Monday to 09:00 Tuesday, the end becomes
			// 08:15 Monday.
			if(appointment.Visit.StartTime == DateTime.MinValue)
			{
				appointment.Visit.StartTime = appointment.Visit.EndTime - FIX_DURATION;
			}
			else if(appointment.Visit.EndTime - appointment.Visit.StartTime > MAX_DURATION)
			{
				appointment.Visit.EndTime = appointment.Visit.StartTime + FIX_DURATION;
			}

			appointment.Save(true, autoSync: false);
			appointment.Visit.Save(true, autoSync: false);
		}

		public static List<Appointment> GetAppointmentsToDo(User user)
		{
			using(var db = IxnovikDatabase.GetConnection())
			{
				return db.Table<Appointment>().Where(appointments => appointments.LocalPersonId == user.LocalId && appointments.Status == AppointmentStatus.ToDo).Evaluate();
			}
		}

		/// <summary>
		/// Returns ids of appointments with anything queued for publishing: the appointment itself,
		/// or one of its schedulings, its visit, phone call or email whose local id is queued under
		/// that class name. Because of the joins, an appointment with several matching rows can
		/// appear more than once.
		/// </summary>
		public static string AwaitingAppointmentsQuery = @"
			SELECT A.LocalId

			FROM Appointment A
			LEFT JOIN Scheduling S
			ON S.LocalAppointmentId = A.LocalId
			LEFT JOIN Visit V
			ON V.LocalAppointmentId = A.LocalId
			LEFT JOIN PhoneCall P
			ON P.LocalAppointmentId = A.LocalId
			LEFT JOIN SendEmail E
			ON E.LocalAppointmentId = A.LocalId

			WHERE A.LocalId IN (SELECT ObjectLocalId FROM PublishingMessagesQueue WHERE ObjectClassName = 'Appointment')
			OR S.LocalId IN (SELECT ObjectLocalId FROM PublishingMessagesQueue WHERE ObjectClassName = 'Scheduling')
			OR V.LocalId IN (SELECT ObjectLocalId FROM PublishingMessagesQueue WHERE ObjectClassName = 'Visit')
			OR P.LocalId IN (SELECT ObjectLocalId FROM PublishingMessagesQueue WHERE ObjectClassName = 'PhoneCall')
			OR E.LocalId IN (SELECT ObjectLocalId FROM PublishingMessagesQueue WHERE ObjectClassName = 'SendEmail')
			";

		public static string AppointmentsListViewQuery = @"
			SELECT A.LocalId, A.LocalPersonId, A.Name, A.Status, 
				C.BrandName AS CompanyName, A.LocalCompanyId,
				CASE WHEN V.StartTime <> '0001-01-01T00:00:00.000' THEN V.StartTime 
					 WHEN P.StartTime <> '0001-01-01T00:00:00.000' THEN P.StartTime
					 WHEN E.SendTime <> '0001-01-01T00:00:00.000' THEN E.SendTime 
					 ELSE S.Beginning END AS StartTime
			
			FROM Appointment A

			LEFT JOIN Scheduling S
			ON S.LocalAppointmentId = A.LocalId
			AND S.LocalId IN (SELECT MAX(LocalId) FROM Scheduling GROUP BY LocalAppointmentId)

			LEFT JOIN Visit V
			ON V.LocalAppointmentId = A.LocalId
			LEFT JOIN PhoneCall P
			ON P.LocalAppointmentId = A.LocalId
			LEFT JOIN SendEmail E
			ON E.LocalAppointmentId = A.LocalId

			INNER JOIN Company C
			ON C.LocalId = A.LocalCompanyId

			WHERE A.LocalPersonId = ?
			AND A.LocalPersonId != 0 AND A.LocalPersonId IS NOT NULL -- keep this
			AND A.Status IN ('T', 'P', 'R')
			AND (
                (V.LocalId IS NOT NULL AND S.LocalId IS NOT NULL)
                OR P.LocalId IS NOT NULL
                OR E.LocalId IS NOT NULL
                )

			ORDER BY StartTime
		";

		/// <summary>
		/// Selects one in-progress appointment of the person that has a visit, phone call or email;
		/// no ORDER BY decides which one when several match.
		/// </summary>
		private static string CurrentAppointmentQuery = @"
			SELECT A.*
			FROM Appointment A

			LEFT JOIN Visit V
			ON V.LocalAppointmentId = A.LocalId
			LEFT JOIN PhoneCall P
			ON P.LocalAppointmentId = A.LocalId
			LEFT JOIN SendEmail E
			ON E.LocalAppointmentId = A.LocalId

			WHERE A.Status = 'P' 
			AND A.LocalPersonId = ?
			AND A.LocalPersonId != 0 AND A.LocalPersonId IS NOT NULL -- keep this
			AND (V.LocalId IS NOT NULL OR P.LocalId IS NOT NULL OR E.LocalId IS NOT NULL)

			LIMIT 1
		";

		public static Appointment GetCurrentAppointment(User user)
		{
			using(var db = IxnovikDatabase.GetConnection())
			{
				var list = db.Query<Appointment>(CurrentAppointmentQuery, user.LocalId);
				// Returns null when no row matches.
				if(list.Count > 0)
					return list[0];
				
				return null;
			}
		}

		public static bool IsOnTime(Appointment appointment)
		{
			Scheduling s = appointment.Schedulings.LastOrDefault();
			// The window is inclusive and centred on now: at 10:00, any beginning from 09:30 to
			// 10:30 counts. Like IsLate, this needs Schedulings loaded.
			DateTime min = DateTime.Now.AddMinutes(-LATE_TOLERANCE);
			DateTime max = DateTime.Now.AddMinutes(LATE_TOLERANCE);
			return s != null && s.Beginning >= min && s.Beginning <= max;
		}

		/// <summary>
		/// Counts a person's done appointments that have a visit row, one count per joined visit
		/// row.
		/// </summary>
		private static string DoneAppointmentsCountQuery = @"
			SELECT COUNT(A.LocalId)
			FROM Appointment A, Visit V
			WHERE A.LocalPersonId = ?
			AND A.Status = 'D'
			AND V.LocalAppointmentId = A.LocalId
		";

		public static int DoneAppointmentsCount(User user)
		{
			using(var db = IxnovikDatabase.GetConnection())
			{
				return db.ExecuteScalar<int>(DoneAppointmentsCountQuery, user.LocalId);
			}
		}

		/// <summary>
		/// Same count, limited to visits whose start time is after the second bound parameter.
		/// </summary>
		private static string DoneAppointmentsInWeekCountQuery = @"
			SELECT COUNT(A.LocalId)
			FROM Appointment A, Visit V
			WHERE A.LocalPersonId = ?
			AND A.Status = 'D'
			AND V.LocalAppointmentId = A.LocalId
			AND V.StartTime > ?
		";

		public static int DoneAppointmentsInWeekCount(User user)
		{
			using(var db = IxnovikDatabase.GetConnection())
			{
				// The bound is StartOfWeek(DayOfWeek.Sunday) applied to today's date.
				return db.ExecuteScalar<int>(DoneAppointmentsInWeekCountQuery, user.LocalId, DateTime.Today.StartOfWeek(DayOfWeek.Sunday));
			}
		}

		/// <summary>
		/// Also requires a Suggestion row matching LocalOriginSuggestionId; appointments with no
		/// matching suggestion row are dropped by the join.
		/// </summary>
		private static string DoneSuggestionVisitsCountQuery = @"
			SELECT COUNT(A.LocalId)
			FROM Appointment A, Visit V, Suggestion S
			WHERE A.LocalPersonId = ?
			AND A.Status = 'D'
			AND V.LocalAppointmentId = A.LocalId
			AND A.LocalOriginSuggestionId = S.LocalId
		";

		public static int DoneSuggestionVisitsCount(User user)
		{
			using(var db = IxnovikDatabase.GetConnection())
			{
				return db.ExecuteScalar<int>(DoneSuggestionVisitsCountQuery, user.LocalId);
			}
		}

		/// <summary>
		/// Sums visit lengths in whole seconds using strftime('%s') over the same suggestion-origin
		/// done visits, skipping visits that don't end after they start; COALESCE gives 0 when
		/// nothing matches.
		/// </summary>
		private static string TotalVisitsDurationQuery = @"
			SELECT COALESCE(SUM(strftime('%s', V.EndTime) - strftime('%s', V.StartTime)), 0)
			FROM Appointment A, Visit V, Suggestion S
			WHERE A.LocalPersonId = ?
			AND A.Status = 'D'
			AND V.LocalAppointmentId = A.LocalId
			AND A.LocalOriginSuggestionId = S.LocalId
			and V.EndTime > V.StartTime
		";

		public static TimeSpan TotalVisitsDuration(User user)
		{
			using(var db = IxnovikDatabase.GetConnection())
			{
				// The sum is read as a float and turned into a TimeSpan, so 5400 becomes 1 hour 30
				// minutes.
				return TimeSpan.FromSeconds(db.ExecuteScalar<float>(TotalVisitsDurationQuery, user.LocalId));
			}
		}
	}
}
