/*
 * A visit made for an appointment, with start and end times, coordinates, flags and a rating, plus
 * optional address and form links. Instance helpers update single columns through direct SQL. The
 * static helpers count the distinct places a user has visited or find the last visit at a company.
 * A visit counts as completed in these queries only when neither StartTime nor EndTime equals
 * default(DateTime).
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
	public class Visit : BaseModel
	{
		[ForeignKey (typeof(Appointment))]
		public int LocalAppointmentId { get; set; }

		[Indexed]
		public int GlobalAppointmentId { get; set; }

		[OneToOne]
		public Appointment Appointment { get; set; }

		[ForeignKey (typeof(Address))]
		public int LocalAddressId { get; set; }

		[Indexed]
		public int GlobalAddressId { get; set; }

		[ManyToOne("LocalAddressId")]
		public Address Address { get; set; }

		[MaxLength(512)]
		public string Briefing { get; set; }

		[Indexed]
		public DateTime StartTime { get; set; }

		public double StartLatitude { get; set; }

		public double StartLongitude { get; set; }

		public double StartAccuracy { get; set; }

		public bool StartLocationEnabled { get; set; }

		public bool ManuallyStarted { get; set; }

		[Indexed]
		public DateTime EndTime { get; set; }

		public double EndLatitude { get; set; }

		public double EndLongitude { get; set; }

		public double EndAccuracy { get; set; }

		public bool EndLocationEnabled { get; set; }

		public bool ManuallyStopped { get; set; }

		public int Rating { get; set; }

		/// <summary>
		/// Nullable, so a visit may have no form.
		/// </summary>
		[ForeignKey (typeof(CustomForm))]
		public int? LocalFormId { get; set; }

		[Indexed]
		public int? GlobalFormId { get; set; }

		[ManyToOne("LocalFormId")]
		public CustomForm Form { get; set; }

		/// <summary>
		/// Both location flags start as true for every new visit.
		/// </summary>
		public Visit()
		{
			StartLocationEnabled = true;
			EndLocationEnabled = true;
		}

		/// <summary>
		/// Writes only the Rating column, so other unsaved changes on this object are not stored.
		/// </summary>
		public void SaveRating()
		{
			// A LocalId below 1, such as 0 on a new object, means the row is not in the database
			// yet, and the call throws.
			if (LocalId < 1) {
				throw new InvalidOperationException("Rating can be saved only for visits that are already on db.");
			}

			using (var d = IxnovikDatabase.GetConnection()) {

				d.Execute("UPDATE Visit SET Rating = ? WHERE LocalId = ?",
					Rating, LocalId);
			}
		}

		/// <summary>
		/// Not a table column and marked IgnoreSerialization. Any nonzero coordinate or accuracy
		/// counts as a fix, so only all three at exactly 0 reads as no start location.
		/// </summary>
		[Ignore, IgnoreSerialization]
		public bool HasStartLocation { get { return StartLatitude != 0 || StartLongitude != 0 || StartAccuracy != 0; }}

		[Ignore, IgnoreSerialization]
		public bool HasEndLocation { get { return EndLatitude != 0 || EndLongitude != 0 || EndAccuracy != 0; }}

		/// <summary>
		/// Uses the connection the caller passes instead of opening one, and changes only the three
		/// start columns of the row matching visit.LocalId.
		/// </summary>
		public static void UpdateStartCoordinates (Visit visit, IxnovikDatabase conn)
		{
			conn.Execute ("UPDATE Visit SET StartLatitude = ?, StartLongitude = ?, StartAccuracy = ? WHERE LocalId = ?",
				visit.StartLatitude, visit.StartLongitude, visit.StartAccuracy, visit.LocalId);
		}

		/// <summary>
		/// Same as UpdateStartCoordinates for the three end columns.
		/// </summary>
		public static void UpdateEndCoordinates (Visit visit, IxnovikDatabase conn)
		{
			conn.Execute ("UPDATE Visit SET EndLatitude = ?, EndLongitude = ?, EndAccuracy = ? WHERE LocalId = ?",
				visit.EndLatitude, visit.EndLongitude, visit.EndAccuracy, visit.LocalId);
		}

		/// <summary>
		/// Counts completed, non-deleted visits by the user, reached through the appointment's
		/// LocalPersonId. Places are keyed by lowercased, trimmed "country,state,city". Addresses
		/// with an empty or null city, state or country are left out.
		/// </summary>
		public static int DistinctCitiesCount (User user)
		{
			using (var d = IxnovikDatabase.GetConnection()) {

				return d.ExecuteScalar<int>(@"
					SELECT COUNT(DISTINCT lower(trim(addr.Country) || ',' || trim(addr.State) || ',' || trim(addr.City)))
					FROM Visit vis, Appointment app, Address addr
					WHERE vis.LocalAppointmentId = app.LocalId
					AND addr.LocalId = vis.LocalAddressId
					AND vis.LocalAddressId IS NOT NULL
					AND vis.WasDeleted = 0 AND app.WasDeleted = 0
					AND app.LocalPersonId = ?
					AND vis.StartTime != ? AND vis.EndTime != ?
					AND addr.City IS NOT NULL AND addr.City != ''
					AND addr.State IS NOT NULL AND addr.State != ''
					AND addr.Country IS NOT NULL AND addr.Country != '';
					", user.LocalId, default(DateTime), default(DateTime));
			}
		}

		/// <summary>
		/// Same filters as DistinctCitiesCount with the key cut to country and state. A state name
		/// shared by two countries counts twice because the country stays in the key.
		/// </summary>
		public static int DistinctStatesCount (User user)
		{
			using (var d = IxnovikDatabase.GetConnection()) {

				return d.ExecuteScalar<int>(@"
					SELECT COUNT(DISTINCT lower(trim(addr.Country) || ',' || trim(addr.State)))
					FROM Visit vis, Appointment app, Address addr
					WHERE vis.LocalAppointmentId = app.LocalId
					AND addr.LocalId = vis.LocalAddressId
					AND vis.LocalAddressId IS NOT NULL
					AND vis.WasDeleted = 0 AND app.WasDeleted = 0
					AND app.LocalPersonId = ?
					AND vis.StartTime != ?
					AND vis.EndTime != ?
					AND addr.State IS NOT NULL AND addr.State != ''
					AND addr.Country IS NOT NULL AND addr.Country != ''
					", user.LocalId, default(DateTime), default(DateTime));
			}
		}

		/// <summary>
		/// Same filters with only the lowercased, trimmed country as the key, so only a non-empty
		/// country is required.
		/// </summary>
		public static int DistinctCountriesCount (User user)
		{
			using (var d = IxnovikDatabase.GetConnection()) {

				return d.ExecuteScalar<int>(@"
					SELECT COUNT(DISTINCT lower(trim(addr.Country)))
					FROM Visit vis, Appointment app, Address addr
					WHERE vis.LocalAppointmentId = app.LocalId
					AND addr.LocalId = vis.LocalAddressId
					AND vis.LocalAddressId IS NOT NULL
					AND vis.WasDeleted = 0 AND app.WasDeleted = 0
					AND app.LocalPersonId = ?
					AND vis.StartTime != ?
					AND vis.EndTime != ?
					AND addr.Country IS NOT NULL
					AND addr.Country != ''
					", user.LocalId, default(DateTime), default(DateTime));
			}
		}

		/// <summary>
		/// Counts distinct addresses, not visits, in the given address's city, state and country
		/// among the user's completed visits. Two visits to one address give 1; visits to two
		/// addresses in the same city give 2.
		/// </summary>
		public static int CityVisitsCount (User user, Address address)
		{
			using (var d = IxnovikDatabase.GetConnection()) {

				return d.ExecuteScalar<int>(@"
					SELECT COUNT(DISTINCT addr.LocalId)
					FROM Visit vis, Appointment app, Address addr
					WHERE vis.LocalAppointmentId = app.LocalId
					AND addr.LocalId = vis.LocalAddressId
					AND vis.LocalAddressId IS NOT NULL
					AND vis.WasDeleted = 0 AND app.WasDeleted = 0
					AND app.LocalPersonId = ?
					AND vis.StartTime != ?
					AND vis.EndTime != ?
					AND lower(trim(addr.City)) = ?
					AND lower(trim(addr.State)) = ?
					AND lower(trim(addr.Country)) = ?
					", user.LocalId, default(DateTime), default(DateTime),
					address.City.Trim().ToLower(),
					address.State.Trim().ToLower(),
					address.Country.Trim().ToLower());
			}
		}

		/// <summary>
		/// Returns the user's most recent completed visit at the company, ordered by StartTime, or
		/// null when there is none. This query does not filter on WasDeleted.
		/// </summary>
		public static Visit GetPreviousVisit (User user, Company company)
		{
			using (var d = IxnovikDatabase.GetConnection()) {

				var q = d.Query<Visit>(@"
					SELECT V.*
					FROM Visit V

					INNER JOIN Appointment A
					ON V.LocalAppointmentId = A.LocalId
					
					WHERE A.LocalPersonId = ?
					AND A.LocalCompanyId = ?
					AND V.StartTime != ?
					AND V.EndTime != ?
					
					ORDER BY V.StartTime DESC
					LIMIT 1
				", user.LocalId, company.LocalId, default(DateTime), default(DateTime));

				if (q.Count > 0) {
					return q[0];
				}
				return null;
			}
		}
	}
}
