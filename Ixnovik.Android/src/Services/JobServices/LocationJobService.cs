/*
 * Scheduled job that calls StartService during working hours, once MvvmCross is ready and the
 * initial sync is done. It reports its work as finished on every path.
 */
using Android.App;
using Android.App.Job;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Exceptions;
using Cirrious.MvvmCross.Droid.Platform;
using Ixnovik.Core;

namespace Ixnovik.Android.Services.JobServices
{
	[Service(Name = "me.ixnovik.team.services.LocationJobService",
		Permission = "android.permission.BIND_JOB_SERVICE")]
	public partial class LocationJobService : BaseJobService
	{
		/// <summary>
		/// Id under which this job is scheduled, distinct from the MQTT job's 1.
		/// </summary>
		public const int JobId                = 2;
		private const string LogTag = "LocationJobService";

		/// <summary>
		/// Returning true from OnStartJob tells the scheduler the job is still running, so paths
		/// that finish their work here return false instead.
		/// </summary>
		public override bool OnStartJob(JobParameters @params)
		{
			Mvx.Trace("LocationJobService.OnStartCommand");

			// Setup must run before IsMvxLoaded can find the registered services.
			EnsureMvvmCrossInitialized(this);

			if (!IsMvxLoaded)
			{
				Mvx.Error("LocationJobService.OnStartCommand: MVX not loaded yet!");
				return false;
			}

			if (IsInitialSyncComplete)
			{
				if(IsInWorkingHours)
				{
					Mvx.Trace("LocationJobService.OnStartCommand: starting service");
					StartService();
				}
				else
				{
					Mvx.Trace("LocationJobService.OnStartCommand: ignoring job - out of working hours");
				}

				return false;
			}

			Mvx.Warning("LocationJobService.OnStartCommand: canceled - initial sync incomplete");
			return false;

		}

		public override bool OnStopJob(JobParameters @params)
		{
			// Returning false tells the scheduler not to reschedule the job when it is stopped.
			return false;
		}
	}
}
