/*
 * Typed model message for an opportunity invite, whose Sender is cast back to OpportunityInvite.
 */
namespace Ixnovik.Core.Messages
{
	public class OpportunityInviteMessage : BaseModelMessage
	{
		public new DataModel.OpportunityInvite Sender => (DataModel.OpportunityInvite)base.Sender;

		public OpportunityInviteMessage(DataModel.OpportunityInvite invite, bool created)
			: base(invite, created)
		{
		}
	}
}
