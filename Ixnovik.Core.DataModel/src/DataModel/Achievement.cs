/*
 * Achievement definitions with local and global ids; GetLocked uses one SQL query to return the
 * non-deleted achievements the given user has not unlocked.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.CrossCore;
using Newtonsoft.Json;
using SQLiteNetExtensions.Attributes;
using SQLite;

namespace Ixnovik.Core.DataModel
{
	public class Achievement : IDualPrimaryKey
	{
		[PrimaryKey, AutoIncrement]
		public int LocalId{ get; set; }

		[Indexed]
		public int GlobalId{ get; set; }

		public string AggregationCode{ get; set; }

		public string Title{ get; set; }

		public string Message{ get; set; }

		public string Badge{ get; set; }

		public string Predicate{ get; set; }

		public int Points{ get; set; }

		public bool WasDeleted{ get; set; }

		/// <summary>
		/// Excludes achievements whose LocalId appears among the user's non-deleted unlocked rows;
		/// the single ? is bound to the user's LocalId, so the user must not be null.
		/// </summary>
		private const string LockedAchievementsQuery = @"
			select A.*
			from achievement A
            where A.LocalId not in (
				select LocalAchievementId
                from unlockedachievement
                where LocalUserId = ?
                and WasDeleted = 0
            )
			and A.WasDeleted = 0
		";

		public static List<Achievement> GetLocked(User user)
		{
			using (var db = IxnovikDatabase.GetConnection())
			{
				return db.Query<Achievement>(LockedAchievementsQuery, user.LocalId);
			}
		}
	}
}
