// Stand-in for MvvmCross 3's Location plugin (Cirrious.MvvmCross.Plugins.Location): the location
// watcher contract and its types; the platform part registers the watcher.
using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;

namespace Cirrious.MvvmCross.Plugins.Location
{
    public enum MvxLocationAccuracy
    {
        Fine,
        Coarse
    }

    public class MvxLocationOptions
    {
        public MvxLocationAccuracy Accuracy { get; set; }
        public TimeSpan TimeBetweenUpdates { get; set; }
    }

    public class MvxCoordinates
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// The library's coordinates also carry altitude and heading values, which this stub leaves
        /// out.
        /// </summary>
        public double? Accuracy { get; set; }
        public double? Speed { get; set; }
    }

    public class MvxGeoLocation
    {
        public MvxGeoLocation()
        {
            Coordinates = new MvxCoordinates();
        }

        public MvxCoordinates Coordinates { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public enum MvxLocationErrorCode
    {
        /// <summary>
        /// This stub has only ServiceUnavailable, while the library's enum also has codes such as
        /// PermissionDenied and Timeout.
        /// </summary>
        ServiceUnavailable
    }

    public class MvxLocationError
    {
        public MvxLocationError(MvxLocationErrorCode code)
        {
            Code = code;
        }

        public MvxLocationErrorCode Code { get; private set; }
    }

    public interface IMvxLocationWatcher
    {
        void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error);
        void Stop();
        bool Started { get; }
    }

    public class PluginLoader : IMvxPluginLoader
    {
        public static readonly PluginLoader Instance = new PluginLoader();

        public void EnsureLoaded()
        {
            Mvx.Resolve<IMvxPluginManager>().EnsurePlatformAdaptionLoaded<PluginLoader>();
        }
    }
}
