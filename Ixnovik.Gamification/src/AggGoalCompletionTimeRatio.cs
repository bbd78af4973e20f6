/*
 * Publishes how much of a goal's allotted time the current user used, once that user's goal stats
 * carry a completion date. The ratio divides the days from start to completion by the days from
 * start to due date.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Ixnovik.Core.Shared;
using Ixnovik.Gamification.Aggregations;
using Microsoft.AppCenter.Crashes;
using System;

namespace Ixnovik.Gamification
{
    class AggGoalCompletionTimeRatio : AggregationBase
    {
        internal override string Code
        {
            get { return "goal_completion_time_ratio"; }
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
                if(attributionStats.UserCompletionDate != default)
                {
                    TimeSpan goalTimeSpan = attributionStats.DueDate - attributionStats.StartDate;
                    TimeSpan usedTimeSpan = attributionStats.UserCompletionDate - attributionStats.StartDate;
                    // E.g. a 10-day goal completed on day 5 gives 5/10 = 0.5, and completing on
                    // day 12 gives 1.2; being double division, a zero-length goal span yields
                    // infinity or NaN instead of throwing.
                    double timeUsageRatio = usedTimeSpan.TotalDays / goalTimeSpan.TotalDays;
                    Mvx.Resolve<IMvxMessenger>()
                        .Publish(new AggregationResultMessage(this, timeUsageRatio));
                }                
            }
        }
    }
}
