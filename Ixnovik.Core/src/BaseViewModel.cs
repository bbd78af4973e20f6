/*
 * Supplies the common base for the app's screen view models: access to the current user and
 * localized strings, hooks that register or unregister post-save callbacks on the app's view
 * locator, helpers that run work as a long-running task, and empty lifecycle methods for
 * subclasses to override.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Localization;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Cirrious.CrossCore;
using Cyroto.MvxPlugins.UI.Core;
using Ixnovik.Core.Validations;

namespace Ixnovik.Core
{
    public class BaseViewModel : MvxViewModel
    {
        /// <summary>
        /// Fetches the user from IxnovikInfo on every read rather than caching it.
        /// </summary>
        public User GetUser
        {
            get
            {
                return IxnovikInfo.GetUser();
            }
        }

        public IMvxLanguageBinder TextSource
        {
            get
            {
                return new MvxLanguageBinder("Ixnovik", "strings");
            }
        }

        /// <summary>
        /// Resolves the registered view model locator and casts it to IxnovikViewLocator, which
        /// holds the callbacks; a null viewModel type is passed through unchanged.
        /// </summary>
        protected void ConnectPostSave(Action<IMvxViewModel> action, Type viewModel = null)
        {
            (Mvx.Resolve<IMvxViewModelLocator>() as IxnovikViewLocator).ConnectPostSave(action, viewModel);
        }

        protected void DisconnectPostSave(Action<IMvxViewModel> action, Type viewModel = null)
        {
            (Mvx.Resolve<IMvxViewModelLocator>() as IxnovikViewLocator).DisconnectPostSave(action, viewModel);
        }

        public void PerformLongTask(Action action)
        {
            var task = new LongRunningTask(action);
            task.Execute();
        }

        public void PerformLongTask(Action action, string resourceString)
        {
            var task = new LongRunningTask(action, resourceString);
            task.Execute();
        }

        public virtual void OnShow()
        {
        }

        public virtual void OnHide()
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnClose()
        {
        }
    }
}
