// Stands in for MvvmCross 3's Cirrious.MvvmCross.Droid.FullFragging (fragments on Android.App.Fragment):
// the event-source fragment and MvxFragment, whose view model is the one its host sets or, failing
// that, the one of the request in its arguments, loaded through the app's view-model locator.
using System;
using Android.App;
using Android.OS;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Droid.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.FullFragging.Core;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.MvvmCross.Droid.FullFragging
{
    /// <summary>Only imported by the app; the namespace needs a type to exist.</summary>
    public interface IMvxFragmentHost
    {
    }
}

namespace Cirrious.MvvmCross.Droid.FullFragging.Core
{
    public interface IMvxEventSourceFragment
    {
        event EventHandler<MvxValueEventArgs<Bundle>> CreateWillBeCalled;
        event EventHandler ResumeCalled;
        event EventHandler PauseCalled;
        event EventHandler DestroyCalled;
    }
}

namespace Cirrious.MvvmCross.Droid.FullFragging.Fragments
{
    /// <summary>
    /// In this stub the fragment raises only CreateWillBeCalled, ResumeCalled, PauseCalled and
    /// DestroyCalled. The real event-source fragment also reports attach, CreateCalled after the
    /// base OnCreate, view creation, start, stop, saving state, detach and disposal.
    /// </summary>
    public class MvxEventSourceFragment : Fragment, IMvxEventSourceFragment
    {
        public event EventHandler<MvxValueEventArgs<Bundle>> CreateWillBeCalled;
        public event EventHandler ResumeCalled;
        public event EventHandler PauseCalled;
        public event EventHandler DestroyCalled;

        public override void OnCreate(Bundle savedInstanceState)
        {
            MvxEventSource.Raise(this, CreateWillBeCalled, savedInstanceState);
            base.OnCreate(savedInstanceState);
        }

        public override void OnResume()
        {
            base.OnResume();
            MvxEventSource.Raise(this, ResumeCalled);
        }

        public override void OnPause()
        {
            MvxEventSource.Raise(this, PauseCalled);
            base.OnPause();
        }

        public override void OnDestroy()
        {
            MvxEventSource.Raise(this, DestroyCalled);
            base.OnDestroy();
        }
    }

    public interface IMvxFragmentView : IMvxBindingContextOwner
    {
        object DataContext { get; set; }
        IMvxViewModel ViewModel { get; set; }
    }

    public class MvxFragment : MvxEventSourceFragment, IMvxFragmentView
    {
        public MvxFragment()
        {
            CreateWillBeCalled += (sender, e) => LoadViewModelIfNone();
        }

        public IMvxBindingContext BindingContext { get; set; }

        object dataContext;

        public object DataContext
        {
            get { return BindingContext != null ? BindingContext.DataContext : dataContext; }
            set
            {
                dataContext = value;
                if (BindingContext != null)
                    BindingContext.DataContext = value;
            }
        }

        public virtual IMvxViewModel ViewModel
        {
            get { return DataContext as IMvxViewModel; }
            set { DataContext = value; }
        }

        void LoadViewModelIfNone()
        {
            var launchData = Arguments == null ? null : Arguments.GetString(MvxAndroidViewsContainer.ExtrasKey);
            if (ViewModel != null || launchData == null)
                return;
            var intent = new Android.Content.Intent();
            intent.PutExtra(MvxAndroidViewsContainer.ExtrasKey, launchData);
            ViewModel = Mvx.Resolve<IMvxAndroidViewModelLoader>().Load(intent, null, null);
        }
    }

    public static class MvxFragmentExtensions
    {
        /// <summary>
        /// Gives the fragment a binding context on its activity, keeping its view model as the data
        /// context.
        /// </summary>
        public static void EnsureBindingContextIsSet(this IMvxFragmentView fragment, Bundle savedInstanceState)
        {
            if (fragment.BindingContext != null)
                return;
            var activity = ((Fragment)fragment).Activity;
            var viewModel = fragment.DataContext;
            fragment.BindingContext = new MvxAndroidBindingContext(activity, activity as IMvxLayoutInflater, viewModel);
        }
    }
}
