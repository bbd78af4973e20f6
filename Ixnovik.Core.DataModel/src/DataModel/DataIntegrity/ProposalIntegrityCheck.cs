/*
 * Checks a proposal through its account, its OpenBy user and its opportunity. IsValid requires the
 * three objects loaded, CanPublish requires the matching global ids nonzero, and CanReceive
 * requires the matching local ids nonzero. Every method stops at the first missing link, in the
 * order account, opener, opportunity, and returns true only when all three are set.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class ProposalIntegrityCheck : ITypedIntegrityCheck<Proposal>
    {
        public bool IsValid(Proposal proposal)
        {
            if (proposal.Account == null)
            {
                return false;
            }

            if (proposal.OpenBy == null)
            {
                return false;
            }

            if (proposal.Opportunity == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(Proposal proposal)
        {
            if (proposal.GlobalAccountId == 0)
            {
                return false;
            }

            if (proposal.GlobalOpenById == 0)
            {
                return false;
            }

            if (proposal.GlobalOpportunityId == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(Proposal proposal)
        {
            if (proposal.LocalAccountId == 0)
            {
                return false;
            }

            if (proposal.LocalOpenById == 0)
            {
                return false;
            }

            if (proposal.LocalOpportunityId == 0)
            {
                return false;
            }

            return true;
        }
    }
}
