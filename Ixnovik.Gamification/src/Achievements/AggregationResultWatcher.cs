/*
 * Routes aggregation results from the MvvmCross messenger to one handler per aggregation code, and
 * drops achievements once they are unlocked. Both subscriptions run on thread-pool threads, so
 * handlers can run concurrently and the dictionary is guarded by its own lock. Add creates a
 * handler on first use of a code. Remove and Check publish an AggregationUnloadMessage when no
 * achievement is left listening to a code. Clear drops all handlers and disposes both
 * subscriptions.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using Cirrious.CrossCore;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Gamification.Aggregations;

namespace Ixnovik.Gamification.Achievements
{
    /// <summary>
    /// Listens to aggregation results and feeds the achievement watchers
    /// </summary>
    class AggregationResultWatcher
    {
        IMvxMessenger Messenger;
        /// <summary>
        /// Keyed by Achievement.AggregationCode, which is matched against message.Aggregation.Code.
        /// </summary>
        Dictionary<string, AggregationResultHandler> AggregationResultHandlers = new Dictionary<string, AggregationResultHandler>();
        /// <summary>
        /// Holding the tokens keeps the subscriptions active until Clear disposes them and sets
        /// them to null.
        /// </summary>
        MvxSubscriptionToken AggregationResultSubscription;
        MvxSubscriptionToken AchievementUnlockSubscription;

        internal AggregationResultWatcher(IMvxMessenger messenger)
        {
            this.Messenger = messenger;
            AggregationResultSubscription =  messenger.SubscribeOnThreadPoolThread<AggregationResultMessage>(HandleAggregationResult);
            AchievementUnlockSubscription = messenger.SubscribeOnThreadPoolThread<AchievementUnlockedMessage>(HandleAchievementUnlocked);
        }

        private void HandleAggregationResult(AggregationResultMessage message)
        {
            // Any exception from Check is caught here, so it does not escape into the messenger's
            // thread-pool callback. It is logged and reported with the aggregation code as a
            // property.
            try
            {
                Check(message);               
            }
            catch (Exception e)
            {
                Mvx.Error("Unhandled Exception on HandleAggregationResult");
                var properties = new Dictionary<string, string> { { "HandleAggregationResult", "Aborted" } };
                properties["Aggregation"] = message.Aggregation.Code;
                Mvx.Error("  Aggregation:{0} Value:{1}", message.Aggregation.Code, message.Value);
                Mvx.Error(e.ToString());
                Crashes.TrackError(e, properties);
            }
        }

        private void HandleAchievementUnlocked(AchievementUnlockedMessage message)
        {
            // Failures while removing are caught, logged and reported with the achievement's
            // GlobalId and aggregation code.
            try
            {
                Remove(message.Achievement);
            }
            catch (Exception e)
            {
                Mvx.Error("Unhandled Exception on HandleAchievementUnlocked");
                var properties = new Dictionary<string, string> { { "HandleAchievementUnlocked", "Aborted" } };
                properties["Achievement"] = message.Achievement.GlobalId.ToString();
                properties["Aggregation"] = message.Achievement.AggregationCode;
                Mvx.Error("  Achievement:{0} Aggregation:{1}", message.Achievement.GlobalId, message.Achievement.AggregationCode);
                Mvx.Error(e.ToString());
                Crashes.TrackError(e, properties);
            }
        }

        internal void Add(Achievement achievement)
        {
            lock (AggregationResultHandlers)
            {
                var aggregationCode = achievement.AggregationCode;
                AggregationResultHandler handler;
                // The handler is created lazily. For example, two achievements with code "steps"
                // end up in one shared handler.
                if (!AggregationResultHandlers.TryGetValue(aggregationCode, out handler))
                {
                    handler = new AggregationResultHandler(aggregationCode);
                    AggregationResultHandlers[aggregationCode] = handler;
                }
                // A new evaluator is built on every call, but the handler discards it if an
                // evaluator with the same LocalId is already present.
                handler.Add(new AchievementEvaluator(achievement));
            }
        }

        private void Remove(Achievement achievement)
        {
            lock (AggregationResultHandlers)
            {
                var aggregationCode = achievement.AggregationCode;

                // An unlock for a code that has no handler does nothing.
                if (AggregationResultHandlers.TryGetValue(aggregationCode, out var handler))
                {
                    handler.Remove(achievement);

                    // When the last achievement for a code is unlocked, the handler is removed and
                    // an unload message announces that the code has no listeners left.
                    if (handler.IsEmpty)
                    {
                        AggregationResultHandlers.Remove(aggregationCode);
                        Messenger.Publish(new AggregationUnloadMessage(this, aggregationCode));
                    }
                }
            }
        }

        private void Check(AggregationResultMessage message)
        {
            lock (AggregationResultHandlers)
            {
                // A result for an unknown code, or for a handler that has emptied, publishes an
                // unload message instead of being checked. Every such result publishes it again.
                if (AggregationResultHandlers.TryGetValue(message.Aggregation.Code, out var handler) && !handler.IsEmpty)
                {
                    // Runs under both the dictionary lock and the handler's list lock. Add and
                    // Remove on this watcher wait until every evaluator has seen the value.
                    handler.Check(message);
                }
                else
                {
                    Messenger.Publish(new AggregationUnloadMessage(this, message.Aggregation.Code));
                }
            }
        }

        internal void Clear()
        {
            lock (AggregationResultHandlers)
            {
                // Add still stores achievements after Clear, but no results reach them, because
                // subscriptions are only created in the constructor.
                AggregationResultHandlers.Clear();
                if (AggregationResultSubscription != null)
                {
                    AggregationResultSubscription.Dispose();
                    AggregationResultSubscription = null;
                }
                if (AchievementUnlockSubscription != null)
                {
                    AchievementUnlockSubscription.Dispose();
                    AchievementUnlockSubscription = null;
                }
            }
        }
    }
}
