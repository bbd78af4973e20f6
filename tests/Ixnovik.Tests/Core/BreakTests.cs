/*
 * Tests the break toggle on UserBreakInfoViewModel. Toggling without a chosen interval gives only
 * an Interval error and no current break. After a 30-minute interval is picked through the list
 * picker, toggling stores a break of that length under the account. A fresh view model then sees
 * the user as not working, and toggling it marks the break interrupted.
 */
using System;
using Cyroto.MvxPlugins.UI.Core;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Tests.DataModel;
using Xunit;

namespace Ixnovik.Tests.Core
{
    [Collection("Database")]
    public class BreakTests
    {
        readonly Screen screen;

        public BreakTests(Database database)
        {
            screen = Screen.Start();
        }

        [Fact]
        public void A_break_needs_an_interval_is_stored_with_it_and_ends_when_toggled_again()
        {
            Db.Save(new Account { GlobalId = 8601, AccountName = "Padaria Sales" });
            IxnovikInfo.SetSetting("account_id", "8601");
            var rep = new User { Username = "rep-breaks" };
            rep.Save(sync: false);
            // The user_id setting below carries this global id, 8602, which makes the rep the
            // current user.
            DualKeyHelper.UpdateGlobalId(typeof(User), rep.LocalId, 8602);
            IxnovikInfo.SetSetting("user_id", "8602");

            var breakInfo = new UserBreakInfoViewModel();
            breakInfo.ToggleBreak.Execute(null);
            Assert.Equal("Interval", Assert.Single(breakInfo.Errors).Key);
            Assert.Null(UserBreakInfo.CurrentBreak(rep));

            breakInfo.ShowBreakOptions.Execute(null);
            screen.Next<ListItemPicker>().OnItemSelected(TimeSpan.FromMinutes(30));
            breakInfo.ToggleBreak.Execute(null);
            var current = UserBreakInfo.CurrentBreak(rep);
            // EndTime minus StartTime must equal the picked 30 minutes.
            Assert.Equal((TimeSpan.FromMinutes(30), 8601), (current.EndTime - current.StartTime, current.GlobalAccountId));

            // A new view model picks up the stored break, so it starts with IsWorking false.
            var onBreak = new UserBreakInfoViewModel();
            Assert.False(onBreak.IsWorking);
            onBreak.ToggleBreak.Execute(null);
            Assert.True(Db.Get<UserBreakInfo>(current.LocalId).Interrupted);
            Assert.Null(UserBreakInfo.CurrentBreak(rep));
        }
    }
}
