/*
 * Publishes the current user's total break count each time a break-info message concerns that
 * user. The count is recomputed from stored records on every message, so repeated messages for the
 * same break publish the same total.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Ixnovik.Core.Shared;
using Ixnovik.Gamification.Aggregations;
using Microsoft.AppCenter.Crashes;
using Cirrious.CrossCore;

namespace Ixnovik.Gamification
{
    class AggBreakCount: AggregationBase
    {
        internal override string Code
        {
            get { return "break_count"; }
        }

        internal override void Subscribe(IMvxMessenger messenger)
        {
            SubscribeSafeHandler<UserBreakInfoMessage>(messenger, HandleBreakInfoChange);
        }

        private void HandleBreakInfoChange(UserBreakInfoMessage obj)
        {
            UserBreakInfo breakInfo = obj.Sender;
            User user = IxnovikInfo.GetUserExOnError();
            // Messages about other users' breaks are ignored and publish nothing.
            if (breakInfo.LocalUserId == user.LocalId)
            {
                int breaksCount = UserBreakInfo.CountByUser(user);
                Mvx.Resolve<IMvxMessenger>().Publish(new AggregationResultMessage(this, breaksCount));
            }
        }
    }
}
