/*
 * Checks a proposal's extra-info value. IsValid needs a loaded Account and Metadata and a
 * non-empty Value, and CanReceive needs only a nonzero local account id. CanPublish always returns
 * false, whatever the record holds.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class ProposalExtraInfoIntegrityCheck : ITypedIntegrityCheck<ProposalExtraInfo>
    {
        public bool IsValid(ProposalExtraInfo extra)
        {
            if (extra.Account == null)
            {
                return false;
            }

            if (extra.Metadata == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(extra.Value))
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(ProposalExtraInfo extra)
        {
            return false;
        }

        public bool CanReceive(ProposalExtraInfo extra)
        {
            if (extra.LocalAccountId == 0)
            {
                return false;
            }

            return true;
        }
    }
}
