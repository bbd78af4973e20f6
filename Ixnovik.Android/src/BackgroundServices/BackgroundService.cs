/*
 * Starts and stops background sync through Android broadcasts and service intents. Registering
 * sends the Setup broadcast that AlarmSetupReceiver turns into a wake-up alarm, then asks
 * MqttService to connect. Unregistering sends Cancel so that alarm is removed. The other public
 * calls each start MqttService with one action string that selects what it does. Every call goes
 * through RunOnMainThread, so the work runs later on the main looper and callers return at once.
 */
using Android.Content;
using Android.OS;
using Android.Util;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid;
using Ixnovik.Android.Services;
using Ixnovik.Core;
using System;

namespace Ixnovik.Android.BackgroundServices
{
	public class BackgroundService : IBackgroundService
	{
		/// <summary>
		/// Resolved from the MvvmCross container on every access, so the container must be set up
		/// before any method here runs.
		/// </summary>
		private Context ApplicationContext => Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext;

		public void RegisterAndStart()
		{
			Mvx.Error($"{nameof(BackgroundService)}.{nameof(RegisterAndStart)}");
			// Alarm setup goes first, and the connect request is queued right after it in the same
			// posted action.
			RunOnMainThread(() =>
			{
				ApplicationContext.SendBroadcast(new Intent(AlarmSetupReceiver.Setup));
				ConnectMqttService();
			});
		}

		public void UnregisterAndStop()
		{
			Mvx.Error($"{nameof(BackgroundService)}.{nameof(UnregisterAndStop)}");
			RunOnMainThread(() =>
			{
				ApplicationContext.SendBroadcast(new Intent(AlarmSetupReceiver.Cancel));
			});
		}

		public void SyncNow()
		{
			Mvx.Error($"{nameof(BackgroundService)}.{nameof(SyncNow)}");
			RunOnMainThread(() =>
			{
				var intent = new Intent(ApplicationContext, typeof(MqttService));
				intent.SetAction("IxnoVik.Android.MqttService.PublishNow");
				ApplicationContext.StartService(intent);
			});
		}

		public void ConnectNow()
		{
			Mvx.Error($"{nameof(BackgroundService)}.{nameof(ConnectNow)}");
			RunOnMainThread(() => ConnectMqttService());
		}

		public void KeepSyncConnected()
		{
			Mvx.Error($"{nameof(BackgroundService)}.{nameof(KeepSyncConnected)}");
			RunOnMainThread(() =>
			{
				var intent = new Intent(ApplicationContext, typeof(MqttService));
				intent.SetAction("IxnoVik.Android.MqttService.KeepConnected");
				ApplicationContext.StartService(intent);
			});
		}

		public void StopSyncWhenIdle()
		{
			Mvx.Error($"{nameof(BackgroundService)}.{nameof(StopSyncWhenIdle)}");
			RunOnMainThread(() =>
			{
				var intent = new Intent(ApplicationContext, typeof(MqttService));
				intent.SetAction("IxnoVik.Android.MqttService.StopWhenIdle");
				ApplicationContext.StartService(intent);
			});
		}

		private void ConnectMqttService()
		{
			var intent = new Intent(ApplicationContext, typeof(MqttService));
			intent.SetAction("IxnoVik.Android.MqttService.ConnectNow");
			ApplicationContext.StartService(intent);
		}

		/// <summary>
		/// Posts the action to the main looper's queue and returns before it runs. Any exception it
		/// throws is logged under this class's tag and not passed on, so a failing intent cannot
		/// escape into the main looper.
		/// </summary>
		private void RunOnMainThread(Action action)
		{
			using (var handler = new Handler(ApplicationContext.MainLooper))
				handler.Post(() =>
				{
					try
					{
						action();
					}
					catch (Exception e)
					{
						Log.Error(nameof(BackgroundService), $"RunOnMainThread unhandled exception: {e}");
					}
				});
		}
	}
}
