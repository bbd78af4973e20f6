/*
 * Checks OpportunityRevoke records. A record is valid only when its account, revoker and
 * opportunity objects are loaded. Any record can be received, but one can be published only when
 * all three global keys are nonzero.
 */
using Ixnovik.Core.DataModel.DataIntegrity;

namespace Ixnovik.Core.DataModel
{
	public class OpportunityRevokeIntegrityCheck : ITypedIntegrityCheck<OpportunityRevoke>
	{
		public bool IsValid(OpportunityRevoke opportunityRevoke)
		{
			return (opportunityRevoke.Account != null) && (opportunityRevoke.RevokedBy != null) && (opportunityRevoke.Opportunity != null);
		}

		public bool CanReceive(OpportunityRevoke opportunityRevoke)
		{
			return true;
		}

		public bool CanPublish(OpportunityRevoke opportunityRevoke)
		{
			if (opportunityRevoke.GlobalRevokedById == 0)
			{
				return false;
			}

			if (opportunityRevoke.GlobalRevokesId == 0)
			{
				return false;
			}

			if (opportunityRevoke.GlobalOpportunityId == 0)
			{
				return false;
			}

			return true;
		}
	}
}
