/*
 * Publishes the current user's proposal total whenever a proposal message concerns a proposal that
 * user opened, with no status filter. The count comes from Proposal.CreatedByUserCount alone,
 * without the stats baseline used for accepted proposals.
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
    class AggProposalsCount : AggregationBase
    {
        internal override string Code
        {
            get { return "proposal_count"; }
        }

        internal override void Subscribe(IMvxMessenger messenger)
        {
            SubscribeSafeHandler<ProposalMessage>(messenger, HandleProposalChange);
        }

        private void HandleProposalChange(ProposalMessage obj)
        {
            Proposal proposal = obj.Sender;
            User user = IxnovikInfo.GetUserExOnError();
            if (proposal.LocalOpenById == user.LocalId)
            {
                // Requeried on every message, so edits to an existing proposal republish an
                // unchanged total.
                int proposalCount = Proposal.CreatedByUserCount(user);
                Mvx.Resolve<IMvxMessenger>()
                    .Publish(new AggregationResultMessage(this, proposalCount));
            }
        }
    }
}
