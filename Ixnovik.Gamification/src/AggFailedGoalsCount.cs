/*
 * Publishes the current user's failed-goal total whenever a goal attribution stats message for
 * that user carries a completion date. The value is recomputed by GoalAttributionStats.FailedCount
 * on each such message, with no stats baseline added, unlike the completed-goal aggregation that
 * listens to the same message.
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
    class AggFailedGoalsCount : AggregationBase
    {
        internal override string Code
        {
            get { return "failed_goals_count"; }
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
                // A stats record whose completion date is still default, DateTime.MinValue,
                // publishes nothing.
                if (attributionStats.UserCompletionDate != default)
                {
                    int completedGoalCount = GoalAttributionStats.FailedCount(user);
                    Mvx.Resolve<IMvxMessenger>()
                        .Publish(new AggregationResultMessage(this, completedGoalCount));
                }
            }
        }

    }
}
