/*
 * Records which achievement a user unlocked and when, and answers per-user queries over those
 * rows. The list query and the points total join to Achievement and skip deleted rows on both
 * sides. Count looks only at UnlockedAchievement.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Ixnovik.Core.DataModel
{
    /// <summary>
    ///     Conquistas desbloqueadas por cada vendedor.
    /// </summary>
    public class UnlockedAchievement : BaseModel
    {
        /// <summary>
        /// Takes the user's local id as its one parameter and lists the newest unlocks first.
        /// </summary>
        public static readonly string UnlockedAchievementsListQuery = @"
			SELECT A.Badge, A.Title, A.Message, A.Points, U.UnlockTimestamp
			FROM UnlockedAchievement U, Achievement A
			WHERE U.LocalAchievementId = A.LocalId
			AND U.LocalUserId = ?
			AND U.WasDeleted = 0
			AND A.WasDeleted = 0
			ORDER BY U.UnlockTimestamp DESC
		";
        [ForeignKey (typeof (User))]
        public int LocalUserId { get; set; }
        [Indexed]
        public int GlobalUserId { get; set; }
        [ManyToOne (nameof (LocalUserId))]
        public User User { get; set; }
        [ForeignKey (typeof (Achievement))]
        public int LocalAchievementId { get; set; }
        [Indexed]
        public int GlobalAchievementId { get; set; }
        [ManyToOne (nameof (LocalAchievementId))]
		public Achievement Achievement { get; set; }
        public DateTime UnlockTimestamp { get; set; }

        #region Métodos

        /// <summary>
        /// Counts the user's non-deleted unlock rows, whether or not the linked achievement is
        /// deleted.
        /// </summary>
        public static int Count (User user)
        {
            using (var db = IxnovikDatabase.GetConnection ())
            {
                return db.ExecuteScalar <int> (@"
					SELECT COUNT(LocalId)
					FROM UnlockedAchievement
					WHERE WasDeleted = 0
					AND LocalUserId = ?
					", user.LocalId);
            }
        }

        /// <summary>
        /// SUM over no rows yields NULL, which COALESCE turns into 0; achievements worth 10 and 25
        /// give 35.
        /// </summary>
        public static int TotalUnlockedPoints (User user)
        {
            using (var db = IxnovikDatabase.GetConnection ())
            {
                return db.ExecuteScalar <int> (@"
					SELECT COALESCE(SUM(a.Points), 0)
					FROM UnlockedAchievement u, Achievement a
					WHERE u.WasDeleted = 0
					AND a.WasDeleted = 0
					and u.LocalAchievementId = a.LocalId
					AND u.LocalUserId = ?
					", user.LocalId);
            }
        }

        #endregion
    }
}
