/*
 * Checks an opportunity invite. IsValid needs the Account, InvitedBy and Opportunity objects
 * loaded. CanPublish needs nonzero global InvitedBy, Invites and Opportunity ids but no account
 * id. CanReceive needs the local account id plus the three local ids. The Invites link is
 * therefore tested only by the id checks, not by IsValid.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class OpportunityInviteIntegrityCheck : ITypedIntegrityCheck<OpportunityInvite>
    {
        public bool IsValid(OpportunityInvite oppotunityInvite)
        {
            if (oppotunityInvite.Account == null)
            {
                return false;
            }

            if (oppotunityInvite.InvitedBy == null)
            {
                return false;
            }

            if (oppotunityInvite.Opportunity == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(OpportunityInvite oppotunityInvite)
        {
            if (oppotunityInvite.GlobalInvitedById == 0)
            {
                return false;
            }

            // A zero GlobalInvitesId blocks publishing even when the inviter and the opportunity
            // already have global ids.
            if (oppotunityInvite.GlobalInvitesId == 0)
            {
                return false;
            }

            if (oppotunityInvite.GlobalOpportunityId == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(OpportunityInvite oppotunityInvite)
        {
            if (oppotunityInvite.LocalAccountId == 0)
            {
                return false;
            }

            if (oppotunityInvite.LocalInvitedById == 0)
            {
                return false;
            }

            if (oppotunityInvite.LocalInvitesId == 0)
            {
                return false;
            }

            if (oppotunityInvite.LocalOpportunityId == 0)
            {
                return false;
            }

            return true;
        }
    }
}
