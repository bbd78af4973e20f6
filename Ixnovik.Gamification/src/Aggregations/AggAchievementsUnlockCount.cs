/*
 * On each UnlockedAchievementMessage for an achievement unlocked by the current user, publishes
 * the user's total unlocked count from UnlockedAchievement.Count.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Messages;
using Ixnovik.Core.Shared;
using System;

namespace Ixnovik.Gamification.Aggregations
{
	internal class AggAchievementsUnlockCount : AggregationBase
	{
		internal override string Code => "achievements_unlock_count";

		internal override void Subscribe(IMvxMessenger messenger)
		{
			SubscribeSafeHandler<UnlockedAchievementMessage>(messenger, HandleUnlockedAchievement);
		}

		private void HandleUnlockedAchievement(UnlockedAchievementMessage obj)
		{
			User user = IxnovikInfo.GetUserExOnError();
			
			// The sender is cast directly, so a message whose sender is not an UnlockedAchievement
			// throws here.
			UnlockedAchievement unlockedAchievement = (UnlockedAchievement)obj.Sender;
			if (unlockedAchievement.LocalUserId == user.LocalId)
			{
				int count = UnlockedAchievement.Count(user);
				
				Mvx.Resolve<IMvxMessenger>().Publish(new AggregationResultMessage(this, count));
			}
		}
	}
}
