/*
 * Publishes the current user's opened-opportunity total whenever an opportunity message concerns
 * an opportunity that user opened. The total is recomputed by Opportunity.OpenedByUserCount on
 * each message, so duplicate messages republish the same value.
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
    class AggOpportunityCreationCount : AggregationBase
    {
        internal override string Code
        {
            get { return "opportunity_creation_count"; }
        }

        internal override void Subscribe(IMvxMessenger messenger)
        {
            SubscribeSafeHandler<OpportunityMessage>(messenger, HandleOpportunitySaved);
        }

        private void HandleOpportunitySaved(OpportunityMessage obj)
        {
            User user = IxnovikInfo.GetUserExOnError();
            // Ownership is judged by LocalOpenById; opportunities opened by others publish
            // nothing.
            if (obj.Sender.LocalOpenById == user.LocalId)
            {
                int opportunityCreationCount = Opportunity.OpenedByUserCount(user);
                Mvx.Resolve<IMvxMessenger>()
                    .Publish(new AggregationResultMessage(this, opportunityCreationCount));
            }
        }
    }
}
