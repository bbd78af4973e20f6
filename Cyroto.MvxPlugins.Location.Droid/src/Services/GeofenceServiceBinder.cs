/*
 * Binder returned from OnBind that gives bound clients the running GeofenceIntentService instance
 * directly.
 */
using Android.OS;

namespace Cyroto.MvxPlugins.Location.Droid.Services
{
	public class GeofenceServiceBinder : Binder
	{
		public GeofenceIntentService GeofenceService { get; private set; }

		public GeofenceServiceBinder(GeofenceIntentService service)
		{
			GeofenceService = service;
		}
	}
}
