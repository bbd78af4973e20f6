/*
 * Implements IRegionManager on Android by binding to GeofenceIntentService and passing proximity
 * alert changes to it once it is bound. GeofenceServiceConnection sets Service, and that setter
 * replays calls queued while unbound. A lock on the pending list guards both the setter and the
 * queuing. IsInPerimeter works out the distance locally and never uses the service.
 */
using System;
using System.Collections.Generic;
using Android.Locations;
using Android.App;
using Cyroto.MvxPlugins.Location.Core;
using Cyroto.MvxPlugins.Location.Droid.Services;
using Android.Content;
using Android.OS;

namespace Cyroto.MvxPlugins.Location.Droid
{
	public class RegionManager : IRegionManager
	{
		private GeofenceIntentService service;
		/// <summary>
		/// Actions queued while no service is bound; they run in call order, and the list is
		/// emptied when a non-null service arrives.
		/// </summary>
		private readonly List<Action<GeofenceIntentService>> pending = new List<Action<GeofenceIntentService>>();
		public GeofenceIntentService Service
		{
			get { return service; }
			set
			{
				// The add and remove methods take the same lock, so each call either sees the
				// service or is queued before the replay, and none is lost.
				lock (pending)
				{
					service = value;
					// A null value, as on disconnect, leaves queued actions waiting and makes
					// later calls queue too.
					if (value != null)
					{
						foreach (var action in pending)
							action(value);
						pending.Clear();
					}
				}
			}
		}
		/// <summary>
		/// Field initializers run before the constructor body, so context is already set when the
		/// constructor binds.
		/// </summary>
		internal Context context = Application.Context;
		/// <summary>
		/// Binding completes asynchronously, so Service stays unset until GeofenceServiceConnection
		/// receives the binder; calls to AddProximityAlert and RemoveProximityAlert made before then
		/// are held and applied once it has.
		/// </summary>
		public RegionManager()
		{
			var gfservice = new Intent(context, typeof(GeofenceIntentService));
			// Bind.AutoCreate creates the service if it is not already running.
			context.BindService(gfservice, new GeofenceServiceConnection(this), Bind.AutoCreate);
		}

		public void AddProximityAlert(RegionRadar radar)
		{
			GeofenceIntentService current;
			lock (pending)
			{
				current = service;
				if (current == null)
				{
					pending.Add(s => s.AddGeofence(radar));
					return;
				}
			}
			// The service call runs outside the lock, so a slow add does not hold up other
			// callers.
			current.AddGeofence(radar);
		}

		public void RemoveProximityAlert(RegionRadar radar)
		{
			GeofenceIntentService current;
			lock (pending)
			{
				current = service;
				if (current == null)
				{
					pending.Add(s => s.RemoveGeofence(radar));
					return;
				}
			}
			current.RemoveGeofence(radar);
		}

		public bool IsInPerimeter(double latitude, double longitude, Region region)
		{
			var location = new Android.Locations.Location("loc1");
			location.Latitude = latitude;
			location.Longitude = longitude;

			var regionlocation = new Android.Locations.Location("loc2");
			regionlocation.Latitude = region.Latitude;
			regionlocation.Longitude = region.Longitude;

			// DistanceTo returns metres, which are compared directly with Radius; with Radius 100,
			// a point 150 m away gives false, and one exactly 100 m away is also outside because
			// the test is strict.
			var distance = location.DistanceTo(regionlocation);

			return (distance < region.Radius);
		}

		public bool IsInPerimeter(Coordinate coordinate, Region region)
		{
			return IsInPerimeter(coordinate.Latitude, coordinate.Longitude, region);
		}
	}
}
