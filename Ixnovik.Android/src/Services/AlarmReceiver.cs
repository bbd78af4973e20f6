/*
 * Keeps background work running with a chain of one-shot wake-up alarms. AlarmSetupReceiver reacts
 * to boot and to the Setup and Cancel broadcasts by scheduling the first AlarmReceiver alarm or
 * cancelling it. On a worker task, each AlarmReceiver broadcast initialises MvvmCross, schedules
 * the next alarm one keep-alive period ahead, and then starts MqttService and LocationService. All
 * alarms share one PendingIntent (request code 0, same component). That is how the receivers find
 * it, and it is why each new Set replaces the pending alarm.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Droid.Platform;
using Ixnovik.Core.Shared;
using System.Diagnostics;
using System;
using System.Threading.Tasks;
using Cirrious.CrossCore.Exceptions;

namespace Ixnovik.Android.Services
{
	[BroadcastReceiver]
	public class AlarmSetupReceiver : BroadcastReceiver
	{
		private const string LogTag = nameof(AlarmSetupReceiver);

		public const string Setup = "me.ixnovik.services.AlarmSetupReceiver.SETUP";
		public const string Cancel = "me.ixnovik.services.AlarmSetupReceiver.CANCEL";

		public override void OnReceive(Context context, Intent intent)
		{
			Log.Debug(LogTag, "Received action: " + intent.Action);
			Mvx.Error($"{nameof(AlarmSetupReceiver)}.{nameof(OnReceive)}: action={intent.Action}");

			if (intent.Action == "android.intent.action.BOOT_COMPLETED")
			{
				// Alarms do not survive a reboot, so one is scheduled here without checking.
				SetupAlarm(context, 0L);
			}
			else if (intent.Action == Setup)
			{
				// Setup does nothing while an alarm PendingIntent exists, so repeated registration
				// does not reset the chain's timing.
				if (!IsRegistered(context))
					SetupAlarm(context, 0L);
				else
				{
					Log.Debug(LogTag, "not registering alarm");
					Mvx.Error($"{nameof(AlarmSetupReceiver)}.{nameof(OnReceive)}: not registering alarm");
				}
			}
			else if (intent.Action == Cancel)
			{
				CancelAlarm(context);
			}
		}

		private void SetupAlarm(Context context, long triggerAtMillis)
		{
			Log.Info(LogTag, "Setting up repeating AlarmReceiver");
			Mvx.Error($"{nameof(AlarmSetupReceiver)}.{nameof(SetupAlarm)}: Setting up repeating AlarmReceiver");
			// Uses the current elapsed-realtime time, so the first alarm fires at once and
			// AlarmReceiver then takes over the spacing.
			AlarmReceiver.ScheduleNext(context, SystemClock.ElapsedRealtime());
		}

		private bool IsRegistered(Context context)
		{
			var appContext = context.ApplicationContext;
			var alarmIntent = new Intent(appContext, typeof(AlarmReceiver));
			// With NoCreate the call returns null instead of creating the PendingIntent, so it
			// only tests whether one exists.
			var operation = PendingIntent.GetBroadcast(appContext, 0, alarmIntent, PendingIntentFlags.NoCreate);
			return (operation != null);
		}

		private void CancelAlarm(Context context)
		{
			Log.Info(LogTag, "Canceling repeating AlarmReceiver");
			Mvx.Error($"{nameof(AlarmSetupReceiver)}.{nameof(CancelAlarm)}: Canceling repeating alarm receiver");
			var appContext = context.ApplicationContext;
			var alarmIntent = new Intent(appContext, typeof(AlarmReceiver));
			var operation = PendingIntent.GetBroadcast(appContext, 0, alarmIntent, PendingIntentFlags.NoCreate);
			if (operation != null)
			{
				var am = (AlarmManager)appContext.GetSystemService(Context.AlarmService);
				am.Cancel(operation);
				// Cancelling the PendingIntent as well makes IsRegistered return false afterwards,
				// so a later Setup schedules again.
				operation.Cancel();
			}
		}
	}

	[BroadcastReceiver]
	public class AlarmReceiver : BroadcastReceiver
	{
		private const string logTag = "AlarmReceiver";

		public override void OnReceive(Context context, Intent intent)
		{
			Log.Debug(logTag, "OnReceive");
			Mvx.Trace($"{nameof(AlarmReceiver)}.{nameof(OnReceive)}");
			runServices(context);
		}

		private void runServices(Context context)
		{
			Log.Debug(logTag, "Running services");
			Mvx.Trace($"{nameof(AlarmReceiver)}.{nameof(runServices)}: running services");

			// Runs off the broadcast thread so OnReceive returns at once. An exception is logged
			// and ends this run, and if it is thrown before ScheduleNext, no next alarm is set.
			Task.Factory.StartNew(() =>
			{
				try
				{
					EnsureMvvmCrossInitialized(context);
					// The next alarm is scheduled before the services start, so a failure starting
					// them does not break the chain.
					ScheduleNext(context);

					var mqttIntent = new Intent(context, typeof(MqttService));
					mqttIntent.SetAction("IxnoVik.Android.MqttService.ConnectNow");
					context.StartService(mqttIntent);

					context.StartService(new Intent(context, typeof(LocationService)));
					Mvx.Error($"{nameof(AlarmReceiver)}.{nameof(runServices)}: DONE");
				}
				catch (Exception e)
				{
					Log.Error(logTag, $"Error running services: {e}");
					Mvx.Error($"{nameof(AlarmReceiver)}.{nameof(runServices)}: {e}");
				}
			});
		}

		private void EnsureMvvmCrossInitialized(Context context)
		{
			try
			{
				MvxAndroidSetupSingleton.EnsureSingletonAvailable(context).EnsureInitialized();
			}
			catch (MvxException)
			{
				// An MvxException here is treated as setup having already run, and the alarm work
				// continues.
				Mvx.Trace($"{nameof(AlarmReceiver)}.{nameof(EnsureMvvmCrossInitialized)}: already initialized");
			}
		}

		internal static void ScheduleNext(Context context)
		{
			// Example: with a 15-minute keep-alive period, the next alarm is set 900000 ms after
			// now on the elapsed-realtime clock, which keeps counting during sleep.
			var nextAlarmTime = SystemClock.ElapsedRealtime() + (long)IxnovikInfo.GetKeepAlivePeriod().TotalMilliseconds;
			ScheduleNext(context, nextAlarmTime);
		}

		internal static void ScheduleNext(Context context, long triggerAtMillis)
		{
			Mvx.Error($"{nameof(AlarmReceiver)}.{nameof(ScheduleNext)}: {triggerAtMillis}");
			var appContext = context.ApplicationContext;
			var alarmIntent = new Intent(appContext, typeof(AlarmReceiver));
			var operation = PendingIntent.GetBroadcast(appContext, 0, alarmIntent, PendingIntentFlags.UpdateCurrent);
			var am = (AlarmManager)appContext.GetSystemService(Context.AlarmService);
			// Because the PendingIntent matches the earlier ones, this replaces the pending alarm
			// instead of adding another.
			am.Set(AlarmType.ElapsedRealtimeWakeup, triggerAtMillis, operation);
		}
	}
}
