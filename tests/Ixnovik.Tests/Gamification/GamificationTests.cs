/*
 * Runs the gamification loader against live saves of user breaks and checks that an achievement
 * with the break_count aggregation unlocks once its predicate holds. The account has achievements
 * enabled. The loader runs inside a messenger subscription and is unloaded in finally. Unlocking
 * is seen through AchievementUnlockedMessage, then through the stored unlocked count and the
 * locked list.
 */
using System;
using System.Threading;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;
using Ixnovik.Gamification;
using Ixnovik.Gamification.Achievements;
using Ixnovik.Tests.Background;
using Ixnovik.Tests.DataModel;
using Xunit;

namespace Ixnovik.Tests.Gamification
{
    [Collection("Database")]
    public class GamificationTests
    {
        public GamificationTests(Database database)
        {
            // The ids passed here, 7600 and 7601, are the ones given to the account and user saved
            // in the test.
            Host.SignIn(accountId: 7600, userId: 7601);
        }

        [Fact]
        public void The_break_count_aggregation_counts_the_users_live_breaks_and_unlocks_the_achievement_whose_predicate_holds()
        {
            Db.Save(new Account { GlobalId = 7600, AccountName = "Acme Sales", AchievementsEnabled = true });
            var user = new User { GlobalId = 7601, Username = "gamification-ana" };
            user.Save(sync: false);
            var colleague = new User { GlobalId = 7602, Username = "gamification-bia" };
            colleague.Save(sync: false);
            // The predicate compares the aggregated value with 2, so the achievement unlocks on
            // the second counted break.
            var achievement = new Achievement { GlobalId = 7603, AggregationCode = "break_count", Title = "Two breaks", Predicate = "[\"eq\", \"@value\", 2]" };
            Db.Save(achievement);

            var messenger = Mvx.Resolve<IMvxMessenger>();
            var unlocked = new ManualResetEventSlim();
            Achievement unlockedAchievement = null;
            using (messenger.Subscribe<AchievementUnlockedMessage>(m => { unlockedAchievement = m.Achievement; unlocked.Set(); }, MvxReference.Strong))
            {
                var loader = new GamificationLoader(messenger);
                loader.Load();
                try
                {
                    // One live break of the user: a deleted one and a colleague's do not count.
                    new UserBreakInfo { User = user, StartTime = DateTime.Now.AddHours(-3), EndTime = DateTime.Now.AddHours(-2) }.Save();
                    new UserBreakInfo { User = user, StartTime = DateTime.Now.AddHours(-2), WasDeleted = true }.Save();
                    new UserBreakInfo { User = colleague, StartTime = DateTime.Now.AddHours(-1) }.Save();
                    // With only one counted break the predicate is false, so no message may arrive
                    // within 1.5 seconds.
                    Assert.False(unlocked.Wait(TimeSpan.FromSeconds(1.5)));

                    // An interrupted break still counts, bringing the user's total to 2.
                    new UserBreakInfo { User = user, StartTime = DateTime.Now, Interrupted = true }.Save();
                    Assert.True(unlocked.Wait(TimeSpan.FromSeconds(10)));
                    Assert.Equal(achievement.LocalId, unlockedAchievement.LocalId);
                    Assert.Equal(1, UnlockedAchievement.Count(user));
                    Assert.DoesNotContain(Achievement.GetLocked(user), a => a.LocalId == achievement.LocalId);
                }
                finally
                {
                    loader.Unload();
                }
            }
        }
    }
}
