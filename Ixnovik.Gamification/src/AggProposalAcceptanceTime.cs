/*
 * Publishes how long one of the current user's proposals took to be accepted, as the span from its
 * creation to its last modification. Only proposals opened by that user with status "A" qualify.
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
    class AggProposalAcceptanceTime : AggregationBase
    {
        internal override string Code
        {
            get { return "proposals_acceptance_time"; }
        }

        internal override void Subscribe(IMvxMessenger messenger)
        {
            SubscribeSafeHandler<ProposalMessage>(messenger, HandleProposalSaved);
        }

        private void HandleProposalSaved(ProposalMessage obj)
        {
            User user = IxnovikInfo.GetUserExOnError();
            Proposal proposal = obj.Sender;
            if (proposal.LocalOpenById == user.LocalId && proposal.Status == "A")
            {
                // E.g. created at 09:00 and last modified at 15:00 gives six hours; each message
                // for the same accepted proposal publishes again.
                TimeSpan acceptanceTime = proposal.ModifiedAt - proposal.CreatedAt;
                Mvx.Resolve<IMvxMessenger>()
                    .Publish(new AggregationResultMessage(this, acceptanceTime));
            }
        }
    }
}
