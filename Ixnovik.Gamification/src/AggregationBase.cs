/*
 * Provides the shared base for aggregations: each subclass names itself by Code and subscribes one
 * handler, and this class runs that handler on a thread pool thread with exceptions logged and
 * reported. Unsubscribe disposes the stored token and clears it, so calling it twice does nothing
 * more.
 */
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Microsoft.AppCenter.Crashes;
using System;

namespace Ixnovik.Gamification
{
    abstract class AggregationBase
    {
        internal abstract string Code { get; }

        /// <summary>
        /// Held so the subscription stays alive and can be disposed; MvvmCross messenger
        /// subscriptions are weak by default.
        /// </summary>
        protected MvxSubscriptionToken subscriptionToken;

        internal abstract void Subscribe(IMvxMessenger messenger);

        protected void SubscribeSafeHandler<T>(IMvxMessenger messenger, Action<T> handler) where T : MvxMessage
        {
            subscriptionToken = messenger.SubscribeOnThreadPoolThread<T>((msg) =>
            {
                // Every exception is caught here, so a failing aggregation is logged and sent to
                // Crashes instead of escaping the thread pool callback.
                try
                {
                    handler(msg);
                }
                catch (Exception e)
                {
                    Mvx.Error("Unhandled exception during aggregation:");
                    Mvx.Error(e.ToString());
                    Crashes.TrackError(e);
                }
            });
        }

        internal virtual void Unsubscribe()
        {
            if (subscriptionToken != null)
            {
                subscriptionToken.Dispose();
                subscriptionToken = null;
            }
        }
    }
}
