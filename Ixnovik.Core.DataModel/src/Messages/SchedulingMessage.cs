/*
 * Model message for a scheduling; its Sender stays untyped.
 */
namespace Ixnovik.Core.Messages
{
	public class SchedulingMessage : BaseModelMessage
	{
		public SchedulingMessage(DataModel.Scheduling scheduling, bool created)
			: base(scheduling, created)
		{
		}
	}
}
