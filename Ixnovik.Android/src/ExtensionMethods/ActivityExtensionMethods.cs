/*
 * Activity helpers for the runtime permission model that Android introduced at API level 23.
 */
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Ixnovik.Android.ExtensionMethods
{
	public static class ActivityExtensionMethods
	{
		public static bool IsMarshmallowOrNewer(this Activity activity)
		{
			// 23 is the Marshmallow API level; the permission calls below exist only from that
			// level on.
			return (int)Build.VERSION.SdkInt >= 23;
		}

		public static void GetLocationPermission(this Activity activity)
		{
			// If either location permission is missing, both are requested together under request
			// code 1. The answer comes back to the activity's permission-result callback.
			if (activity.CheckSelfPermission(Manifest.Permission.AccessFineLocation) != Permission.Granted
						|| activity.CheckSelfPermission(Manifest.Permission.AccessCoarseLocation) != Permission.Granted)
			{
				activity.RequestPermissions(new[] { Manifest.Permission.AccessFineLocation, Manifest.Permission.AccessCoarseLocation }, 1);
			}
		}
	}
}
