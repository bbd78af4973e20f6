/*
 * Publishes the current user's completed-goal total when a goal attribution stats message for that
 * user carries a completion date. The total adds the completed count queried for the user to the
 * stored stats baseline. The user comes from IxnovikInfo.GetUser, not GetUserExOnError as most
 * sibling aggregations use.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Ixnovik.Core.Shared;
using Ixnovik.Gamification.Aggregations;
using Microsoft.AppCenter.Crashes;

namespace Ixnovik.Gamification
{
    class AggCompletedGoalsCount : AggregationBase
    {
        internal override string Code
        {
            get { return "completed_goals_count"; }
        }

        internal override void Subscribe(IMvxMessenger messenger)
        {
            SubscribeSafeHandler<GoalAttributionStatsMessage>(messenger, HandleStatsChange);
        }

        private void HandleStatsChange(GoalAttributionStatsMessage obj)
        {
            GoalAttributionStats attributionStats = obj.Sender;
            User user = IxnovikInfo.GetUser();
            if (attributionStats.LocalUserId == user.LocalId)
            {
                // default for DateTime is DateTime.MinValue, so stats with no completion date
                // publish nothing.
                if (attributionStats.UserCompletionDate != default)
                {
                    UserStats userStats = UserStats.GetForUser(user);
                    int completedGoalCount = GoalAttributionStats.CompletedCount(user) + userStats.CompletedGoalsCount;
                    Mvx.Resolve<IMvxMessenger>()
                        .Publish(new AggregationResultMessage(this, completedGoalCount));
                }
            }
        }
    }
}
