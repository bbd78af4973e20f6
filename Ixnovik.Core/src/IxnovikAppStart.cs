/*
 * Chooses the first screen at launch: login without a stored user id, the data loading screen
 * while a reset is pending or sync is incomplete, otherwise PIN entry or the tab bar depending on
 * the account. For a signed-in, synced user it then identifies the user for analytics, loads
 * gamification, registers geofences and starts the background service.
 */
using System;

using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;

using Ixnovik.Core.DataModel;
using Ixnovik.Gamification;
using Ixnovik.Core.Shared;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;

namespace Ixnovik.Core
{
	public class IxnovikAppStart : MvxNavigatingObject, IMvxAppStart
	{
		private IIxnovikApp App;

		public IxnovikAppStart(IIxnovikApp app)
		{
			App = app;
		}

		private bool IsDatabaseResetRequired
		{
			get
			{
				// Defaults to false when the setting was never written.
				return IxnovikInfo.GetSetting("database_reset_required", false);
			}
		}

		private bool IsInitialSyncComplete
		{
			get
			{
				// All three flags must be true; any missing setting counts as incomplete and sends
				// the user to LoadDataViewModel.
				return IxnovikInfo.InitialSyncComplete
					&& IxnovikInfo.GetSetting("bundle_sync_complete", false)
					&& IxnovikInfo.GetSetting("session_is_clean", false);
			}
		}

		public void Start(object hint = null)
		{
			var userId = IxnovikInfo.GetSetting<string>("user_id");

			// Set before any branch, so whichever screen is shown sees a first load.
			App.IsFirstLoad = true;

			if (String.IsNullOrEmpty(userId))
			{
				ShowViewModel<LoginViewModel>();
				return;
			}

			if (IsDatabaseResetRequired || !IsInitialSyncComplete)
			{
				ShowViewModel<LoadDataViewModel>();
				return;
			}

			// The steps below run only for a signed-in, synced user, after the first view model is
			// requested.
			var account = IxnovikInfo.GetAccount();

			if (account.RequirePin)
			{
				ShowViewModel<PinInputViewModel>();
			}
			else
			{
				ShowViewModel<TabBarViewModel>();
			}

			IxnovikInfo.IdentifyInsights(IxnovikInfo.GetUser());
			SegmentHelper.Identify();

			var gamificationLoader = Mvx.GetSingleton<IGamificationLoader>();
			gamificationLoader.Load();
			Mvx.GetSingleton<IRegionManagerService>().RegisterGeofences();

			RegisterBackgroundService();
		}

		/// <summary>
		/// Being async void, Start does not wait for it. Each failure waits three seconds and calls
		/// itself again with no retry limit; only a NullReferenceException is also reported to
		/// AppCenter Crashes.
		/// </summary>
		private async void RegisterBackgroundService()
		{
			try
			{
				var service = Mvx.GetSingleton<IBackgroundService>();
				service.RegisterAndStart();
				service.KeepSyncConnected();
			}
			catch (NullReferenceException exception)
			{
				Crashes.TrackError(exception, new System.Collections.Generic.Dictionary<string, string> {
						{ "RegisterBackground", "Could not register the background service" }
					});

				await Task.Delay(TimeSpan.FromSeconds(3));

				RegisterBackgroundService();
			}
			catch (Exception exception)
			{
				await Task.Delay(TimeSpan.FromSeconds(3));

				RegisterBackgroundService();
			}

		}
	}
}
