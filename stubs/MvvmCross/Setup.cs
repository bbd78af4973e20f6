// Stand-in for MvvmCross 3's portable setup (Cirrious.MvvmCross.Platform.MvxSetup): the steps a
// platform setup runs in order, each a hook the platform fills in or extends.
using Cirrious.CrossCore;
using Cirrious.CrossCore.IoC;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.Platform
{
    public abstract class MvxSetup
    {
        /// <summary>
        /// A fresh container, then the plugin manager and plugins, the view dispatcher, the app
        /// and its Initialize, the view-model loader, and the last chance.
        /// </summary>
        public virtual void Initialize()
        {
            InitializePrimary();
            InitializeSecondary();
        }

        public virtual void InitializePrimary()
        {
            MvxSimpleIoCContainer.Initialize();
        }

        public virtual void InitializeSecondary()
        {
            var pluginManager = CreatePluginManager();
            Mvx.RegisterSingleton<IMvxPluginManager>(pluginManager);
            LoadPlugins(pluginManager);

            var dispatcher = CreateViewDispatcher();
            Mvx.RegisterSingleton<IMvxViewDispatcher>(dispatcher);
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(dispatcher);

            var app = CreateApp();
            Mvx.RegisterSingleton<IMvxApplication>(app);
            Mvx.RegisterSingleton<IMvxViewModelLocatorCollection>(app);
            Mvx.RegisterSingleton<IMvxViewModelLoader>(CreateViewModelLoader(app));
            app.Initialize();

            InitializeLastChance();
        }

        protected virtual IMvxPluginManager CreatePluginManager()
        {
            return new MvxPluginManager();
        }

        /// <summary>
        /// Where the platform asks the plugin manager for its plugins.
        /// </summary>
        public virtual void LoadPlugins(IMvxPluginManager pluginManager)
        {
            pluginManager.EnsurePluginLoaded<Plugins.Messenger.PluginLoader>();
        }

        protected abstract IMvxViewDispatcher CreateViewDispatcher();

        protected abstract IMvxApplication CreateApp();

        protected virtual IMvxViewModelLoader CreateViewModelLoader(IMvxViewModelLocatorCollection locators)
        {
            return new MvxViewModelLoader(locators);
        }

        protected virtual void InitializeLastChance()
        {
            Mvx.Trace("Setup: done");
        }
    }
}
