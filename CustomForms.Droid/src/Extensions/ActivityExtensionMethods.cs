/*
 * Runtime-permission helpers for activities that treat devices below Android 6.0 (API 23) as
 * already holding every permission.
 */
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace CustomForms.Droid.Extensions
{
    public static class ActivityExtensionMethods
    {
        public static bool IsMarshmallowOrNewer(this Activity activity)
        {
            return Build.VERSION.SdkInt >= BuildVersionCodes.M;
        }
        
        /// <summary>
        /// Asks for both location permissions; whether a request was needed is discarded.
        /// </summary>
        public static void GetLocationPermission(this Activity activity)
        {
            activity.NeedRequestAppPermissions(Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessCoarseLocation);
        }
        
        public static bool HasPermission(this Activity activity, string permission)
        {
            return activity.IsMarshmallowOrNewer() == false || activity.CheckSelfPermission(permission) == Permission.Granted;
        }
        
        /// <summary>
        /// Returns true when any listed permission is missing, after asking for all listed ones,
        /// granted or not, under request code 1. The answer comes back through the activity's
        /// permission result callback.
        /// </summary>
        public static bool NeedRequestAppPermissions(this Activity activity, params string[] permissions)
        {
            if (!activity.IsMarshmallowOrNewer())
                return false;
            
            var needed = permissions.Where(perm => activity.CheckSelfPermission(perm) != Permission.Granted).ToArray();

            if (needed.Count() > 0)
            {
                activity.RequestPermissions(permissions, 1);
                return true;
            }

            return false;
        }
    }
}
