/*
 * Holds the evaluators for one aggregation code and passes each aggregation result value to them.
 * Add, Remove and Check all lock the same list, so evaluators are never added or removed while a
 * result is being checked against them.
 */
using Cirrious.CrossCore;
using Ixnovik.Core.DataModel;
using Ixnovik.Gamification.Aggregations;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixnovik.Gamification.Achievements
{
    /// <summary>
    /// Handles a list of Achievement Watchers that listen to the same aggregation
    /// </summary>
    class AggregationResultHandler
    {
        internal string AggregationCode { get; private set; }
        /// <summary>
        /// Reads Count without taking the list lock. AggregationResultWatcher uses it to decide
        /// when to drop this handler.
        /// </summary>
        internal  bool IsEmpty {  get { return AchievementWatcherList.Count == 0; } }
        
        private List<AchievementEvaluator> AchievementWatcherList = new List<AchievementEvaluator>();

        internal AggregationResultHandler(string aggregationCode)
        {
            AggregationCode = aggregationCode;
        }

        internal void Add(AchievementEvaluator watcher)
        {
            lock (AchievementWatcherList)
            {
                // Duplicates are matched by Achievement.LocalId. A second evaluator for an
                // achievement already held is ignored, and the first one stays.
                if (!AchievementWatcherList.Any(w => w.Achievement.LocalId == watcher.Achievement.LocalId))
                {
                    AchievementWatcherList.Add(watcher);
                }
            }
        }

        internal void Remove(Achievement achievement)
        {
            lock (AchievementWatcherList)
            {
                // Removes every evaluator with a matching LocalId. Removing an achievement that is
                // not held changes nothing.
                AchievementWatcherList.RemoveAll(w => w.Achievement.LocalId == achievement.LocalId);
            }
        }

        /// <summary>
        /// Check all stored achievements against the aggregation result
        /// </summary>
        /// <param name="msg"></param>
        internal void Check(AggregationResultMessage msg)
        {
            lock (AchievementWatcherList)
            {
                // The loop runs to the end even when an evaluator throws, because the private
                // Check catches per evaluator.
                foreach (var watcher in AchievementWatcherList)
                {
                    Check(watcher, msg);
                }
            }
        }

        private void Check(AchievementEvaluator watcher, AggregationResultMessage msg)
        {
            // An exception is logged with the achievement and aggregation codes and reported to
            // App Center. The exception is not rethrown, so the remaining evaluators still get the
            // value.
            try
            {
                watcher.Check(msg.Value);
            }
            catch (Exception e)
            {
                Mvx.Error("Unhandled exception on HandleAggregationResult");
                Mvx.Error("  Achievement:{0} Aggregation:{1} MessageAggregation:{2}", watcher.Achievement.LocalId, watcher.Achievement.AggregationCode, msg.Aggregation.Code);
                Mvx.Error(e.ToString());
                Crashes.TrackError(e);
            }
        }
    }
}
