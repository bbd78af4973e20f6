/*
 * Decides once whether an achievement unlocks. Each Check wraps the value as the "value" property
 * of a JSON object and evaluates the achievement's predicate on it. The first true result marks
 * the evaluator unlocked, saves an UnlockedAchievement and publishes an
 * AchievementUnlockedMessage.
 */
using System;
using System.Collections.Generic;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.AppCenter.Crashes;

namespace Ixnovik.Gamification.Achievements
{
	public class AchievementEvaluator
	{
		private object UnlockLock = new object();
		private AchievementPredicate Predicate;
		private bool Unlocked;

		public Achievement Achievement { get; private set; }

		internal AchievementEvaluator(Achievement achievement)
		{
			if (achievement == null)
			{
				throw new ArgumentNullException(nameof(achievement));
			}

			Achievement = achievement;
			Predicate = new AchievementPredicate(achievement.Predicate);
		}

		/// <summary>
		/// The lock makes testing and setting Unlocked a single step, so concurrent calls unlock at
		/// most once. After that, every call returns false without evaluating.
		/// </summary>
		internal bool Check(object value)
		{
			lock (UnlockLock)
			{
				if (!Unlocked)
				{
					bool evaluation = EvaluatePredicate(value);
					if (evaluation)
					{
						AchievementUnlocked();
						return true;
					}
				}

				return false;
			}
		}

		private bool EvaluatePredicate(object value)
		{
			try
			{
				JObject parameter = new JObject();
				parameter["value"] = new JValue(value);

				return Predicate.Evaluate(parameter);
			}
			catch (Exception ex)
			{
				// Any exception from wrapping or evaluating is logged and reported with the
				// achievement, aggregation, predicate and value, then counts as false, so the
				// achievement stays locked for later checks.
				Mvx.Error("Error evaluating predicate");
				Mvx.Error("  Achievement:{0} Aggregation:{1}", Achievement.GlobalId, Achievement.AggregationCode);
				Mvx.Error("  value:{0} predicate:{1}", value, Achievement.Predicate);
				Mvx.Error(ex.ToString());

				var metadata = new Dictionary<string, string>
				{
					{ nameof(Achievement), Achievement.GlobalId.ToString() },
					{ "Aggregation", Achievement.AggregationCode },
					{ nameof(Achievement.Predicate), Achievement.Predicate },
					{ "Value", value.ToString() }
				};

				Crashes.TrackError(ex, metadata);

				return false;
			}
		}

		private void AchievementUnlocked()
		{
			// This is set before saving, so if saving or publishing throws, the exception leaves
			// Check with the evaluator still unlocked.
			Unlocked = true;
			
			var ach = new UnlockedAchievement
			{
				Achievement = Achievement,
				User = IxnovikInfo.GetUser(),
				UnlockTimestamp = DateTime.Now
			};
			
			ach.Save(true, false);
			
			Mvx.Resolve<IMvxMessenger>().Publish(new AchievementUnlockedMessage(this, Achievement));
		}
	}
}
