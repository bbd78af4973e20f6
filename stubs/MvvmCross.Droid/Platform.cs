// Stands in for MvvmCross 3's Cirrious.MvvmCross.Droid.Platform: the Android setup (its steps run in
// order: container, Android globals and lifetime monitor, plugins, view presenter and dispatcher, the
// app and its Initialize, the target bindings, the last chance), the singleton that finds the app's
// Setup and runs it once, and the activity lifetime monitor that knows the top activity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Droid;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.Exceptions;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.Platform;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.Droid.Platform
{
    public abstract class MvxAndroidSetup : MvxSetup, IMvxAndroidGlobals
    {
        readonly Context applicationContext;

        protected MvxAndroidSetup(Context applicationContext)
        {
            this.applicationContext = applicationContext;
        }

        public Context ApplicationContext
        {
            get { return applicationContext; }
        }

        public virtual string ExecutableNamespace
        {
            get { return GetType().Namespace; }
        }

        public virtual Assembly ExecutableAssembly
        {
            get { return GetType().Assembly; }
        }

        public override void InitializePrimary()
        {
            base.InitializePrimary();
            Mvx.RegisterSingleton<IMvxAndroidGlobals>(this);
            var lifetimeMonitor = new MvxAndroidLifetimeMonitor();
            Mvx.RegisterSingleton<IMvxAndroidActivityLifetimeListener>(lifetimeMonitor);
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(lifetimeMonitor);
            var viewsContainer = new MvxAndroidViewsContainer(this);
            Mvx.RegisterSingleton<IMvxAndroidViewModelRequestTranslator>(viewsContainer);
            Mvx.RegisterSingleton<IMvxAndroidViewModelLoader>(viewsContainer);
        }

        /// <summary>
        /// The view presenter is made here, and the dispatcher hands it every request.
        /// </summary>
        protected override IMvxViewDispatcher CreateViewDispatcher()
        {
            var presenter = CreateViewPresenter();
            Mvx.RegisterSingleton<IMvxAndroidViewPresenter>(presenter);
            return new MvxAndroidViewDispatcher(presenter);
        }

        protected virtual IMvxAndroidViewPresenter CreateViewPresenter()
        {
            return new MvxAndroidViewPresenter();
        }

        /// <summary>
        /// The target bindings are filled in once the app has initialized, then the last chance.
        /// </summary>
        protected override void InitializeLastChance()
        {
            var registry = new MvxTargetBindingFactoryRegistry();
            FillTargetFactories(registry);
            Mvx.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(registry);
            base.InitializeLastChance();
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }
    }

    /// <summary>
    /// Finds the app's Setup (the type named Setup that derives from MvxAndroidSetup, in the loaded
    /// assemblies), creates it with the application context and runs it once.
    /// </summary>
    public class MvxAndroidSetupSingleton
    {
        static readonly object LockObject = new object();
        static MvxAndroidSetupSingleton instance;

        readonly MvxAndroidSetup setup;
        bool initialized;

        MvxAndroidSetupSingleton(MvxAndroidSetup setup)
        {
            this.setup = setup;
        }

        public MvxAndroidSetup Setup
        {
            get { return setup; }
        }

        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext)
        {
            lock (LockObject)
            {
                if (instance == null)
                    instance = new MvxAndroidSetupSingleton(CreateSetup(applicationContext));
                return instance;
            }
        }

        static MvxAndroidSetup CreateSetup(Context applicationContext)
        {
            var setupType = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(LoadableTypes)
                .FirstOrDefault(t => t.Name == "Setup" && typeof(MvxAndroidSetup).IsAssignableFrom(t) && !t.IsAbstract);
            if (setupType == null)
                throw new MvxException("Could not find a Setup class for the application");
            return (MvxAndroidSetup)Activator.CreateInstance(setupType, applicationContext);
        }

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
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

        public void EnsureInitialized()
        {
            lock (LockObject)
            {
                if (initialized)
                    return;
                setup.Initialize();
                initialized = true;
            }
        }

        /// <summary>
        /// Forgets the setup, so that the next EnsureSingletonAvailable starts the app afresh.
        /// </summary>
        public static void ClearSingleton()
        {
            lock (LockObject)
                instance = null;
        }
    }

    public interface IMvxAndroidActivityLifetimeListener
    {
        void OnCreate(Activity activity);
        void OnStart(Activity activity);
        void OnRestart(Activity activity);
        void OnResume(Activity activity);
        void OnPause(Activity activity);
        void OnStop(Activity activity);
        void OnDestroy(Activity activity);
        void OnViewNewIntent(Activity activity);
    }

    /// <summary>
    /// The top activity is the one last created, started, resumed or given a new intent, until it
    /// is destroyed.
    /// </summary>
    public class MvxAndroidLifetimeMonitor : IMvxAndroidActivityLifetimeListener, IMvxAndroidCurrentTopActivity
    {
        readonly object locker = new object();
        readonly List<Activity> activities = new List<Activity>();

        public Activity Activity
        {
            get
            {
                lock (locker)
                    return activities.Count == 0 ? null : activities[activities.Count - 1];
            }
        }

        void BringToTop(Activity activity)
        {
            lock (locker)
            {
                activities.Remove(activity);
                activities.Add(activity);
            }
        }

        public void OnCreate(Activity activity) { BringToTop(activity); }
        public void OnStart(Activity activity) { BringToTop(activity); }
        public void OnRestart(Activity activity) { BringToTop(activity); }
        public void OnResume(Activity activity) { BringToTop(activity); }
        public void OnViewNewIntent(Activity activity) { BringToTop(activity); }

        public void OnPause(Activity activity)
        {
        }

        public void OnStop(Activity activity)
        {
        }

        public void OnDestroy(Activity activity)
        {
            lock (locker)
                activities.Remove(activity);
        }
    }
}
