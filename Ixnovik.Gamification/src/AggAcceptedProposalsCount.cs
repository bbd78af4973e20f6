/*
 * Republishes the current user's accepted-proposal total whenever a proposal message arrives for a
 * proposal that user opened. The handler runs on a thread pool thread through the base class's
 * guarded subscription and publishes the sum under this aggregation's code.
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
    class AggAcceptedProposalsCount : AggregationBase
    {
        internal override string Code
        {
            get { return "accepted_proposals_count"; }
        }

        internal override void Subscribe(IMvxMessenger messenger)
        {
            SubscribeSafeHandler<ProposalMessage>(messenger, HandleProposalSaved);
        }

        private void HandleProposalSaved(ProposalMessage obj)
        {
            User user = IxnovikInfo.GetUserExOnError();
            if (obj.Sender.LocalOpenById == user.LocalId)
            {
                UserStats userStats = UserStats.GetForUser(user);
                // Adds the stored stats baseline to the count queried with the baseline's date,
                // truncated to midnight by Date; e.g. 12 stored plus 3 returned publishes 15.
                int acceptedProposalCount = userStats.AcceptedProposalsCount + Proposal.AcceptedCount(user, userStats.ModificationTimestamp.Date);
                Mvx.Resolve<IMvxMessenger>()
                    .Publish(new AggregationResultMessage(this, acceptedProposalCount));
            }
        }
    }
}
