/*
 * Bootstraps the MvvmCross application: Initialize registers services and localisation, hooks the
 * MQTT service's receiving pool, applies default settings, migrates the database and re-checks a
 * stored version before registering the start object. Incoming string messages are parsed as JSON
 * and dispatched on their "message_type" field, while incoming models are dispatched on their
 * runtime type. Both paths can end in local notifications, a forced update prompt, a database
 * upload or a full data reset. Pause and resume calls raise events and track IsPaused, which other
 * code reads through IIxnovikApp.
 */
using System;
using System.Collections.Generic;

using Cirrious.CrossCore.IoC;
using Cirrious.CrossCore;

using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Plugins.JsonLocalisation;
using Cirrious.MvvmCross.Views;
using Cirrious.MvvmCross.Plugins.File;

using Cyroto.MvxPlugins.UI.Core;
using Cyroto.MvxPlugins.Net.Core;
using Cyroto.MvxPlugins.Location.Core;

using Mirevo.MvxPlugins.Application;
using Ixnovik.Core.Background;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Gamification;

using Newtonsoft.Json.Linq;
using Analytics = Segment.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter;
using System.Threading.Tasks;

namespace Ixnovik.Core
{
	public class App : MvxApplication, IIxnovikApp
	{
		public bool IsPaused { get; private set; }
		public bool IsFirstLoad { get; set; }

		public event EventHandler OnPause;
		public event EventHandler OnResume;

		public override void Initialize()
		{
			// Every creatable type whose name ends in "Service" is registered against its
			// interfaces as a lazy singleton, so it is built only on first resolve.
			CreatableTypes()
				.EndingWith("Service")
				.AsInterfaces()
				.RegisterAsLazySingleton();

			// Localisation resolves IDevice, so the device service must already be resolvable when
			// Initialize runs.
			InitializeText();

			Mvx.RegisterSingleton<ILocationRequest>(new LocationRequest());
			Mvx.RegisterSingleton<IIxnovikApp>(this);
			Mvx.ConstructAndRegisterSingleton<ILocationService, LocationService>();
			Mvx.ConstructAndRegisterSingleton<IMqttService, MqttService>();
			Mvx.ConstructAndRegisterSingleton<IAchievementNotificationService, AchievementNotificationService>();
			Mvx.ConstructAndRegisterSingleton<IGamificationLoader, GamificationLoader>();

			// The cast to the concrete MqttService reaches receivingPool, which the interface does
			// not expose; both handlers are attached once, here.
			var mqttService = Mvx.GetSingleton<IMqttService>() as MqttService;
			mqttService.receivingPool.OnMessageReceived += OnMessageReceived;
			mqttService.receivingPool.OnModelReceived += OnModelReceived;

			// Defaults are written only on first run, before migration and the checks below read
			// settings.
			if (!IxnovikSettings.IsInitialized)
			{
				IxnovikSettings.SetDefaultValues();
			}

			if (MigrationService.IsMigrationRequired)
			{
				MigrationService.MigrateDatabase();
			}

			// Device info is checked only once an initial sync has finished.
			if (IxnovikInfo.InitialSyncComplete)
			{
				DeviceInfoService.CheckDeviceInfoUpdate();
			}

			// Re-applies any update prompt stored by an earlier APP_VERSION message; see the
			// parameterless overload.
			VersionCheck();
			Analytics.Initialize("YOUR_SEGMENT_WRITE_KEY");

			var appStart = new IxnovikAppStart(this);
			RegisterAppStart(appStart);
		}

		/// <summary>
		/// The locator is also registered as a singleton so other code resolves this same instance.
		/// </summary>
		protected override IMvxViewModelLocator CreateDefaultViewModelLocator()
		{
			var locator = new IxnovikViewLocator();
			Mvx.RegisterSingleton<IMvxViewModelLocator>(locator);
			return locator;
		}

		/// <summary>
		/// Handlers run before IsPaused changes, so during the event they still see the previous
		/// value; Resumed follows the same order.
		/// </summary>
		public void Paused()
		{
			if (OnPause != null) OnPause(this, new EventArgs());

			IsPaused = true;
		}

		public void Resumed()
		{
			if (OnResume != null) OnResume(this, new EventArgs());

			IsPaused = false;
		}

		private void InitializeText()
		{
			var device = Mvx.Resolve<IDevice>();

			var textProviderBuilder = new TextProviderBuilder();
			textProviderBuilder.LoadResources(device.Language);

			Mvx.RegisterSingleton<IMvxTextProviderBuilder>(textProviderBuilder);
			Mvx.RegisterSingleton<Cirrious.MvvmCross.Localization.IMvxTextProvider>(textProviderBuilder.TextProvider);
		}

		/// <summary>
		/// Only four model types are handled and others are ignored; any exception from a handler
		/// is reported to AppCenter Crashes instead of reaching the receiving pool.
		/// </summary>
		private void OnModelReceived(IDualPrimaryKey model)
		{
			try
			{
				if (model is User)
				{
					OnUserReceived(model as User);
					return;
				}

				if (model is Account)
				{
					OnAccountReceived(model as Account);
					return;
				}

				if (model is Appointment)
				{
					OnAppointmentReceived(model as Appointment);
					return;
				}

				if (model is OpportunityInvite)
				{
					OnOpportunityInviteReceived(model as OpportunityInvite);
					return;
				}
			}
			catch (Exception exception)
			{
				Crashes.TrackError(exception);
			}
		}

		/// <summary>
		/// Only updates to the signed-in user matter: an inactive or blocked profile wipes local
		/// data, otherwise the stored pincode is refreshed from the received record.
		/// </summary>
		private void OnUserReceived(User user)
		{
			var profileUser = IxnovikInfo.GetUser();

			if (user.GlobalId == profileUser.GlobalId)
			{
				if (!user.IsActive || user.Blocked)
				{
					ResetAppData();
					return;
				}

				IxnovikInfo.SetSetting("pincode", user.PinCode);
			}
		}

		/// <summary>
		/// Updates for another account are ignored; deletion of the user's own account triggers the
		/// reset.
		/// </summary>
		private void OnAccountReceived(Account account)
		{
			var user = IxnovikInfo.GetUser();

			if (user.GlobalAccountId != account.GlobalId)
			{
				return;
			}

			if (account.WasDeleted)
			{
				ResetAppData();
			}
		}

		private void OnAppointmentReceived(Appointment appointment)
		{
			if (appointment.Status == AppointmentStatus.ToDo)
			{
				var title = Localization.LocalizeText("notification_appointment_new_title");
				var message = Localization.LocalizeText("notification_appointment_new");
				IxnovikNotification.NotifyAppointment(title, message, appointment);
			}
		}

		private void OnOpportunityInviteReceived(OpportunityInvite opportunityInvite)
		{
			// A missing or non-numeric "user_id" throws here, which OnModelReceived catches and
			// reports.
			var userId = int.Parse(IxnovikInfo.GetSetting<string>("user_id"));
			// The invite is reloaded from Db with its children before the recipient check, so the
			// notification works on the stored record rather than the received one.
			var opportunityinvite = Db.GetWithChildren<OpportunityInvite>(opportunityInvite);
			if (opportunityinvite.GlobalInvitesId == userId)
			{
				// Envía notificación de nueva oportunidad ya sea para aceptar o sólo enterarse a
				// un representante o marketer
				if (opportunityinvite.Status == OpportunityInviteStatus.OPEN)
				{
					IxnovikNotification.NotifyOpportunityInvite(opportunityinvite);
				}
				else if (opportunityinvite.Status == OpportunityInviteStatus.ACCEPTED)
				{
					IxnovikNotification.NotifyOpportunityJoin(opportunityinvite);
				}
			}
		}

		/// <summary>
		/// Malformed JSON and handler failures are logged through Mvx.Error rather than thrown;
		/// unknown message types fall through without any action.
		/// </summary>
		private void OnMessageReceived(string message)
		{
			try
			{
				var json = JObject.Parse(message);
				var messageType = json.Value<string>("message_type");

				if (messageType == "RELOAD_DATABASE")
				{
					ReloadDatabase(json);
				}
				else if (messageType == "APP_VERSION")
				{
					VersionCheck(json);
				}
				else if (messageType == "CHANGE_ACCOUNT_SETTINGS")
				{
					NotifyAccountSettings(json);
				}
				else if (messageType == "REQUEST_DATABASE")
				{
					SendDatabase();
				}
				else if (messageType == "RESET_APP_DATA")
				{
					var accountid = json.Value<int>("account");
					var userid = json.Value<int>("user");
					var deviceid = json.Value<string>("device_id");
					var newdeviceid = json.Value<string>("new_device_id");

					ResetAppData(accountid, userid, deviceid, newdeviceid);
				}
			}
			catch (Exception exception)
			{
				Mvx.Error("Error when receiving message: " + exception.Message);
			}
		}

		/// <summary>
		/// Shows an alert with the server-supplied title and message; navigation to
		/// LoadDataViewModel happens only when Ok is pressed, through the dispatcher resolved
		/// beforehand.
		/// </summary>
		private void ReloadDatabase(JObject json)
		{
			var dispatcher = Mvx.Resolve<IMvxViewDispatcher>();
			var title = json.Value<string>("title");
			var message = json.Value<string>("message");
			var alert = Mvx.Resolve<IAlertDialogBuilder>();
			var dialog = alert.Create();
			dialog.Title = title;
			dialog.Message = message;
			dialog.NeutralButton = new AlertAction("Ok", () =>
			{
				var requested = new MvxRequestedBy(MvxRequestedByType.Other);
				dispatcher.ShowViewModel(new MvxViewModelRequest<LoadDataViewModel>(null, null, requested));
			});
			alert.Show(dialog);
		}

		/// <summary>
		/// Stores the announced version and prompt text, then forces an update only if the
		/// installed build is older. On Android the store URL is built from "package_name" when
		/// "url_ios" is empty; either throw skips storing and is logged by OnMessageReceived.
		/// </summary>
		private void VersionCheck(JObject json)
		{
			var version = json.Value<int>("app_version");
			var title = json.Value<string>("title");
			var message = json.Value<string>("message");
			var url = json.Value<string>("url_ios");

			var device = Mvx.Resolve<IDevice>();
			if (device.Platform == "Android")
			{
				var package = json.Value<string>("package_name");

				if (String.IsNullOrEmpty(url) && !String.IsNullOrEmpty(package))
				{
					url = $"http://play.google.com/store/apps/details?id={package}";
				}
				else
				{
					throw new InvalidOperationException("Version update request is not for this platform");
				}
			}
			else if (device.Platform == "iOS" && String.IsNullOrEmpty(url))
			{
				throw new InvalidOperationException("Version update request is not for this platform");
			}

			// Settings are written even when this build is current, so the startup overload can
			// re-check them on a later launch.
			IxnovikInfo.SetSetting("new_version_number", version);
			IxnovikInfo.SetSetting("new_version_title", title);
			IxnovikInfo.SetSetting("new_version_message", message);
			IxnovikInfo.SetSetting("new_version_url", url);

			if (IxnovikInfo.IsLatestVersion(version))
			{
				return;
			}

			IxnovikInfo.ForceUpdateApplication(message, title, url);
		}

		/// <summary>
		/// Only a nested "message" object is shown, using its title and message fields; a payload
		/// without that key is ignored.
		/// </summary>
		private void NotifyAccountSettings(JObject json)
		{
			JToken message;
			if (json.TryGetValue("message", out message))
			{
				var title = message.Value<string>("title");
				var msg = message.Value<string>("message");
				IxnovikNotification.NotifyMessage(title, msg);
			}
		}

		/// <summary>
		/// Startup counterpart of the JSON overload, reading what it stored. Being async void, the
		/// prompt appears five seconds after Initialize has returned, and errors after the await
		/// are not seen by Initialize.
		/// </summary>
		private async void VersionCheck()
		{
			var version = IxnovikInfo.GetSetting<int>("new_version_number");
			if (IxnovikInfo.IsLatestVersion(version))
			{
				return;
			}

			var title = IxnovikInfo.GetSetting<string>("new_version_title");
			var message = IxnovikInfo.GetSetting<string>("new_version_message");
			var url = IxnovikInfo.GetSetting<string>("new_version_url");

			await Task.Delay(TimeSpan.FromSeconds(5));
			IxnovikInfo.ForceUpdateApplication(message, title, url);
		}

		private void SendDatabase()
		{
			// Runs on a thread-pool task so the message handler returns at once; the upload gets a
			// five-minute timeout and failures are only logged.
			Task.Run(() => {
				var fileStore = Mvx.Resolve<IMvxFileStore>();
				var http = Mvx.Resolve<IHttpWebRequest>();

				http.RequestTimeout = TimeSpan.FromMinutes(5);

				var address = "https://api.example/mobile/receive_database/";

				var form = new Dictionary<string, string>()
				{
					{ "device_id", IxnovikInfo.DeviceId }
				};

				RestApi.AddCredentials(form);

				var fullname = fileStore.NativePath("ixnovik.db");
				// Takes the text after the last '/', e.g. "/data/files/ixnovik.db" gives
				// "ixnovik.db", used as the upload part name with the full path as its file.
				var filename = fullname.Substring(fullname.LastIndexOf('/') + 1);
				var files = new Dictionary<string, string>()
				{
					{ filename, fullname }
				};

				Mvx.Trace("Sending database to server");

				try
				{
					http.ProtocolVersion = HttpProtocolVersion.Http11;
					http.Method = "POST";
					http.SetAddress(address);
					http.SetUploadData(form, files);
					http.GetStringResponse();
					Mvx.Trace("Database upload complete!");
				}
				catch (Exception e)
				{
					Mvx.Error("Could not send database: " + e.ToString());
				}
			});
		}

		/// <summary>
		/// Resets only when account, user and device id all match this install. Example: device "A"
		/// with new_device_id "A" is skipped as the same device; new_device_id "B" or none clears
		/// the data.
		/// </summary>
		private static void ResetAppData(int accountId, int userId, string deviceId, string newDeviceId)
		{
			var user = IxnovikInfo.GetUser();
			var myDeviceId = IxnovikInfo.DeviceId;

			if (accountId != user.GlobalAccountId || userId != user.GlobalId || myDeviceId != deviceId)
			{
				return;
			}

			if (String.IsNullOrEmpty(newDeviceId) || newDeviceId != myDeviceId)
			{
				ResetAppData();
			}
		}

		/// <summary>
		/// On a background task, after five seconds, marks the MQTT session not clean and runs the
		/// clean service synchronously, stops background services, clears stored data and finally
		/// finishes the app, with Finish dispatched to the main thread.
		/// </summary>
		private static void ResetAppData()
		{
			Task.Run(() => {
				Task.Delay(TimeSpan.FromSeconds(5)).Wait();
				MqttSessionCleanService.SetNotClean();
				MqttSessionCleanService.RunSynchronous();
				UnregisterBackgroundServices();
				IxnovikInfo.ClearApplicationData();
				var app = Mvx.Resolve<IApplication>();
				var dispatcher = Mvx.Resolve<IMvxViewDispatcher>();
				dispatcher.RequestMainThreadAction(() =>
				{
					app.Finish();
				});
			});
		}

		private static void UnregisterBackgroundServices()
		{
			Mvx.GetSingleton<IBackgroundService>().UnregisterAndStop();
		}
	}
}
