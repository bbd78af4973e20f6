using System;
using System.Collections.Generic;
using System.Linq;
using Mirevo.MvxPlugins.Application;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.Signals;
using Microsoft.AppCenter.Crashes;

namespace Ixnovik.Core {
	/// <summary>
	/// The default MvvmCross Locator isn't built to handle a callback method
	/// after a ViewModel is loaded. That's what this class is for.
	/// </summary>
	public class IxnovikViewLocator : MvxDefaultViewModelLocator {
		public IMvxViewModel CurrentViewModel { get; private set; }

		/// <summary>
		/// Empty default handler, so raising the event needs no null check.
		/// </summary>
		public event Action<IMvxViewModel> ViewLoaded = viewModel => { };
		private Dictionary<Type, List<Action<IMvxViewModel>>> postSaveSignals = new Dictionary<Type, List<Action<IMvxViewModel>>>();

		public override IMvxViewModel Load(Type viewModelType, IMvxBundle parameterValues, IMvxBundle savedState) {
			IMvxViewModel viewModel = null;

			try {
				viewModel = base.Load(viewModelType, parameterValues, savedState);

				if (viewModel != null) {
					// Post-save callbacks attach only to view models built by this locator; custom
					// forms get ViewLoaded only.
					this.ViewLoaded(viewModel);
					this.CurrentViewModel = viewModel;
					this.AttachPostSaveSignals(viewModel);
				}
			} catch (Exception ex) {
				// Any load failure ends the application and returns null.
				Crashes.TrackError(new Exception("Something is really wrong. No ViewModelType.", ex));
				Mvx.Resolve<IApplication>().Finish();
			}

			return viewModel;
		}

		/// <summary>
		/// Sets the current view model of a custom form and raises ViewLoaded for it.
		/// </summary>
		public void LoadCustomFormViewModel(IMvxViewModel viewModel) {
			this.CurrentViewModel = viewModel;
			this.ViewLoaded(viewModel);
		}

		/// <summary>
		/// Connects the post save.
		/// </summary>
		public void ConnectPostSave(Action<IMvxViewModel> action, Type viewType = null) {
			// Callbacks without a type are stored under BaseViewModel; AttachPostSaveSignals
			// attaches those of every type the view model is, so they reach all view models.
			if (viewType == null)
				viewType = typeof(BaseViewModel);

			var lookup = this.postSaveSignals.FirstOrDefault(item => item.Key == viewType);

			var table = lookup.Value ?? new List<Action<IMvxViewModel>>();
			table.Add(action);

			// A default lookup has a null key, meaning the type has no list yet.
			if (lookup.Key == null) {
				this.postSaveSignals.Add(viewType, table);
			}

		}

		/// <summary>
		/// Disconnects the post save.
		/// </summary>
		public void DisconnectPostSave(Action<IMvxViewModel> action, Type viewType = null) {
			if (viewType == null) {
				viewType = typeof (BaseViewModel);
			}

			var lookup = this.postSaveSignals.FirstOrDefault(item => item.Key == viewType);

			try {
				lookup.Value.Remove(action);
				// The entry is dropped once its last callback is removed.
				if (lookup.Value.Count == 0)
					this.postSaveSignals.Remove(viewType);
			} catch (NullReferenceException) {
				Mvx.Warning("tried to remove the same callback twice.");
			}
		}

		private void AttachPostSaveSignals(IMvxViewModel viewModel) {
			var signal = viewModel as IPostSaveSignal;
			if (signal == null)
				return;

			foreach (var lookup in this.postSaveSignals.Where(item => item.Key.IsInstanceOfType(viewModel))) {
				if (lookup.Value == null)
					continue;

				foreach (Action<IMvxViewModel> callback in lookup.Value) {
					// Callbacks are added each time a view model is loaded; a reused instance would
					// get them twice.
					signal.PostSave += callback;
				}
			}
		}
	}
}
