// Stands in for MvvmCross 3's Cirrious.CrossCore.Droid: the Android globals, the current top activity,
// and the event-source activity, whose lifecycle calls are raised as events for the view adapters.
using System;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Cirrious.CrossCore.Core;

namespace Cirrious.CrossCore.Core
{
    public class MvxValueEventArgs<T> : EventArgs
    {
        public MvxValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}

namespace Cirrious.CrossCore.Droid
{
    public interface IMvxAndroidGlobals
    {
        string ExecutableNamespace { get; }
        Assembly ExecutableAssembly { get; }
        Context ApplicationContext { get; }
    }
}

namespace Cirrious.CrossCore.Droid.Platform
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }
}

namespace Cirrious.CrossCore.Droid.Views
{
    public interface IMvxEventSourceActivity
    {
        event EventHandler<MvxValueEventArgs<Bundle>> CreateWillBeCalled;
        event EventHandler<MvxValueEventArgs<Bundle>> CreateCalled;
        event EventHandler StartCalled;
        event EventHandler RestartCalled;
        event EventHandler ResumeCalled;
        event EventHandler PauseCalled;
        event EventHandler StopCalled;
        event EventHandler DestroyCalled;
        event EventHandler<MvxValueEventArgs<Intent>> NewIntentCalled;
    }

    /// <summary>
    /// An activity that raises an event around each lifecycle call.
    /// </summary>
    public abstract class MvxEventSourceActivity : Activity, IMvxEventSourceActivity
    {
        /// <summary>
        /// In this stub the lifecycle calls raise only the nine events shown. The real
        /// MvxEventSourceActivity also raises events for saving instance state, activity results
        /// and disposal.
        /// </summary>
        public event EventHandler<MvxValueEventArgs<Bundle>> CreateWillBeCalled;
        public event EventHandler<MvxValueEventArgs<Bundle>> CreateCalled;
        public event EventHandler StartCalled;
        public event EventHandler RestartCalled;
        public event EventHandler ResumeCalled;
        public event EventHandler PauseCalled;
        public event EventHandler StopCalled;
        public event EventHandler DestroyCalled;
        public event EventHandler<MvxValueEventArgs<Intent>> NewIntentCalled;

        protected override void OnCreate(Bundle bundle)
        {
            MvxEventSource.Raise(this, CreateWillBeCalled, bundle);
            base.OnCreate(bundle);
            MvxEventSource.Raise(this, CreateCalled, bundle);
        }

        protected override void OnStart()
        {
            base.OnStart();
            MvxEventSource.Raise(this, StartCalled);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            MvxEventSource.Raise(this, RestartCalled);
        }

        protected override void OnResume()
        {
            base.OnResume();
            MvxEventSource.Raise(this, ResumeCalled);
        }

        protected override void OnPause()
        {
            MvxEventSource.Raise(this, PauseCalled);
            base.OnPause();
        }

        protected override void OnStop()
        {
            MvxEventSource.Raise(this, StopCalled);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            MvxEventSource.Raise(this, DestroyCalled);
            base.OnDestroy();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            MvxEventSource.Raise(this, NewIntentCalled, intent);
        }
    }

    public static class MvxEventSource
    {
        public static void Raise(object sender, EventHandler handler)
        {
            if (handler != null)
                handler(sender, EventArgs.Empty);
        }

        public static void Raise<T>(object sender, EventHandler<MvxValueEventArgs<T>> handler, T value)
        {
            if (handler != null)
                handler(sender, new MvxValueEventArgs<T>(value));
        }
    }
}
