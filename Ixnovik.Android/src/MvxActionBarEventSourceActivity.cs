/*
 * Lets MvvmCross listeners follow an AppCompat activity's lifecycle through the
 * IMvxEventSourceActivity events. Each override calls the Android base and raises the matching
 * event through MvxEventSource.Raise. A subclass keeps this behaviour as long as its own overrides
 * call base.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Droid.Views;

namespace Ixnovik.Android
{
	/// <summary>
	/// An AppCompat activity that raises an event around each lifecycle call, so MvvmCross can
	/// follow it as it follows its own activities.
	/// </summary>
	public abstract class MvxActionBarEventSourceActivity : ActionBarActivity, IMvxEventSourceActivity
	{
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
			// CreateWillBeCalled fires before base.OnCreate, so listeners can act on the bundle
			// first; CreateCalled fires after it.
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
			// Pause, stop and destroy events fire before the base call, while the activity is
			// still in its earlier state; start, restart and resume events fire after it.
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
}
