/*
 * Obtains one device position per request. If the last stored fix is younger than 90 seconds, it
 * is re-raised on a background task. Otherwise the MvvmCross location watcher is started on the
 * main thread, and a background loop keeps the most accurate recent fix until that fix meets a
 * threshold that loosens over 20 seconds. RefineLocation receives each fix, stores it in
 * NewLocation and signals an AutoResetEvent that the loop waits on. When the loop ends it
 * publishes through LocationUpdateEvent or NoLocationEvent unless Cancel was called, then stops
 * the watcher.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Plugins.Location;
using Cirrious.MvvmCross.Views;
using Ixnovik.Core.Shared;
using Microsoft.AppCenter.Crashes;

namespace Ixnovik.Core
{
	public class LocationRequest : ILocationRequest
	{
		/// <summary>
		/// Set by every usable fix and by Cancel; a successful wait in the refine loop consumes the
		/// signal, so one signal wakes one wait.
		/// </summary>
		private AutoResetEvent LocationUpdatedEvent = new AutoResetEvent(false);
		private object LocationUpdateLock = new object();
		private object LocationStartStopLock = new object();

		// At most once per ValidLocationDuration new position requested
		private static readonly TimeSpan ValidLocationDuration = TimeSpan.FromSeconds(90);

		private static readonly TimeSpan RefineTimeout = TimeSpan.FromSeconds(20);
		private static readonly double BestDesiredAccuracyInMeters = 10;
		private static readonly double WorstExpectedAccuracyInMeters = 150;
		private IMvxLocationWatcher LocationWatcher;

		private bool refineLocation;
		private bool cancelRequested;

		public MvxGeoLocation LastLocation { get; set; }

		public DateTime LastLocationTime
		{
			get
			{
				if (LastLocation == null)
					return DateTime.MinValue;

				return LastLocation.Timestamp.UtcDateTime;
			}
		}

		private MvxGeoLocation NewLocation { get; set; }

		protected bool IsEventSet
		{
			// Reading this is not side-effect free: WaitOne(0) on an AutoResetEvent returns true
			// and resets the event when it was signaled.
			get { return LocationUpdatedEvent.WaitOne(0); }
		}

		public event EventHandler<LocationUpdateArgs> LocationUpdateEvent;
		public event EventHandler<EventArgs> NoLocationEvent;
		public event EventHandler<LocationRequestErrorArgs> LocationErrorEvent;
		public event EventHandler<LocationRequestExceptionArgs> RequestExcepionEvent;

		public void StartRequest()
		{
			LocationWatcher = Mvx.Resolve<IMvxLocationWatcher>();

			lock (LocationStartStopLock) {
				if (!LocationWatcher.Started) {
					// With no stored fix LastLocationTime is DateTime.MinValue, so the difference
					// is huge and a refine starts; a fix 30 seconds old is reused without touching
					// the watcher.
					if (DateTime.UtcNow - LastLocationTime < ValidLocationDuration) {
						UpdateWithLastLocation();
					} else {
						StartRefineLocationThread();
					}
				} else {
					// Already watching
					if (!IsEventSet) {
						// The watcher is already delivering fixes, so only a new refine loop is
						// started on that stream, skipped when a signal was pending.
						refineLocation = true;
						Task.Run(() => RefineLocationThread());
					}
				}
			}
		}

		public void Cancel()
		{
			lock (LocationStartStopLock) {
				refineLocation = false;
				cancelRequested = true;
				LocationUpdatedEvent.Set();
			}
		}

		private void UpdateWithLastLocation()
		{
			// Listeners run on a thread-pool task; an exception from them is logged, reported,
			// raised as RequestExcepionEvent and cancels the request.
			Task.Run(() => {
				try {
					if (LocationUpdateEvent != null)
						LocationUpdateEvent.Invoke(this, new LocationUpdateArgs { Location = LastLocation });
				}
				catch (Exception e) {
					Mvx.Error("LocationRequest.UpdateWithLastLocation - unhandled exception: " + e.ToString());
					Crashes.TrackError(e);
					OnRequestException(e);
				}
			});
		}

		private void StartRefineLocationThread()
		{
			var options = new MvxLocationOptions {
				Accuracy = MvxLocationAccuracy.Fine,
				TimeBetweenUpdates = TimeSpan.Zero // This app is designed for a moving tech, so we need more frequent updates
			};

			// State is cleared before the loop starts so a stale fix, an earlier Cancel or a
			// leftover signal cannot end the new loop at once.
			NewLocation = null;
			refineLocation = true;
			cancelRequested = false;
			LocationUpdatedEvent.Reset();

			Task.Run(() => RefineLocationThread());

			// The loop is already running, so its 20-second timeout also covers the time the
			// watcher takes to start on the main thread.
			Mvx.Resolve<IMvxViewDispatcher>().RequestMainThreadAction(() => {
				LocationWatcher.Start(options, geol => RefineLocation(geol), HandleError);
			});
		}

		private void RefineLocation(MvxGeoLocation geol)
		{
			// Fixes with negative accuracy are dropped here and do not wake the loop.
			if (geol.Coordinates.Accuracy < 0)
				return;

			lock (LocationUpdateLock) {
				NewLocation = geol;
			}

			if (!refineLocation) {
				// Cancel clears refineLocation, so a fix arriving after it restores the flag and
				// starts a fresh loop to handle the fix.
				refineLocation = true;
				// auto-finish didn't kick in for some reason
				Task.Run(() => RefineLocationThread());
			}

			LocationUpdatedEvent.Set();
		}

		private async Task RefineLocationThread()
		{
			try {
				MvxGeoLocation lastBestLocation = null;

				DateTime start = DateTime.Now;
				DateTime finish = DateTime.Now + RefineTimeout;

				// Ends on Cancel, on the 20-second timeout, or as soon as the best fix meets the
				// time-based accuracy threshold.
				while (refineLocation) {
					var remainingTime = finish - DateTime.Now;

					if (remainingTime.Ticks <= 0) {
						break;
					}

					// wait for the next data item
					TimeSpan timeout = remainingTime > TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : remainingTime;
					// Measured before the wait of at most one second, so the acceptance check runs
					// at least once per second even when no fix arrives.
					var timePassed = DateTime.Now - start;

					// Wait 1 second or until we get a new data item so we can check the time left
					if (LocationUpdatedEvent.WaitOne(timeout))
						// New data item arrived!
						// Check if data item is better than we have = will be the one remembered
						if (NewLocation != null) {
							lock (LocationUpdateLock) {
								lastBestLocation = PickBest(lastBestLocation, NewLocation);
							}
							Mvx.Trace("LocationRequest.RefineThread - new location - {0}s - {1}", timePassed,
								lastBestLocation != null ? lastBestLocation.Coordinates.Accuracy : -1);
						}

					// Example: at 10 seconds the threshold is 10 + 9/19 × 140 ≈ 76.3 m, so a best
					// fix of 60 m ends the loop while one of 90 m keeps it waiting.
					if (lastBestLocation != null
						&& lastBestLocation.Coordinates.Accuracy <= GetAcceptableAccuracy(timePassed))
						// We're done! data item is within bounds
						break;
				}

				Mvx.Trace("LocationRequest.RefineThread - Finishing task in {0}s", DateTime.Now - start);
				// Holding the start/stop lock keeps Cancel from interleaving; a cancelled result
				// is not published, but the watcher is stopped either way.
				lock (LocationStartStopLock) {
					if (!cancelRequested) {
						SetLastBestLocation(lastBestLocation);
					}

					// If we got here because of a time out the service is still requesting
					// data items, so we need to stop it
					StopRequest();
				}
			}
			catch (Exception e) {
				Mvx.Error("LocationRequest.RefineLocationThread - " + e.ToString());
				Crashes.TrackError(e);
			}
		}

		/// <summary>
		/// Grows linearly from 10 m at one second or less to 150 m at 20 seconds, e.g. 5 s gives 10
		/// + 4/19 × 140 ≈ 39.5 m.
		/// </summary>
		private double GetAcceptableAccuracy(TimeSpan elapsedTime)
		{
			var waitOffset = Math.Max(elapsedTime.TotalSeconds, 1) - 1; // 1 - 19seconds
			var fraction = waitOffset / (RefineTimeout.TotalSeconds - 1); // approximately 0 - 1
			var delta = WorstExpectedAccuracyInMeters - BestDesiredAccuracyInMeters;

			return BestDesiredAccuracyInMeters + fraction * delta;
		}

		/// <summary>
		/// Rejects fixes with negative accuracy or older than 90 seconds; on equal accuracy the
		/// newer fix wins.
		/// </summary>
		private MvxGeoLocation PickBest(MvxGeoLocation lastBestLocation, MvxGeoLocation newLocation)
		{
			// Discard poor locations
			if (newLocation.Coordinates.Accuracy < 0 || DateTimeOffset.Now - newLocation.Timestamp >= ValidLocationDuration) {
				// Discard this fix
				return lastBestLocation;
			}

			// Better than our current location?
			if (lastBestLocation == null
				|| newLocation.Coordinates.Accuracy <= lastBestLocation.Coordinates.Accuracy) {
				// This is the best fix so far, remember it
				return newLocation;
			}
			else {
				return lastBestLocation;
			}
		}

		private void SetLastBestLocation(MvxGeoLocation lastBestLocation)
		{
			// Also stores null, so after a failed refine the next StartRequest refines again
			// instead of reusing a fix.
			LastLocation = lastBestLocation;
			if (lastBestLocation != null && LocationUpdateEvent != null) {
				LocationUpdateEvent.Invoke(this, new LocationUpdateArgs { Location = LastLocation });
			}
			else if (lastBestLocation == null && NoLocationEvent != null) {
				NoLocationEvent.Invoke(this, EventArgs.Empty);
			}
		}

		private void HandleError(MvxLocationError error)
		{
			if (LocationErrorEvent != null) {
				LocationErrorEvent.Invoke(this, new LocationRequestErrorArgs {
					Error = error
				});
			}

			// Cancel wakes the loop, which then exits without publishing and stops the watcher.
			Cancel();
		}

		private void OnRequestException(Exception ex)
		{
			if (RequestExcepionEvent != null) {
				RequestExcepionEvent.Invoke(this, new LocationRequestExceptionArgs {
					Exception = ex
				});
			}

			Cancel();
		}

		private void StopRequest()
		{
			// Guarded so that ending a loop is harmless when the watcher was never started or is
			// already stopped.
			if (LocationWatcher.Started)
				LocationWatcher.Stop();
		}
	}

}
