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
		public GeofenceIntentService Service { get; set; }
		internal Context context = Application.Context;
		/// <summary>
		/// Binding completes asynchronously, so Service stays unset until GeofenceServiceConnection
		/// receives the binder; AddProximityAlert and RemoveProximityAlert rely on that callback
		/// having run.
		/// </summary>
		public RegionManager()
		{
			var gfservice = new Intent(context, typeof(GeofenceIntentService));
			context.BindService(gfservice, new GeofenceServiceConnection(this), Bind.AutoCreate);
		}

		public void AddProximityAlert(RegionRadar radar)
		{
			Service.AddGeofence(radar);
		}

		public void RemoveProximityAlert(RegionRadar radar)
		{
			Service.RemoveGeofence(radar);
		}

		public bool IsInPerimeter(double latitude, double longitude, Region region)
		{
			var location = new Android.Locations.Location("loc1");
			location.Latitude = latitude;
			location.Longitude = longitude;

			var regionlocation = new Android.Locations.Location("loc2");
			regionlocation.Latitude = region.Latitude;
			regionlocation.Longitude = region.Longitude;

			// DistanceTo returns meters, so Radius is taken as meters.
			var distance = location.DistanceTo(regionlocation);

			// The comparison is strict, so a point exactly on the radius counts as outside.
			return (distance < region.Radius);
		}

		public bool IsInPerimeter(Coordinate coordinate, Region region)
		{
			return IsInPerimeter(coordinate.Latitude, coordinate.Longitude, region);
		}
	}
}
