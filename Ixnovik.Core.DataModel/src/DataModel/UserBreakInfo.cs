/*
 * Stored break period for a user with start and end times, an explanation and an interrupted flag.
 * The static helpers open their own connection to find the break running now or to count a user's
 * breaks.
 */
using System;
using SQLite;
using System.Linq;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
	public class UserBreakInfo : BaseModel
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

		public string Explanation { get; set; }

		public bool Interrupted { get; set; }

		/// <summary>
		/// Matches non-deleted, non-interrupted breaks of this user whose window contains the
		/// present moment, bounds included. A break from 10:00 to 10:15 is still current at
		/// 10:15:00. EvaluateLastOne picks the row returned.
		/// </summary>
		public static UserBreakInfo CurrentBreak (User user)
		{
			// The time is read once before the query, so every row is compared against the same
			// instant.
			var currentTimestamp = DateTime.Now;
			using (var q = IxnovikDatabase.GetConnection ()) {
				return q.Table<UserBreakInfo>()
				.Where(element => element.WasDeleted == false && element.Interrupted == false && element.LocalUserId == user.LocalId && (currentTimestamp >= element.StartTime && currentTimestamp <= element.EndTime))
				.EvaluateLastOne();
			}
		}

		/// <summary>
		/// Counts every non-deleted break of the user, interrupted ones included, with the LocalId
		/// bound to the ? parameter.
		/// </summary>
		public static int CountByUser(User user)
		{
			using (var d = IxnovikDatabase.GetConnection())
			{
				return d.ExecuteScalar<int>(@"
					SELECT COUNT(LocalId)
					FROM UserBreakInfo
					WHERE WasDeleted = 0
					AND LocalUserId = ?
					", user.LocalId);
			}
		}
	}
}
