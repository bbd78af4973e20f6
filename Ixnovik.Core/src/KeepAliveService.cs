/*
 * Saves a keep-alive record holding account, user, battery, tracking and location-enabled state,
 * plus coordinates when a fix is given. Each record is then published and passed to SegmentHelper.
 * A record without a fix is written only when a run is forced or enough time has passed since the
 * last entry; a fix is always recorded. After each run, entries older than the maximum age are
 * purged at most once a day.
 */
using System;
using Mirevo.MvxPlugins.Application;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Location;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core
{
	/// <summary>
	/// Records keep-alive entries with device status and location.
	/// </summary>
	public class KeepAliveService : BaseService
	{
		internal static bool ForceNextRun { get; set; }

		#region GPS Logic
		public static void ProcessLocation(MvxGeoLocation location)
		{
			if (location == null)
			{
				Mvx.Error("KeepAliveService: Location shouldn't be null.");
				return;
			}
			Process(location);
			PurgeOldEntries();
		}

		public static void ProcessWithoutLocation()
		{
			if (!IsNewLocationRequired)
			{
				Mvx.Warning("LocationService -> Called too soon - skipping (B)");
				return;
			}
			Process(null);
			PurgeOldEntries();
		}

		private static void Process(MvxGeoLocation location)
		{
			try
			{
				Mvx.Trace("LocationService -> Processing Keep Alive");
				IDevice device = Mvx.Resolve<IDevice>();
				KeepAliveInfo last = new KeepAliveInfo () {
					Account = IxnovikInfo.GetAccount (),
					User = GetUser,
					BatteryLevel = (int)(device.BatteryLevel * 100f),
					IsTracking = !IxnovikInfo.IsOnBreak(),
					LocationEnabled = device.LocationEnabled
				};

				if (location != null)
				{
					last.Timing = location.Timestamp.DateTime;
					last.Accuracy = (float)location.Coordinates.Accuracy.Value;
					last.Latitude = (float)location.Coordinates.Latitude;
					last.Longitude = (float)location.Coordinates.Longitude;
					last.Speed = location.Coordinates.Speed.HasValue ? (float)location.Coordinates.Speed.Value : 0;
				}
				else
					last.HasLocation = false;

				last.Save(true, false);

				SyncService.PublishNow();
				// Reset only after a successful save and publish; if anything throws, a forced run
				// stays pending.
				ForceNextRun = false;

				SegmentHelper.TrackKeepAlive(last);
			}
			catch (Exception e)
			{
				Mvx.Trace("Error processing KeepAlive: {0}", e.ToString());
				Microsoft.AppCenter.Crashes.Crashes.TrackError (e);
			}
		}

		internal static bool IsNewLocationRequired
		{
			get {				
				KeepAliveInfo last = KeepAliveInfo.GetLast();
				// True when a run is forced, no entry exists yet, or the last entry was modified
				// at least LocationFixMinInterval ago.
				return ForceNextRun || last == null || last.ModificationTimestamp <= DateTime.Now-LocationService.LocationFixMinInterval;
			}
		}

		internal static void PurgeOldEntries() 
		{
			try 
			{
				DateTime now = DateTime.Now;
				if (NextPurgeTime < now)
				{
					KeepAliveInfo.DeleteOldEntries(now - Constants.KeepAlive.MaxAge);
					// The next purge is set to the coming midnight; for example, a purge at 14:30
					// sets the next one to 00:00 the following day.
					NextPurgeTime = now + TimeSpan.FromDays(1) - now.TimeOfDay;
				}
			} 
			catch(Exception e) 
			{
				Mvx.Trace("Error purging old KeepAlives: {0}", e.ToString());
                Microsoft.AppCenter.Crashes.Crashes.TrackError (e);
            }
		}

		private static DateTime NextPurgeTime 
		{ 
			get 
			{
				string pt = IxnovikInfo.GetSetting<string> ("next_keepalive_purge_time");
				long ptl;
				// Stored as DateTime.ToBinary text. A missing or unparsable value gives MinValue,
				// so the first call always purges.
				if (!string.IsNullOrEmpty (pt) && long.TryParse (pt, out ptl))
					return DateTime.FromBinary (ptl);
				return DateTime.MinValue;
			}
			set 
			{ 
				IxnovikInfo.SetSetting<string> ("next_keepalive_purge_time", value.ToBinary().ToString());
			}
		}
		#endregion
	}
}
