/*
 * Records when a user is in the office, with the reported location and an optional address. An
 * event is open while EndTime is still default(DateTime). CreateEvent saves a new open event,
 * GetLastEvent finds an open one and EndEvent closes it by stamping EndTime.
 */
using System;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
	public class UserInOfficeEvent : BaseModel
	{
		public DateTime StartTime { get; set; }

		public DateTime EndTime { get; set; }

		// Relationships

		[ForeignKey (typeof(User))]
		public int LocalUserId { get; set; }

		[Indexed]
		public int GlobalUserId { get; set; }

		[ManyToOne("LocalUserId")]
		public User User { get; set; }

		public double Latitude { get; set; }

		public double Longitude { get; set; }

		public double Accuracy { get; set; }

		[ForeignKey (typeof(Address))]
		public int LocalAddressId { get; set; }

		[Indexed]
		public int GlobalAddressId { get; set; }

		[ManyToOne("LocalAddressId")]
		public Address Address { get; set; }

		/// <summary>
		/// Returns the first open event the query yields, or null when none is open. The query
		/// filters only on EndTime, so it covers all users and ignores WasDeleted.
		/// </summary>
		public static UserInOfficeEvent GetLastEvent()
		{
			using (var d = IxnovikDatabase.GetConnection())
			{
				var q = d.Table<UserInOfficeEvent>().Where(officeEvent => officeEvent.EndTime == default(DateTime)).Evaluate();

				return q.Count == 0 ? null : q[0];
			}
		}

		/// <summary>
		/// EndTime is left at its default, which is what makes GetLastEvent find this event until
		/// EndEvent runs.
		/// </summary>
		public static UserInOfficeEvent CreateEvent(User user, Location location, Address address)
		{
			// User and Address are set as objects, not through the Local*Id fields.
			var result = new UserInOfficeEvent
			{
				User = user,
				StartTime = DateTime.Now,
				Accuracy = location.Accuracy,
				Latitude = location.Latitude, 
				Longitude = location.Longitude,
				Address = address
			};

			// Saved at once, so the returned event already exists in the database.
			result.Save (saveChildren: false, doResolve: false);
			return result;
		}

		/// <summary>
		/// Once EndTime holds the current time, GetLastEvent no longer returns this event.
		/// </summary>
		public static void EndEvent(UserInOfficeEvent userInOffice)
		{
			userInOffice.EndTime = DateTime.Now;
			userInOffice.Save (saveChildren: true, doResolve: true);
		}
	}
}
