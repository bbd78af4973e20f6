/*
 * Tests MyProgressViewModel.OnCreate on an account with achievements enabled. It saves one open,
 * active goal stat, the user's stats, and the account's champions, two of the three being the
 * user. The view model must list the goal with user and group progress as percentages. It must
 * also list the three stats in order, each marked champion only when that champion is the
 * signed-in user.
 */
using System;
using System.Linq;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Tests.DataModel;
using Xunit;

namespace Ixnovik.Tests.Core
{
    [Collection("Database")]
    public class MyProgressTests
    {
        public MyProgressTests(Database database)
        {
            CoreHost.Start();
        }

        [Fact]
        public void My_progress_shows_the_open_goals_progress_and_the_users_stats_marking_those_the_user_is_champion_of()
        {
            var account = new Account { GlobalId = 8700, AccountName = "Acme Sales", AchievementsEnabled = true };
            Db.Save(account);
            IxnovikInfo.SetSetting("account_id", "8700");
            var user = new User { GlobalId = 8701, Username = "ana-progress" };
            user.Save(sync: false);
            // The user_id setting makes 8701, not the colleague, the current user.
            IxnovikInfo.SetSetting("user_id", "8701");
            var colleague = new User { GlobalId = 8702, Username = "bia-progress" };
            colleague.Save(sync: false);
            new GoalAttributionStats { GoalName = "Ten visits", GoalStatus = "O", GoalIsActive = true, DueDate = DateTime.Today.AddDays(10),
                User = user, UserProgress = 40, GroupAverageProgress = 55 }.Save(sync: false);
            new UserStats { User = user, VisitsCount = 12, VisitsDuration = 7, CreatedCompaniesCount = 3 }.Save(sync: false);
            new StatsChampions { Account = account, VisitsCountChampion = user, VisitsDurationChampion = colleague,
                CreatedCompaniesCountChampion = user }.Save(sync: false);

            var progress = new MyProgressViewModel();
            progress.OnCreate();

            var goal = Assert.Single(progress.GoalProgressEntries);
            // Progress numbers must be shown as percent texts, so 40 becomes "40%" and 55 becomes
            // "55%".
            Assert.Equal(("Ten visits", 40, "40%", 55, "55%"), (goal.GoalName, goal.UserProgress, goal.UserProgressMessage, goal.GroupProgress, goal.GroupProgressMessage));
            // Visits count 12 and companies 3 are the user's championships. Visit duration 7
            // belongs to the colleague, so it is false.
            Assert.Equal(new[] { ("12", true), ("7", false), ("3", true) }, progress.UserStatsEntries.Select(s => (s.Value, s.IsChampion)));
        }
    }
}
