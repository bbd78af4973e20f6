/*
 * Typed model message for a visit, whose Sender is cast back to Visit.
 */
namespace Ixnovik.Core.Messages
{
	public class VisitMessage : BaseModelMessage
	{
		public new DataModel.Visit Sender => (DataModel.Visit)base.Sender;

		public VisitMessage(DataModel.Visit visit, bool created)
			: base(visit, created)
		{
		}
	}
}
