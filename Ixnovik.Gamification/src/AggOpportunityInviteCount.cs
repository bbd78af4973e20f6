/*
 * Publishes the current user's opportunity-invite count whenever an invite message concerns an
 * invite linked to that user. The count is requeried on each message, so it reflects all stored
 * invites rather than a running increment.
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
    class AggOpportunityInviteCount : AggregationBase
    {
        internal override string Code
        {
            get { return "opportunity_invite_count"; }
        }

        internal override void Subscribe(IMvxMessenger messenger)
        {
            SubscribeSafeHandler<OpportunityInviteMessage>(messenger, HandleOpportunityInviteMessage);
        }

        private void HandleOpportunityInviteMessage(OpportunityInviteMessage obj)
        {
            OpportunityInvite invite = obj.Sender;
            User user = IxnovikInfo.GetUserExOnError();
            // Only invites whose LocalInvitedById matches the current user's local id lead to a
            // publish.
            if (invite.LocalInvitedById == user.LocalId)
            {
                int invitesCount = OpportunityInvite.CountByInvitingUser(user);
                Mvx.Resolve<IMvxMessenger>().Publish(new AggregationResultMessage(this, invitesCount));
            }
        }
    }
}
