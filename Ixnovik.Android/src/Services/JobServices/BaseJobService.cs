/*
 * Shared base for the scheduled jobs. Start and stop must be overridden by each job. It offers the
 * checks the jobs run first: whether MvvmCross is set up with settings and location services,
 * whether the initial sync has finished, and whether now falls inside today's working hours.
 */
using Android.App;
using Android.App.Job;
using Android.Content;
using Mirevo.MvxPlugins.Settings.Interfaces;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Exceptions;
using Cirrious.MvvmCross.Droid.Platform;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

namespace Ixnovik.Android.Services.JobServices
{
	public class BaseJobService : JobService
	{
		public override bool OnStartJob(JobParameters @params)
		{
			throw new System.NotImplementedException();
		}

		public override bool OnStopJob(JobParameters @params)
		{
			throw new System.NotImplementedException();
		}

		protected bool IsMvxLoaded
		{
			get
			{
				try
				{
					return (Mvx.CanResolve<ISettings>() && Mvx.CanResolve<ILocationService>());
				}
				catch (System.NullReferenceException)
				{
					// A NullReferenceException from the container is read as not loaded.
					Mvx.Trace("BaseJobService.EnsureMvvmCrossInitialized: Could not check if mvx is loaded");
					return false;
				}
			}
		}

		protected bool IsInitialSyncComplete
		{
			get
			{
				return IxnovikInfo.GetSetting<bool>("initial_sync_complete");
			}
		}

		protected bool IsInWorkingHours
		{
			get
			{
				var aux = AccountWorkingDay.GetForToday();
				// No working day for today counts as outside working hours.
				if (aux == null)
				{
					return false;
				}

				return aux.IsInWorkingHour(System.DateTime.Now);
			}
		}

		protected void EnsureMvvmCrossInitialized(Context context)
		{
			try
			{
				MvxAndroidSetupSingleton.EnsureSingletonAvailable(context).EnsureInitialized();
			}
			catch (MvxException)
			{
				// An MvxException here is treated as setup already done and is only traced.
				Mvx.Trace("BaseJobService.EnsureMvvmCrossInitialized: already initialized");
			}
		}
	}
}
