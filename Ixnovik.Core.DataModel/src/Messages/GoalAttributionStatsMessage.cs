/*
 * Typed model message for goal attribution stats, whose Sender property casts the base sender back
 * to GoalAttributionStats.
 */
namespace Ixnovik.Core.Messages
{
	public class GoalAttributionStatsMessage : BaseModelMessage
	{
		public new DataModel.GoalAttributionStats Sender => (DataModel.GoalAttributionStats)base.Sender;

		public GoalAttributionStatsMessage(DataModel.GoalAttributionStats stats, bool created)
			: base(stats, created)
		{
		}
	}
}
