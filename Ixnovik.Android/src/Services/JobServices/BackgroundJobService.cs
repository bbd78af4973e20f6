/*
 * Runs background sync through JobScheduler and the in-process MqttServiceTask singleton instead
 * of alarms. RegisterAndStart schedules periodic MQTT and location jobs when none are pending,
 * then starts and connects the task. The other calls reach the task only once MvvmCross services
 * resolve and the task reports it is running. UnregisterAndStop removes the scheduled jobs.
 */
using Android.App;
using Android.App.Job;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid;
using Mirevo.MvxPlugins.Settings.Interfaces;
using Ixnovik.Core;
using Ixnovik.Core.Background;
using Ixnovik.Core.Shared;
using Java.Lang;
using Cirrious.CrossCore.Exceptions;
using Cirrious.MvvmCross.Droid.Platform;
using System.Diagnostics;
using System;

namespace Ixnovik.Android.Services.JobServices
{
	public class BackgroundJobService : IBackgroundService
	{
		private Context ApplicationContext => Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext;

		private JobScheduler JobScheduler => (JobScheduler)ApplicationContext.GetSystemService(Context.JobSchedulerService);

		public void ConnectNow()
		{
			// If the task is not running but MvvmCross is ready, the task is started instead of
			// connected. If neither holds, nothing happens.
			if (IsProperlyStarted)
			{
				MqttServiceTask.Instance.ConnectNow();
			}
			else if (IsMvxLoaded)
				MqttServiceTask.Instance.StartService();
		}

		public void KeepSyncConnected()
		{
			if (IsProperlyStarted)
			{
				MqttServiceTask.Instance.StayConnected = true;
			}
		}

		public void RegisterAndStart()
		{
			// Any pending job, not only these two, means registration is skipped.
			if (JobScheduler.AllPendingJobs.Count < 1)
				RegisterJobs();

			MqttServiceTask.Instance.StartService();
			ConnectNow();
		}

		private void RegisterJobs()
		{
			// Example: 15 minutes is 900000 ms. If the platform minimum were larger, the minimum
			// would be used instead.
			var period = System.Math.Max(JobInfo.MinPeriodMillis, TimeSpan.FromMinutes(15).TotalMilliseconds);

			var mqttJobInfo = CreateJobBuilderUsingJobId<MqttJobService>(ApplicationContext, MqttJobService.JobId)
				.SetPeriodic((long)period)
				.SetRequiredNetworkType(NetworkType.Any)
				.SetPersisted(true)
				.Build();

			var locationInfo = CreateJobBuilderUsingJobId<LocationJobService>(ApplicationContext, LocationJobService.JobId)
				.SetPeriodic((long)period)
				.SetPersisted(true)
				.Build();

			// A failed schedule is only traced, and the other job is still attempted.
			if (JobScheduler.Schedule(mqttJobInfo) != JobScheduler.ResultSuccess)
				Mvx.Trace($"{nameof(BackgroundJobService)}.{nameof(RegisterJobs)} : Mqtt job scheduling failed!");

			if (JobScheduler.Schedule(locationInfo) != JobScheduler.ResultSuccess)
				Mvx.Trace($"{nameof(BackgroundJobService)}.{nameof(RegisterJobs)} : Location job scheduling failed!");
		}

		public void StopSyncWhenIdle()
		{
			if (IsProperlyStarted)
			{
				MqttServiceTask.Instance.StayConnected = false;
			}
		}

		public void SyncNow()
		{
			if (IsProperlyStarted)
				MqttServiceTask.Instance.SyncNow();
		}

		public void UnregisterAndStop()
		{
			// Cancels every job this app has scheduled. MqttServiceTask itself is not called here.
			JobScheduler.CancelAll();
		}

		private bool IsProperlyStarted
		{
			get { return IsMvxLoaded && MqttServiceTask.Instance.IsRunning; }
		}

		private bool IsMvxLoaded
		{
			get
			{
				try
				{
					// A NullReferenceException from Mvx is treated as the container not being
					// ready, and the result is false.
					return Mvx.CanResolve<ISettings>() && Mvx.CanResolve<IMqttService>();
				}
				catch (NullReferenceException)
				{
					Mvx.Trace($"{nameof(BackgroundJobService)}: Could not check if mvx is loaded");
					return false;
				}
			}
		}

		private static JobInfo.Builder CreateJobBuilderUsingJobId<T>(Context context, int jobId) where T : JobService
		{
			// Converts the .NET JobService type to its Java class so the scheduler can name the
			// component.
			var jobService = Class.FromType(typeof(T));
			var serviceComponent = new ComponentName(context, jobService);
			return new JobInfo.Builder(jobId, serviceComponent);
		}
	}
}
