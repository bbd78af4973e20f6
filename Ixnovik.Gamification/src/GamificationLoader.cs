/*
 * Starts and stops gamification for the current user. Load, under a lock, proceeds only when an
 * account exists with achievements enabled: it adds a watcher for every locked achievement, then
 * loads the aggregations those achievements name. Unload, under the same lock, clears aggregations
 * and watchers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Core.Shared.Exceptions;
using Microsoft.AppCenter.Crashes;

namespace Ixnovik.Gamification
{
	public class GamificationLoader : IGamificationLoader
	{
		private readonly object StateLock = new object();
		private Aggregations.ActiveAggregations ActiveAggregations;
		private Achievements.AggregationResultWatcher AggregationWatcher;

		public GamificationLoader(IMvxMessenger messenger)
		{
			AggregationWatcher = new Achievements.AggregationResultWatcher(messenger);
			ActiveAggregations = new Aggregations.ActiveAggregations(messenger);
		}

		public void Load()
		{
			lock (StateLock)
			{
				try
				{
					User user = IxnovikInfo.GetUserExOnError();
					Account account = IxnovikInfo.GetAccount();

					if (account != null && account.AchievementsEnabled)
					{
						List<Achievement> lockedAchievements = Achievement.GetLocked(user);
						LoadAchievementWatchers(lockedAchievements);

						LoadAggregations(lockedAchievements);
					}
				}
				catch (UserNotFoundException ex)
				{
					// A UserNotFoundException from anywhere in the try block is reported, and the
					// remaining steps are skipped.
					Crashes.TrackError(ex);
				}
			}
		}

		private void LoadAchievementWatchers(List<Achievement> lockedAchievements)
		{
			foreach (Achievement achievement in lockedAchievements)
			{
				try
				{
					AggregationWatcher.Add(achievement);
				}
				catch (Exception ex)
				{
					// Failures are reported per achievement, so one failing Add does not stop the
					// rest.
					Crashes.TrackError(ex);
				}
			}
		}

		private void LoadAggregations(List<Achievement> lockedAchievements)
		{
			// Several achievements may share a code; the set passes each code once.
			HashSet<string> aggregationCodes = new HashSet<string>(
				lockedAchievements.Select((arg) => arg.AggregationCode));

			ActiveAggregations.Load(aggregationCodes);
		}

		public void Unload()
		{
			lock (StateLock)
			{
				ActiveAggregations.Clear();
				AggregationWatcher.Clear();
			}
		}
	}
}
