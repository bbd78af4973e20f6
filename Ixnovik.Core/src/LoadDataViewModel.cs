/*
 * Runs the full data download that rebuilds the local database, either on first use or when the
 * user asks for a reload. OnCreate starts the background services and decides whether a
 * reset-required or incomplete-sync alert must come first. DoSync shows that alert, and its OK
 * button calls DoSync again with the flags cleared. The sync itself runs on a task in a fixed
 * order: wait for pending messaging, mark sync incomplete, clear geofences, save queued messages,
 * recreate the database, then download. Once finished, it identifies the user, restarts location
 * tracking, gamification and geofences, and the Ok command moves on to the PIN or main screen.
 */
using Mirevo.MvxPlugins.Application;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.Background;
using Ixnovik.Core.Background.Communication.Backup;
using Ixnovik.Core.Shared;
using Ixnovik.Gamification;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Cyroto.MvxPlugins.UI.Core;

using static Ixnovik.Core.Shared.Resources;

namespace Ixnovik.Core
{
	public class LoadDataViewModel : BaseViewModel, IModalViewModel
	{
		public LoadDataViewModel ()
		{
		}

		/// <summary>
		/// When reloading, the Ok command only closes this screen instead of moving on to another
		/// one.
		/// </summary>
		public virtual void Init(bool ReloadData) {
			isReloadingData = ReloadData;
		}

		public override void OnCreate ()
		{
			base.OnCreate ();
			Mvx.GetSingleton<IBackgroundService> ().RegisterAndStart ();
			Mvx.GetSingleton<IBackgroundService> ().KeepSyncConnected ();
			// On a first load there is nothing to warn about, so both alerts are turned off.
			ShowResetRequiredAlert = IsFirstLoad ? false : IsDatabaseResetRequired;
			ShowInitialSyncIncompleteAlert = IsFirstLoad ? false : !IxnovikInfo.InitialSyncComplete;
		}

		private bool IsDatabaseResetRequired {
			get {
				return IxnovikInfo.GetSetting<bool> ("database_reset_required", false);
			}
		}

		/// <summary>
		/// True when the stored version is missing, is 0, or cannot be read. UpdateDbVersion later
		/// writes a nonzero version, so later launches are no longer first loads.
		/// </summary>
		private bool IsFirstLoad {
			get {
				try {
					if(IxnovikInfo.ContainsSetting("database_version")) {
						return IxnovikInfo.GetSetting<int> ("database_version") == 0;
					}
				} catch {
					Mvx.Warning ("LoadDatabaseViewModel: Could not read the database verion in settings.");
				}				
				return true;
			}
		}

		public bool ShowResetRequiredAlert {
			get;
			set;
		}

		public bool ShowInitialSyncIncompleteAlert {
			get;
			set;
		}

		/// <summary>
		/// Both flags are cleared before the user answers, so the DoSync that follows OK goes
		/// straight to syncing.
		/// </summary>
		void WarnResetRequired ()
		{
			IAlertDialogBuilder builder = Mvx.Resolve<IAlertDialogBuilder> ();
			AlertDialog alertDialog = builder.Create ();
			alertDialog.Message = Localization.LocalizeText (Strings.RESET_REQUIRED_ALERT);
			alertDialog.NeutralButton = new AlertAction ("Ok", ReloadDataConfirmed);
			builder.Show (alertDialog);
			ShowResetRequiredAlert = false;
			ShowInitialSyncIncompleteAlert = false;
		}

		void WarnSyncIncomplete()
		{
			IAlertDialogBuilder builder = Mvx.Resolve<IAlertDialogBuilder> ();
			AlertDialog alertDialog = builder.Create ();
			alertDialog.Message = Localization.LocalizeText (Strings.INITIAL_SYNC_INCOMPLETE_ALERT);
			alertDialog.NeutralButton = new AlertAction ("Ok", ReloadDataConfirmed);
			builder.Show (alertDialog);
			ShowResetRequiredAlert = false;
			ShowInitialSyncIncompleteAlert = false;
		}

		string _statusMessage;

		public string StatusMessage {
			get {
				return this._statusMessage;
			}
			set { 
				this._statusMessage = value;
				RaisePropertyChanged (() => StatusMessage);
			}
		}

		float _progress;

		public float Progress {
			get {
				return this._progress;
			}
			set { 
				this._progress = value;
				RaisePropertyChanged (() => Progress);
			}
		}

		/// <summary>
		/// The empty default delegates mean these events can be invoked without checking for
		/// subscribers.
		/// </summary>
		public event Action<float> OnProgress = delegate { };
		public event Action<bool> OnFinished = delegate { };

		/// <summary>
		/// A new command is created on every read. In both modes it closes this screen after any
		/// navigation.
		/// </summary>
		public ICommand Ok {
			get { 
				return new MvxCommand (() => {
					if (!isReloadingData) {
						if (IxnovikInfo.GetAccount ().RequirePin) {
							ShowViewModel<ShowPinViewModel> ();
						} else {
							ShowViewModel<TabBarViewModel> ();
						}
					}
					Close (this);
				});
			}
		}

		private void ReloadDataConfirmed()
		{
			this.ShowResetRequiredAlert = false;
			this.DoSync ();
		}

		bool isReloadingData = false;

		Task syncTask;

		/// <summary>
		/// A set alert flag stops the sync and shows the alert instead. Only one alert appears per
		/// call, and the reset alert takes priority.
		/// </summary>
		public void DoSync ()
		{
			if (this.ShowResetRequiredAlert) {
				this.WarnResetRequired ();
				return;
			}

			if (this.ShowInitialSyncIncompleteAlert) {
				this.WarnSyncIncomplete ();
				return;
			}

			ShowStatus (Localization.LocalizeText ("database_download_starting"));
			OnProgress (0);
			SegmentHelper.TrackEvent (isReloadingData ? "Iniciou Recarga de Dados" : "Iniciou o Sync Inicial");
			var initialSync = new InitialSync ();

			initialSync.OnStatus += ShowStatus;
			initialSync.OnProgress += (progress) => Progress = progress;
			initialSync.OnProgress += OnProgress;
			initialSync.OnFinished += HandleOnFinished;
			// The task is created and then started explicitly, so all event handlers are attached
			// before any work runs.
			syncTask = new Task (() => {
				try {
					// Waits for messaging only when an earlier sync has completed, because a first
					// sync has nothing pending.
					if (!initialSync.IsFirstSync && IxnovikInfo.InitialSyncComplete) {
						initialSync.WaitMqttSync ();
					}
					// Sync is marked incomplete before the database is recreated. If a step
					// throws, the catch block sets the flags again.
					SetSyncNotComplete ();
					ClearGeofences ();
					// Queued outgoing messages are saved before RecreateDatabase, because
					// recreating the database replaces the queue table.
					StorePendingMessages ();
					IxnovikInfo.RecreateDatabase ();
					UpdateDbVersion ();
					initialSync.Sync ();
				} catch (Exception ex) {
					SetSyncNotComplete ();
					Mvx.Error ("Could not initial sync: " + ex.ToString ());
					// The alert's OK button calls DoSync again, so the user can retry without
					// leaving the screen.
					SyncError ();
				} finally {
					initialSync.OnStatus -= ShowStatus;
					initialSync.OnProgress -= OnProgress;
					initialSync.OnFinished -= HandleOnFinished;
				}
			});
			syncTask.Start ();
		}

		/// <summary>
		/// Identify is called only for a first sync, not for a reload. Geofences that were cleared
		/// before the download are registered again from the new data here.
		/// </summary>
		void HandleOnFinished (bool finished)
		{
			if (!isReloadingData) {
				SegmentHelper.Identify ();
			}
			SegmentHelper.TrackEvent (isReloadingData ? "Finalizou Recarga de Dados" : "Finalizou o Sync Inicial");
			OnFinished (finished);
			StartLocationService ();
			Mvx.GetSingleton<IGamificationLoader> ().Load ();
			Mvx.GetSingleton<IRegionManagerService> ().RegisterGeofences ();
		}

		/// <summary>
		/// A missing queue table, which happens when the database has no such table yet, is only
		/// logged as a warning. Any other error is rethrown and fails the sync.
		/// </summary>
		private void StorePendingMessages ()
		{
			try {
				new MessageQueueBackup ().StorePendingMessages ();
			} catch (Exception e) {
				if (e.Message == "no such table: PublishingMessagesQueue") {
					Mvx.Warning ("LoadDataViewModel.StorePendingMessages: PublishingMessagesQueue table was not found");
				} else {
					throw;
				}

			}
		}

		private void ClearGeofences ()
		{
			Mvx.GetSingleton<IRegionManagerService> ().ClearGeofences ();
		}

		void ShowStatus (string entryKey)
		{
			StatusMessage = entryKey;
		}

		private void SetSyncNotComplete ()
		{
			IxnovikInfo.SetSetting ("bundle_sync_complete", false);
			IxnovikInfo.SetSetting ("initial_sync_complete", false);
		}

		void SyncError ()
		{
			IAlertDialogBuilder builder = Mvx.Resolve<IAlertDialogBuilder> ();
			AlertDialog alertDialog = builder.Create ();
			alertDialog.Message = Localization.LocalizeText ("sync_error_message");
			alertDialog.NeutralButton = new AlertAction ("Ok", DoSync);
			builder.Show (alertDialog);
		}

		/// <summary>
		/// The last run time is reset and the next keep-alive run is forced, so location tracking
		/// starts right away after the sync.
		/// </summary>
		void StartLocationService () {
			var locationService = Mvx.GetSingleton<ILocationService> ();
			if (locationService is LocationService) {
				((LocationService)locationService).ResetLastRunTime ();
			}
			KeepAliveService.ForceNextRun = true;
			locationService.Run ();
		}

		/// <summary>
		/// This is the version that IsFirstLoad reads on later launches.
		/// </summary>
		private void UpdateDbVersion ()
		{
			IxnovikInfo.SetSetting<int> ("database_version", 9);
		}
	}
}
