// Stand-in for MvvmCross 3's Messenger plugin (Cirrious.MvvmCross.Plugins.Messenger): messages,
// subscriptions delivered on the publishing thread, the main thread or the thread pool, held by a
// weak or strong reference, subscription tokens, publish and unsubscribe.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Plugins.Messenger.Subscriptions;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        /// <summary>
        /// A null sender is stored here as it is, while MvvmCross's MvxMessage throws
        /// ArgumentNullException for it.
        /// </summary>
        protected MvxMessage(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; private set; }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    /// <summary>
    /// Keeps the subscribed action alive while the token is held; disposing it unsubscribes.
    /// </summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action disposeMe;
        private readonly object[] dependentObjects;

        public MvxSubscriptionToken(Guid id, Action disposeMe, params object[] dependentObjects)
        {
            Id = id;
            this.disposeMe = disposeMe;
            this.dependentObjects = dependentObjects;
        }

        public Guid Id { get; private set; }

        public void Dispose()
        {
            disposeMe();
        }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
        void Publish(MvxMessage message);
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly object subscriptionsLock = new object();
        private readonly Dictionary<Type, Dictionary<Guid, BaseSubscription>> subscriptions =
            new Dictionary<Type, Dictionary<Guid, BaseSubscription>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage
        {
            return Add(deliveryAction, reference, tag, action => action());
        }

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage
        {
            return Add(deliveryAction, reference, tag, RunOnMainThread);
        }

        public MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage
        {
            // As MvvmCross's async dispatcher: a task, so a subscriber's exception stays in it.
            return Add(deliveryAction, reference, tag, action => Task.Run(action));
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage
        {
            Remove(typeof(TMessage), token.Id);
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            Publish((MvxMessage)message);
        }

        /// <summary>
        /// Delivers to the subscribers of the message's own type; subscriptions whose action was
        /// collected are dropped.
        /// </summary>
        public void Publish(MvxMessage message)
        {
            if (message == null)
                throw new ArgumentNullException("message");
            var messageType = message.GetType();
            List<BaseSubscription> targets;
            lock (subscriptionsLock)
            {
                Dictionary<Guid, BaseSubscription> forType;
                if (!subscriptions.TryGetValue(messageType, out forType))
                    return;
                targets = forType.Values.ToList();
            }
            foreach (var subscription in targets)
            {
                if (!subscription.Invoke(message))
                    Remove(messageType, subscription.Id);
            }
        }

        private MvxSubscriptionToken Add<TMessage>(Action<TMessage> deliveryAction, MvxReference reference, string tag, Action<Action> deliver)
            where TMessage : MvxMessage
        {
            if (deliveryAction == null)
                throw new ArgumentNullException("deliveryAction");
            var subscription = new MvxSubscription<TMessage>(deliveryAction, reference, tag, deliver);
            lock (subscriptionsLock)
            {
                Dictionary<Guid, BaseSubscription> forType;
                if (!subscriptions.TryGetValue(typeof(TMessage), out forType))
                    subscriptions[typeof(TMessage)] = forType = new Dictionary<Guid, BaseSubscription>();
                // Unlike MvvmCross's hub, adding or removing a subscription publishes no
                // MvxSubscriberChangeMessage here.
                forType[subscription.Id] = subscription;
            }
            return new MvxSubscriptionToken(subscription.Id, () => Remove(typeof(TMessage), subscription.Id), deliveryAction);
        }

        private void Remove(Type messageType, Guid id)
        {
            lock (subscriptionsLock)
            {
                Dictionary<Guid, BaseSubscription> forType;
                if (subscriptions.TryGetValue(messageType, out forType))
                {
                    forType.Remove(id);
                    if (forType.Count == 0)
                        subscriptions.Remove(messageType);
                }
            }
        }

        /// <summary>
        /// Goes through the platform's main-thread dispatcher; without one the action runs at once.
        /// </summary>
        private static void RunOnMainThread(Action action)
        {
            IMvxMainThreadDispatcher dispatcher;
            IMvxViewDispatcher viewDispatcher;
            if (Mvx.TryResolve(out dispatcher))
                dispatcher.RequestMainThreadAction(action);
            else if (Mvx.TryResolve(out viewDispatcher))
                viewDispatcher.RequestMainThreadAction(action);
            else
                action();
        }
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            // MvvmCross's loader keeps a loaded flag and registers the hub only once. This one
            // registers a new hub on every direct call, so later resolves get a hub without the
            // earlier subscribers.
            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
        }
    }
}

namespace Cirrious.MvvmCross.Plugins.Messenger.Subscriptions
{
    public abstract class BaseSubscription
    {
        protected BaseSubscription(string tag)
        {
            Id = Guid.NewGuid();
            Tag = tag;
        }

        public Guid Id { get; private set; }
        public string Tag { get; private set; }

        /// <summary>
        /// Hands the message to the action; false when a weakly held action is gone.
        /// </summary>
        public abstract bool Invoke(object message);
    }

    public class MvxSubscription<TMessage> : BaseSubscription where TMessage : MvxMessage
    {
        private readonly Action<TMessage> strongAction;
        private readonly WeakReference<Action<TMessage>> weakAction;
        private readonly Action<Action> deliver;

        public MvxSubscription(Action<TMessage> action, MvxReference reference, string tag, Action<Action> deliver)
            : base(tag)
        {
            if (reference == MvxReference.Strong)
                strongAction = action;
            else
                weakAction = new WeakReference<Action<TMessage>>(action);
            this.deliver = deliver;
        }

        public override bool Invoke(object message)
        {
            var action = strongAction;
            if (action == null && !weakAction.TryGetTarget(out action))
                return false;
            deliver(() => action((TMessage)message));
            return true;
        }
    }
}
