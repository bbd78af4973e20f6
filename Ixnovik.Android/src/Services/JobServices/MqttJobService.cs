/*
 * Scheduled job that keeps the shared MqttServiceTask alive for a sync during working hours. If
 * the job starts the service itself, it lets the service stop once idle and stops it when the job
 * is cancelled. Either way the job stays open until the service raises OnStop, whose handler calls
 * JobFinished with the saved parameters.
 */
using Android.App;
using Android.App.Job;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Exceptions;
using Cirrious.MvvmCross.Droid.Platform;
using Ixnovik.Core;
using Ixnovik.Core.Background;
using Ixnovik.Core.DataModel;
using System;
using System.Diagnostics;

namespace Ixnovik.Android.Services.JobServices
{
	[Service(Name = "me.ixnovik.team.services.MqttJobService",
		Permission = "android.permission.BIND_JOB_SERVICE")]
	public class MqttJobService : BaseJobService
	{
		public const int JobId = 1;

		JobParameters CurrentParameters;

		private bool backgroundMode = false;

		public override bool OnStartJob(JobParameters @params)
		{
			Mvx.Trace("MqttJobService.OnStartCommand");

			if (@params != null)
			{
				// Saved for the JobFinished call in HandleOnStop.
				CurrentParameters = @params;
			}
			else
			{
				return true;
			}

			EnsureMvvmCrossInitialized(this);

			if (!IsMvxLoaded)
			{
				Mvx.Error("MqttJobService.OnStartCommand: MVX not loaded yet!");
				return false;
			}


			if (IsInitialSyncComplete)
			{
				if (IsInWorkingHours)
				{
                    Mvx.Trace("MqttJobService.OnStartCommand: starting service");
					StartService();
				}
				else
				{
					Mvx.Trace("MqttJobService.OnStartCommand: ignoring job - out of working hours");
					return false;
				}

				// Returning true keeps the job open until HandleOnStop reports it finished.
				return true;
			}

			Mvx.Warning("MqttJobService.OnStartCommand: canceled - initial sync incomplete");
			return false;
		}

		private void StartService()
		{
			// backgroundMode records whether this job started the service, so OnStopJob stops only
			// a connection it owns. Setting StayConnected to false lets the idle check end that
			// connection.
			if (!MqttServiceTask.Instance.IsRunning)
			{
				MqttServiceTask.Instance.StartService();
				MqttServiceTask.Instance.StayConnected = false;
				backgroundMode = true;
			}
			else
			{
				backgroundMode = false;
			}

			MqttServiceTask.Instance.OnStop += HandleOnStop;
		}

		public override bool OnStopJob(JobParameters @params)
		{
			if (backgroundMode)
			{
				MqttServiceTask.Instance.StopNow();
			}

			// Detached here as well, so a stop after cancellation does not call JobFinished.
			MqttServiceTask.Instance.OnStop -= HandleOnStop;

			CurrentParameters = null;
			return false;
		}

		private void HandleOnStop(object sender, EventArgs e)
		{
			// Detached first, so each subscription finishes the job at most once.
			MqttServiceTask.Instance.OnStop -= HandleOnStop;
			JobFinished(CurrentParameters, false);
		}
	}
}
