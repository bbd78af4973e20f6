/*
 * Per-user counters such as visit totals, durations and completed goals, stored as one row linked
 * to the user. GetForUser reads that row or falls back to an empty record.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
	public class UserStats : BaseModel
	{   
		// Relationships

		[ForeignKey (typeof(User))]
		public int LocalUserId { get; set; }

		[Indexed]
		public int GlobalUserId { get; set; }

		[ManyToOne("LocalUserId")]
		public User User { get; set; }

		// Attributes

		public int VisitsCount { get; set; }

		public int VisitsDuration { get; set; }

		public int SuggestedVisitsCount { get; set; }

		public int AcceptedProposalsCount { get; set; }

		public int CreatedCompaniesCount { get; set; }

		public int CompletedGoalsCount { get; set; }

		/// <summary>
		/// Uses the first non-deleted row for the user when there is one.
		/// </summary>
		public static UserStats GetForUser (User user)
		{
			using (var q = IxnovikDatabase.GetConnection()) {
				
				var stats = q.Table<UserStats>()
					.Where (t => t.LocalUserId == user.LocalId && t.WasDeleted == false)
					.FirstOrDefault ();

				// With no row, a new unsaved UserStats is returned. All counters are zero and it
				// is not linked to the user. ModificationTimestamp is set explicitly to
				// default(DateTime).
				if (stats == null) {
					stats = new UserStats ();
					stats.ModificationTimestamp = default(DateTime);
				}
				return stats;
			}
		}
	}
}
