/*
 * Receives Android's bind callbacks for a RegionManager and sets its Service property. On connect
 * this replays queued alert changes, and after a disconnect later calls queue again.
 */
using Android.Content;
using Android.OS;
using Java.Lang;
using Object = Java.Lang.Object;

namespace Cyroto.MvxPlugins.Location.Droid.Services
{
	public class GeofenceServiceConnection
		: Object, IServiceConnection
	{
		internal RegionManager manager;

		public GeofenceServiceConnection(RegionManager manager)
		{
			this.manager = manager;
		}

		void IServiceConnection.OnServiceConnected(ComponentName name, IBinder service)
		{
			var geofenceServiceBinder = service as GeofenceServiceBinder;
			// A binder of another type is ignored, and the manager stays unbound.
			if (geofenceServiceBinder == null)
			{
				return;
			}
			manager.Service = geofenceServiceBinder.GeofenceService;
		}

		void IServiceConnection.OnServiceDisconnected(ComponentName name)
		{
			manager.Service = null;
		}
	}
}
