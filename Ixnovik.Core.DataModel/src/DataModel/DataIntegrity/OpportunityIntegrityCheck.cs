/*
 * Checks an opportunity's three links, which are the account, the company and the OpenBy user, at
 * each stage. IsValid needs the objects loaded, CanPublish needs the global ids nonzero, and
 * CanReceive needs the local ids nonzero. Each method tests the links in that order and returns
 * false at the first gap, so all three must be present for a true result.
 */
namespace Ixnovik.Core.DataModel.DataIntegrity
{
    public class OpportunityIntegrityCheck : ITypedIntegrityCheck<Opportunity>
    {
        public bool IsValid(Opportunity opportunity)
        {
            if (opportunity.Account == null)
            {
                return false;
            }

            if (opportunity.Company == null)
            {
                return false;
            }

            if (opportunity.OpenBy == null)
            {
                return false;
            }

            return true;
        }

        public bool CanPublish(Opportunity opportunity)
        {
            if (opportunity.GlobalAccountId == 0)
            {
                return false;
            }

            if (opportunity.GlobalCompanyId == 0)
            {
                return false;
            }

            if (opportunity.GlobalOpenById == 0)
            {
                return false;
            }

            return true;
        }

        public bool CanReceive(Opportunity opportunity)
        {
            if (opportunity.LocalAccountId == 0)
            {
                return false;
            }

            if (opportunity.LocalCompanyId == 0)
            {
                return false;
            }

            if (opportunity.LocalOpenById == 0)
            {
                return false;
            }

            return true;
        }
    }
}
