// Stands in for the Android parts of MvvmCross 3's Location and DownloadCache plugins
// (Cirrious.MvvmCross.Plugins.Location.Droid, Cirrious.MvvmCross.Plugins.DownloadCache.Droid): the
// location watcher on Android's LocationManager, and the file downloader writing into the file store.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Locations;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid;
using Cirrious.CrossCore.Exceptions;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.Plugins.DownloadCache;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Location;
using AndroidLocation = Android.Locations.Location;

namespace Cirrious.MvvmCross.Plugins.Location.Droid
{
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            Mvx.RegisterSingleton<IMvxLocationWatcher>(new MvxAndroidLocationWatcher());
        }
    }

    /// <summary>
    /// Asks the GPS provider (fine accuracy) or the network provider (coarse) for fixes and hands
    /// each one on; a provider that is or goes off is reported as an error.
    /// </summary>
    public class MvxAndroidLocationWatcher : Java.Lang.Object, IMvxLocationWatcher, ILocationListener
    {
        readonly object locker = new object();
        LocationManager locationManager;
        Action<MvxGeoLocation> success;
        Action<MvxLocationError> error;

        public bool Started { get; private set; }

        public void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error)
        {
            lock (locker)
            {
                if (Started)
                    throw new MvxException("You cannot start the MvxLocation service more than once");
                this.success = success;
                this.error = error;
                var context = Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext;
                locationManager = (LocationManager)context.GetSystemService(Context.LocationService);
                var provider = options.Accuracy == MvxLocationAccuracy.Fine ? LocationManager.GpsProvider : LocationManager.NetworkProvider;
                if (!locationManager.IsProviderEnabled(provider))
                {
                    error(new MvxLocationError(MvxLocationErrorCode.ServiceUnavailable));
                    return;
                }
                locationManager.RequestLocationUpdates(provider, (long)options.TimeBetweenUpdates.TotalMilliseconds, 0, this);
                Started = true;
            }
        }

        public void Stop()
        {
            lock (locker)
            {
                if (!Started)
                    return;
                locationManager.RemoveUpdates(this);
                Started = false;
            }
        }

        public void OnLocationChanged(AndroidLocation location)
        {
            var position = new MvxGeoLocation();
            position.Coordinates.Latitude = location.Latitude;
            position.Coordinates.Longitude = location.Longitude;
            position.Coordinates.Accuracy = location.Accuracy;
            position.Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(location.Time);
            var handler = success;
            if (handler != null)
                handler(position);
        }

        public void OnProviderDisabled(string provider)
        {
            var handler = error;
            if (handler != null)
                handler(new MvxLocationError(MvxLocationErrorCode.ServiceUnavailable));
        }

        public void OnProviderEnabled(string provider)
        {
        }
    }
}

namespace Cirrious.MvvmCross.Plugins.DownloadCache.Droid
{
    public class Plugin : IMvxPlugin
    {
        public void Load()
        {
            Mvx.RegisterSingleton<IMvxHttpFileDownloader>(new MvxHttpFileDownloader());
        }
    }

    /// <summary>
    /// Fetches the url on a worker thread and writes the body to the file store's path.
    /// </summary>
    public class MvxHttpFileDownloader : IMvxHttpFileDownloader
    {
        static readonly HttpClient Client = new HttpClient();

        public void RequestDownload(string url, string downloadPath, Action success, Action<Exception> error)
        {
            // Each request starts its own download at once in this stub, with no queue or cap on
            // concurrent downloads as MvvmCross keeps, and success or error is called on the
            // worker thread.
            Task.Run(async () =>
            {
                try
                {
                    var bytes = await Client.GetByteArrayAsync(url);
                    var path = Mvx.Resolve<IMvxFileStore>().NativePath(downloadPath);
                    System.IO.File.WriteAllBytes(path, bytes);
                    success();
                }
                catch (Exception e)
                {
                    error(e);
                }
            });
        }
    }
}
