/*
 * Model message for an unlocked achievement; its Sender stays untyped.
 */
namespace Ixnovik.Core.Messages
{
	public class UnlockedAchievementMessage : BaseModelMessage
	{
		public UnlockedAchievementMessage(DataModel.UnlockedAchievement unlock, bool created)
			: base(unlock, created)
		{
		}
	}
}
