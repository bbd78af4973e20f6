/*
 * Typed model message for a proposal, whose Sender is cast back to Proposal.
 */
namespace Ixnovik.Core.Messages
{
	public class ProposalMessage : BaseModelMessage
	{
		public new DataModel.Proposal Sender => (DataModel.Proposal)base.Sender;

		public ProposalMessage(DataModel.Proposal proposal, bool created)
			: base(proposal, created)
		{
		}
	}
}
