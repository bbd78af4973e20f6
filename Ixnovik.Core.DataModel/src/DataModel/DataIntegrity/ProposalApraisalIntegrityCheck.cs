/*
 * Checks a proposal appraisal through its account, appraiser and proposal links. IsValid needs the
 * three objects loaded, CanPublish needs the three global ids nonzero, and CanReceive needs the
 * three local ids nonzero. Each method tests the links in that order and returns false early. The
 * account comes first in every method, so a record with no account fails before the other links
 * are looked at.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class ProposalApraisalIntegrityCheck : ITypedIntegrityCheck<ProposalAppraisal>
    {
        public bool IsValid(ProposalAppraisal proposalApraisal)
        {
            if (proposalApraisal.Account == null)
            {
                return false;
            }

            if (proposalApraisal.Appraiser == null)
            {
                return false;
            }

            if (proposalApraisal.Proposal == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(ProposalAppraisal proposalApraisal)
        {
            if (proposalApraisal.GlobalAccountId == 0)
            {
                return false;
            }

            if (proposalApraisal.GlobalAppraiserId == 0)
            {
                return false;
            }

            if (proposalApraisal.GlobalProposalId == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(ProposalAppraisal proposalApraisal)
        {
            if (proposalApraisal.LocalAccountId == 0)
            {
                return false;
            }

            if (proposalApraisal.LocalAppraiserId == 0)
            {
                return false;
            }

            if (proposalApraisal.LocalProposalId == 0)
            {
                return false;
            }

            return true;
        }
    }
}
