/*
 * Android service that, when started, checks two things before calling StartService: that
 * MvvmCross can resolve the settings and location services, and that the initial sync flag is set.
 * If either check fails, it only logs. Every start returns NotSticky, so the system does not
 * recreate the service after killing it.
 */
using Android.App;
using Android.Content;
using System;
using Android.Util;
using Ixnovik.Core.Background.Messages;
using Ixnovik.Core.Shared;
using Ixnovik.Core;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Mirevo.MvxPlugins.Settings.Interfaces;
using Ixnovik.Core.Background;

namespace Ixnovik.Android
{
	[Service]
	public partial class LocationService : Service
    {
        private const string LogTag = "LocationService";

		public override void OnCreate ()
        {
            base.OnCreate();
        }

        public override global::Android.OS.IBinder OnBind (global::Android.Content.Intent intent)
        {            
            // Returning null means no client can bind; the service is only ever started.
            return null;
        }

        public override StartCommandResult OnStartCommand(global::Android.Content.Intent intent, StartCommandFlags flags, int startId)
        {
			Mvx.Error ("LocationService.OnStartCommand");
            if (!IsMvxLoaded)
			{
				Log.Warn (LogTag, "MVX not loaded yet!");
				Mvx.Error ("LocationService.OnStartCommand: MVX not loaded yet!");
                return StartCommandResult.NotSticky;
            }

            if (IsInitialSyncComplete)
            {
				Mvx.Error ("LocationService.OnStartCommand: starting service");
                StartService();
            }
            else
            {
                Log.Debug(LogTag, "canceled - initial sync incomplete");
				Mvx.Error ("LocationService.OnStartCommand: canceled");
            }
            return StartCommandResult.NotSticky;
        }

        /// <summary>
        /// Reports false while either type cannot be resolved. It also reports false when the
        /// resolution check throws NullReferenceException, which is treated as MvvmCross not being
        /// set up yet.
        /// </summary>
        private bool IsMvxLoaded
        {
            get
            {
                try
                {
					return Cirrious.CrossCore.Mvx.CanResolve<ISettings> ()
						&& Cirrious.CrossCore.Mvx.CanResolve<Ixnovik.Core.ILocationService> ();
                }
                catch (NullReferenceException)
                {
                    Log.Debug(LogTag, "Could not check if mvx is loaded");
                    return false;
                }
            }
        }

        private bool IsInitialSyncComplete
        {
            // Reads the stored boolean "initial_sync_complete" setting through IxnovikInfo.
            get { return IxnovikInfo.GetSetting<bool>("initial_sync_complete"); }
        }
    }
}
