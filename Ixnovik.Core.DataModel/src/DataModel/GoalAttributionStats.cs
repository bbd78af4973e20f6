/*
 * Per-user progress on one goal, linked to the goal and the user by local foreign keys and indexed
 * global ids, with static queries that each open a wrapper on the shared connection. All three
 * queries match the user's LocalId and skip deleted or inactive rows, and a UserCompletionDate
 * equal to default(DateTime) means not completed.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Cirrious.MvvmCross.Plugins.File;
using Newtonsoft.Json;

using CustomForms.Core.Extensions;

namespace Ixnovik.Core.DataModel {
	public class GoalAttributionStats : BaseModel {

		// Foreign Keys

		[ForeignKey (typeof (Goal))]
		public int LocalGoalId { get; set; }

		[Indexed]
		public int GlobalGoalId { get; set; }

		[ManyToOne ("LocalGoalId")]
		public Goal Goal { get; set; }

		// Null constraints

		[MaxLength (128)]
		public string GoalName { get; set; }

		[MaxLength (1)]
		public string GoalStatus { get; set; }

		public bool GoalIsActive { get; set; }

		[SerializeDateOnly]
		public DateTime StartDate { get; set; }

		[SerializeDateOnly]
		public DateTime DueDate { get; set; }

		[ForeignKey (typeof (User))]
		public int LocalUserId { get; set; }

		[Indexed]
		public int GlobalUserId { get; set; }

		[ManyToOne ("LocalUserId")]
		public User User { get; set; }

		public int UserProgress { get; set; }

		[SerializeDateOnly]
		public DateTime UserCompletionDate { get; set; }

		public int UserCompletionStreak { get; set; }

		public int GroupAverageProgress { get; set; }

		/// <summary>
		/// Open ('O') goals due after now, earliest due first; an open goal already past its due
		/// date is left out.
		/// </summary>
		public static List<GoalAttributionStats> GetCurrent (User user) {
			using ( var db = IxnovikDatabase.GetConnection () ) {
				return db.Query<GoalAttributionStats> (@"
					SELECT * FROM GoalAttributionStats
					WHERE LocalUserId = ?
					AND GoalStatus = 'O'
					AND DueDate > ?
					AND GoalIsActive = 1
					AND WasDeleted = 0
					ORDER BY DueDate ASC
				", user.LocalId, DateTime.Now);
			}
		}

		/// <summary>
		/// Counts rows with a completion date set, excluding status 'D', so a row with status 'F'
		/// and a date set still counts.
		/// </summary>
		public static int CompletedCount (User user) {
			using ( var db = IxnovikDatabase.GetConnection () ) {
				return db.ExecuteScalar<int> (@"
					SELECT COUNT(DISTINCT LocalId)
					FROM GoalAttributionStats
					WHERE WasDeleted = 0
					AND GoalIsActive = 1
					AND LocalUserId = ?
					AND UserCompletionDate != ?
					AND GoalStatus != 'D'
					", user.LocalId, new DateTime());
			}
		}

		/// <summary>
		/// Only rows with status 'F' and no completion date count here.
		/// </summary>
		public static int FailedCount(User user) {
			using (var db = IxnovikDatabase.GetConnection()) {
				return db.ExecuteScalar<int>(@"
					SELECT COUNT(DISTINCT LocalId)
					FROM GoalAttributionStats
					WHERE WasDeleted = 0
					AND GoalIsActive = 1
					AND LocalUserId = ?
					AND UserCompletionDate = ?
					AND GoalStatus = 'F'
					", user.LocalId, new DateTime());
			}
		}

	}
}
