/*
 * Typed model message for an opportunity; Sender casts the base sender back to Opportunity.
 */
namespace Ixnovik.Core.Messages
{
	public class OpportunityMessage : BaseModelMessage
	{
		public new DataModel.Opportunity Sender => (DataModel.Opportunity)base.Sender;

		public OpportunityMessage(DataModel.Opportunity opportunity, bool created)
			: base(opportunity, created)
		{
		}
	}
}
