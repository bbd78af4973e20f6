/*
 * Message an AchievementEvaluator publishes when it unlocks an achievement. The evaluator is its
 * sender, and the unlocked achievement, which may not be null, travels with it.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;
using System;

namespace Ixnovik.Gamification.Achievements
{
	public class AchievementUnlockedMessage : MvxMessage
	{
		public Achievement Achievement { get; private set; }

		public AchievementUnlockedMessage(AchievementEvaluator sender, Achievement achievement)
			: base(sender)
		{
			if (achievement == null)
			{
				throw new ArgumentNullException(nameof(achievement));
			}

			Achievement = achievement;
		}
	}
}
