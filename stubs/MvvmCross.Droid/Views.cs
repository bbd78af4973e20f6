// Stands in for MvvmCross 3's Cirrious.MvvmCross.Droid.Views: Android views that get their view model
// from the request in their intent (loaded through the app's view-model locator), the splash screen
// that runs the app's Setup and then its start, the presenter that turns a view-model request into an
// intent for the view class named after the view model (LoginViewModel -> LoginView) and starts it
// through Context.StartActivity, and the dispatcher that hands it the requests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Droid;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Droid.Views;
using Cirrious.CrossCore.Exceptions;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.Parse.StringDictionary;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.Droid.Views
{
    public interface IMvxAndroidView
    {
        object DataContext { get; set; }
        IMvxViewModel ViewModel { get; set; }
        void MvxInternalStartActivityForResult(Intent intent, int requestCode);
    }

    public interface IMvxAndroidViewPresenter
    {
        void Show(MvxViewModelRequest request);
        void ChangePresentation(MvxPresentationHint hint);
    }

    public interface IMvxAndroidViewModelRequestTranslator
    {
        Intent GetIntentFor(MvxViewModelRequest request);
    }

    public interface IMvxAndroidViewModelLoader
    {
        /// <summary>
        /// The view model of the request in the intent, or, with no request there, of the type hint.
        /// </summary>
        IMvxViewModel Load(Intent intent, IMvxBundle savedState, Type viewModelTypeHint);
    }

    /// <summary>
    /// Knows the view class of each view model and carries requests in intents, as the string
    /// dictionary "MvxLaunchData" with the keys Type, Params, PresentationParams and By.
    /// </summary>
    public class MvxAndroidViewsContainer : IMvxAndroidViewModelRequestTranslator, IMvxAndroidViewModelLoader
    {
        public const string ExtrasKey = "MvxLaunchData";

        readonly IMvxAndroidGlobals globals;

        public MvxAndroidViewsContainer(IMvxAndroidGlobals globals)
        {
            this.globals = globals;
        }

        public Intent GetIntentFor(MvxViewModelRequest request)
        {
            var viewType = GetViewType(request.ViewModelType);
            var intent = new Intent(globals.ApplicationContext, viewType);
            intent.PutExtra(ExtrasKey, MvxLaunchData.Write(request));
            return intent;
        }

        /// <summary>
        /// The class whose name is the view model's less "Model", from the app's assembly first.
        /// </summary>
        public virtual Type GetViewType(Type viewModelType)
        {
            var name = viewModelType.Name.EndsWith("Model", StringComparison.Ordinal)
                ? viewModelType.Name.Substring(0, viewModelType.Name.Length - "Model".Length)
                : viewModelType.Name;
            var assemblies = new[] { globals.ExecutableAssembly }
                .Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => a != globals.ExecutableAssembly));
            foreach (var assembly in assemblies)
            {
                var viewType = MvxTypes.Loadable(assembly)
                    .FirstOrDefault(t => t.Name == name && typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract);
                if (viewType != null)
                    return viewType;
            }
            throw new MvxException("View not found for " + viewModelType.FullName);
        }

        public IMvxViewModel Load(Intent intent, IMvxBundle savedState, Type viewModelTypeHint)
        {
            var launchData = intent == null ? null : intent.GetStringExtra(ExtrasKey);
            MvxViewModelRequest request;
            if (launchData != null)
                request = MvxLaunchData.Read(launchData);
            else if (viewModelTypeHint != null)
                request = new MvxViewModelRequest(viewModelTypeHint, null, null, MvxRequestedBy.Unknown);
            else
                return null;
            return Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request, savedState);
        }
    }

    /// <summary>
    /// A request as a string dictionary of its view model type, its parameters and presentation
    /// values (each a string dictionary too) and who asked.
    /// </summary>
    public static class MvxLaunchData
    {
        public static string Write(MvxViewModelRequest request)
        {
            return Write(new Dictionary<string, string>
            {
                { "Type", request.ViewModelType.FullName },
                { "Params", Write(request.ParameterValues) },
                { "PresentationParams", Write(request.PresentationValues) },
                { "By", request.RequestedBy == null ? MvxRequestedByType.Unknown.ToString() : request.RequestedBy.Type.ToString() }
            });
        }

        public static MvxViewModelRequest Read(string launchData)
        {
            var data = Parse(launchData);
            var viewModelType = MvxTypes.Find(data["Type"]);
            if (viewModelType == null)
                throw new MvxException("View model type not found: " + data["Type"]);
            string text;
            var parameters = data.TryGetValue("Params", out text) ? Parse(text) : null;
            var presentation = data.TryGetValue("PresentationParams", out text) ? Parse(text) : null;
            var by = MvxRequestedByType.Unknown;
            if (data.TryGetValue("By", out text))
                Enum.TryParse(text, out by);
            return new MvxViewModelRequest(viewModelType, new MvxBundle(parameters), new MvxBundle(presentation), new MvxRequestedBy(by));
        }

        static string Write(IDictionary<string, string> values)
        {
            return new MvxStringDictionaryWriter().Write(values);
        }

        static IDictionary<string, string> Parse(string text)
        {
            return new MvxStringDictionaryParser().Parse(text);
        }
    }

    static class MvxTypes
    {
        public static IEnumerable<Type> Loadable(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        public static Type Find(string fullName)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(fullName, false))
                .FirstOrDefault(t => t != null);
        }

        /// <summary>
        /// The type of the view's most derived ViewModel property, when it names a view model
        /// class (a view declares `new XViewModel ViewModel`).
        /// </summary>
        public static Type AssociatedViewModelType(object view)
        {
            for (var type = view.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty("ViewModel", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && typeof(IMvxViewModel).IsAssignableFrom(property.PropertyType)
                    && !property.PropertyType.IsInterface && !property.PropertyType.IsAbstract)
                    return property.PropertyType;
            }
            return null;
        }
    }

    /// <summary>
    /// Turns a request into an intent for its view and starts it from the top activity, or from the
    /// application context in a new task when no activity is shown.
    /// </summary>
    public class MvxAndroidViewPresenter : IMvxAndroidViewPresenter
    {
        public virtual Activity Activity
        {
            get { return Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity; }
        }

        public virtual void Show(MvxViewModelRequest request)
        {
            var intent = Mvx.Resolve<IMvxAndroidViewModelRequestTranslator>().GetIntentFor(request);
            Show(intent);
        }

        public virtual void Show(Intent intent)
        {
            var activity = Activity;
            if (activity == null)
            {
                intent.AddFlags(ActivityFlags.NewTask);
                Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext.StartActivity(intent);
            }
            else
            {
                activity.StartActivity(intent);
            }
        }

        /// <summary>
        /// A close hint finishes the top activity when it shows the view model to close.
        /// </summary>
        public virtual void ChangePresentation(MvxPresentationHint hint)
        {
            var close = hint as MvxClosePresentationHint;
            if (close == null)
            {
                Mvx.Warning("Hint ignored {0}", hint.GetType().Name);
                return;
            }
            var activity = Activity;
            var view = activity as IMvxAndroidView;
            if (view == null || view.ViewModel != close.ViewModelToClose)
            {
                Mvx.Warning("Ignoring close for viewmodel - top activity does not show it");
                return;
            }
            activity.Finish();
        }
    }

    /// <summary>
    /// Runs each request on the main thread, which here is the caller's.
    /// </summary>
    public class MvxAndroidViewDispatcher : IMvxViewDispatcher
    {
        readonly IMvxAndroidViewPresenter presenter;

        public MvxAndroidViewDispatcher(IMvxAndroidViewPresenter presenter)
        {
            this.presenter = presenter;
        }

        public bool RequestMainThreadAction(Action action)
        {
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (activity != null)
                activity.RunOnUiThread(action);
            else
                action();
            return true;
        }

        public bool ShowViewModel(MvxViewModelRequest request)
        {
            return RequestMainThreadAction(() => presenter.Show(request));
        }

        public bool ChangePresentation(MvxPresentationHint hint)
        {
            return RequestMainThreadAction(() => presenter.ChangePresentation(hint));
        }
    }

    public static class MvxActivityViewExtensions
    {
        /// <summary>
        /// Follows the activity's lifecycle events: the setup is run and the view model loaded
        /// from the intent at create, and the lifetime listener told of each call.
        /// </summary>
        public static void AddEventListeners(this IMvxEventSourceActivity eventSource)
        {
            var activity = eventSource as Activity;
            var view = eventSource as IMvxAndroidView;
            if (activity == null || view == null)
                return;

            eventSource.CreateWillBeCalled += (sender, e) => OnViewCreate(activity, view, e.Value);
            eventSource.StartCalled += (sender, e) => Listener.OnStart(activity);
            eventSource.RestartCalled += (sender, e) => Listener.OnRestart(activity);
            eventSource.ResumeCalled += (sender, e) => Listener.OnResume(activity);
            eventSource.PauseCalled += (sender, e) => Listener.OnPause(activity);
            eventSource.StopCalled += (sender, e) => Listener.OnStop(activity);
            eventSource.DestroyCalled += (sender, e) => Listener.OnDestroy(activity);
            eventSource.NewIntentCalled += (sender, e) => Listener.OnViewNewIntent(activity);
        }

        static IMvxAndroidActivityLifetimeListener Listener
        {
            get { return Mvx.Resolve<IMvxAndroidActivityLifetimeListener>(); }
        }

        static void OnViewCreate(Activity activity, IMvxAndroidView view, Bundle bundle)
        {
            // An activity that Android starts before the splash screen ran gets the setup too.
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(activity.ApplicationContext).EnsureInitialized();
            Listener.OnCreate(activity);
            if (view.ViewModel != null)
                return;
            var viewModel = Mvx.Resolve<IMvxAndroidViewModelLoader>().Load(activity.Intent, null, MvxTypes.AssociatedViewModelType(view));
            if (viewModel != null)
                view.ViewModel = viewModel;
        }
    }

    /// <summary>
    /// An activity with a binding context whose data context is its view model.
    /// </summary>
    public abstract class MvxActivity : MvxEventSourceActivity, IMvxAndroidView, IMvxLayoutInflater, IMvxBindingContextOwner
    {
        protected MvxActivity()
        {
            BindingContext = new MvxAndroidBindingContext(this, this);
            this.AddEventListeners();
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }

        public IMvxViewModel ViewModel
        {
            get { return DataContext as IMvxViewModel; }
            set
            {
                DataContext = value;
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet()
        {
        }

        public void MvxInternalStartActivityForResult(Intent intent, int requestCode)
        {
            StartActivityForResult(intent, requestCode);
        }

        public override void SetContentView(int layoutResID)
        {
            var view = this.BindingInflate(layoutResID, null);
            SetContentView(view);
        }
    }

    /// <summary>
    /// The launcher: runs the app's Setup on create and, once shown, the registered app start.
    /// </summary>
    public abstract class MvxSplashScreenActivity : MvxActivity
    {
        protected const int NoContent = 0;

        readonly int resourceId;
        bool started;

        protected MvxSplashScreenActivity(int resourceId = NoContent)
        {
            this.resourceId = resourceId;
        }

        protected override void OnCreate(Bundle bundle)
        {
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            base.OnCreate(bundle);
            if (resourceId != NoContent)
                SetContentView(resourceId);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (started)
                return;
            started = true;
            // As MvvmCross does once the setup reports it is complete: after what the setup queued
            // on the main thread (a plugin's service binding, say) has run.
            new Handler(Looper.MainLooper).Post(TriggerFirstNavigate);
        }

        protected virtual void TriggerFirstNavigate()
        {
            Mvx.Resolve<IMvxAppStart>().Start();
        }
    }
}
