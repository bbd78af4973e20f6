// Stands in for Google Play Services (Android.Gms.Common, .Location, .Maps): available on this device; the
// geofencing API watches the geofences added and, when the device location is set, sends the transitions
// through their pending intents; the map keeps its markers and camera and computes its visible region, and
// its my-location layer, while on and its fragment resumed, follows the device location.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace Android.Gms.Common
{
    /// <summary>
    /// Imitates Google Play Services with no service behind it. Availability is whatever a host
    /// sets, and clients connect at once. Geofences are checked each time
    /// LocationServices.DeviceLocation is set, and enter or exit intents go out through their
    /// pending intents. Maps draw nothing: GoogleMap keeps markers and a camera, and while its
    /// MapFragment is resumed and its my-location layer is on, it gets each device location.
    /// </summary>
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public static class GooglePlayServicesUtil
    {
        /// <summary>Whether Play Services are on the device played; a host may say they are not.</summary>
        public static int Availability { get; set; } = ConnectionResult.Success;

        public static int IsGooglePlayServicesAvailable(Context context)
        {
            // Returns whatever a host last set in Availability, where the real call inspects the
            // device's installed services.
            return Availability;
        }

        public static Dialog GetErrorDialog(int errorCode, Activity activity, int requestCode)
        {
            // Always builds a plain alert naming the code, whereas the real call gives null for
            // codes the user cannot resolve, Success among them.
            return new AlertDialog.Builder(activity).SetMessage("Google Play services error " + errorCode).Create();
        }
    }
}

namespace Android.Gms.Common.Apis
{
    public sealed class Api : Java.Lang.Object
    {
        internal Api(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public interface IPendingResult : Android.Runtime.IJavaObject
    {
    }

    public interface IGoogleApiClient : Android.Runtime.IJavaObject
    {
        bool IsConnected { get; }
        void Connect();
        void BlockingConnect();
        void Disconnect();
    }

    public class GoogleApiClientBuilder : Java.Lang.Object
    {
        readonly List<Api> apis = new List<Api>();

        public GoogleApiClientBuilder(Context context)
        {
        }

        public GoogleApiClientBuilder AddApi(Api api)
        {
            apis.Add(api);
            return this;
        }

        public IGoogleApiClient Build()
        {
            return new Client(apis.ToArray());
        }

        sealed class Client : Java.Lang.Object, IGoogleApiClient
        {
            internal Client(Api[] apis)
            {
                Apis = apis;
            }

            public Api[] Apis { get; private set; }
            public bool IsConnected { get; private set; }
            /// <summary>
            /// Connecting here is immediate and fires no connection callbacks, unlike the real
            /// client, which connects asynchronously.
            /// </summary>
            public void Connect() { IsConnected = true; }
            public void BlockingConnect() { IsConnected = true; }
            public void Disconnect() { IsConnected = false; }
        }
    }
}

namespace Android.Gms.Location
{
    using Android.Gms.Common.Apis;

    public interface IGeofence : Android.Runtime.IJavaObject
    {
        string RequestId { get; }
    }

    public static class Geofence
    {
        public const int GeofenceTransitionEnter = 1;
        public const int GeofenceTransitionExit = 2;
    }

    public class GeofenceBuilder : Java.Lang.Object
    {
        readonly CircularGeofence geofence = new CircularGeofence();

        public GeofenceBuilder SetRequestId(string requestId) { geofence.RequestId = requestId; return this; }

        public GeofenceBuilder SetCircularRegion(double latitude, double longitude, float radius)
        {
            geofence.Latitude = latitude;
            geofence.Longitude = longitude;
            geofence.Radius = radius;
            return this;
        }

        public GeofenceBuilder SetExpirationDuration(long durationMillis) { geofence.ExpirationDuration = durationMillis; return this; }
        public GeofenceBuilder SetTransitionTypes(int transitionTypes) { geofence.TransitionTypes = transitionTypes; return this; }

        public IGeofence Build()
        {
            // Only a missing request id is rejected here; the real builder also throws for a
            // geofence with no region, transition types or expiration set.
            if (geofence.RequestId == null)
            {
                throw new Java.Lang.IllegalArgumentException("Request ID not set.");
            }
            return geofence.Copy();
        }
    }

    internal sealed class CircularGeofence : Java.Lang.Object, IGeofence
    {
        public string RequestId { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Radius { get; set; }
        /// <summary>
        /// Stored but never read, so geofences here never expire, unlike the real API, which drops
        /// a geofence once this duration runs out.
        /// </summary>
        public long ExpirationDuration { get; set; }
        public int TransitionTypes { get; set; }
        public CircularGeofence Copy() { return (CircularGeofence)MemberwiseClone(); }
    }

    public sealed class GeofencingRequest : Java.Lang.Object
    {
        public const int InitialTriggerEnter = 1;
        public const int InitialTriggerExit = 2;

        GeofencingRequest()
        {
        }

        public int InitialTrigger { get; private set; }
        public IList<IGeofence> Geofences { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly List<IGeofence> geofences = new List<IGeofence>();
            int initialTrigger = InitialTriggerEnter | InitialTriggerExit;

            public Builder AddGeofence(IGeofence geofence) { geofences.Add(geofence); return this; }
            public Builder SetInitialTrigger(int trigger) { initialTrigger = trigger; return this; }

            public GeofencingRequest Build()
            {
                // An empty list is accepted here, while the real builder throws when no geofence
                // was added.
                return new GeofencingRequest { InitialTrigger = initialTrigger, Geofences = geofences.ToList() };
            }
        }
    }

    public interface IGeofencingApi : Android.Runtime.IJavaObject
    {
        IPendingResult AddGeofences(IGoogleApiClient client, GeofencingRequest request, PendingIntent pendingIntent);
        IPendingResult RemoveGeofences(IGoogleApiClient client, IList<string> geofenceRequestIds);
    }

    public static class LocationServices
    {
        static readonly GeofencingApi geofencing = new GeofencingApi();

        public static readonly Api Api = new Api("LocationServices.API");

        public static IGeofencingApi GeofencingApi { get { return geofencing; } }

        /// <summary>Where the device is: setting it sends the geofence transitions that the move makes and moves the maps' location dot.</summary>
        public static Android.Locations.Location DeviceLocation
        {
            get { return geofencing.Location; }
            set
            {
                geofencing.Move(value);
                Android.Gms.Maps.GoogleMap.DeviceMoved(value);
            }
        }
    }

    internal sealed class GeofencingApi : Java.Lang.Object, IGeofencingApi
    {
        sealed class Watched
        {
            public CircularGeofence Geofence;
            public PendingIntent Intent;
            public int InitialTrigger;
            public bool? Inside;
        }

        readonly List<Watched> watched = new List<Watched>();

        public Android.Locations.Location Location { get; private set; }

        public IPendingResult AddGeofences(IGoogleApiClient client, GeofencingRequest request, PendingIntent pendingIntent)
        {
            var added = new List<Watched>();
            lock (watched)
            {
                foreach (var g in request.Geofences.Cast<CircularGeofence>())
                {
                    watched.RemoveAll(w => w.Geofence.RequestId == g.RequestId);
                    var w = new Watched { Geofence = g, Intent = pendingIntent, InitialTrigger = request.InitialTrigger };
                    watched.Add(w);
                    added.Add(w);
                }
            }
            if (Location != null)
            {
                foreach (var w in added)
                {
                    var inside = IsInside(w.Geofence, Location);
                    w.Inside = inside;
                    var initial = inside ? GeofencingRequest.InitialTriggerEnter : GeofencingRequest.InitialTriggerExit;
                    if ((request.InitialTrigger & initial) != 0)
                    {
                        Send(w, inside ? Geofence.GeofenceTransitionEnter : Geofence.GeofenceTransitionExit, Location);
                    }
                }
            }
            // Returns null where the real API returns a pending result, so no status or callback
            // comes back from this stub.
            return null;
        }

        public IPendingResult RemoveGeofences(IGoogleApiClient client, IList<string> geofenceRequestIds)
        {
            lock (watched)
            {
                watched.RemoveAll(w => geofenceRequestIds.Contains(w.Geofence.RequestId));
            }
            return null;
        }

        internal void Move(Android.Locations.Location location)
        {
            Location = location;
            List<Watched> all;
            lock (watched)
            {
                all = watched.ToList();
            }
            foreach (var w in all)
            {
                var inside = IsInside(w.Geofence, location);
                var was = w.Inside;
                w.Inside = inside;
                // The first position known after adding it is the initial trigger's.
                if (!was.HasValue && (w.InitialTrigger & (inside ? GeofencingRequest.InitialTriggerEnter : GeofencingRequest.InitialTriggerExit)) != 0)
                {
                    Send(w, inside ? Geofence.GeofenceTransitionEnter : Geofence.GeofenceTransitionExit, location);
                }
                else if (was.HasValue && was.Value != inside)
                {
                    var transition = inside ? Geofence.GeofenceTransitionEnter : Geofence.GeofenceTransitionExit;
                    if ((w.Geofence.TransitionTypes & transition) != 0)
                    {
                        Send(w, transition, location);
                    }
                }
            }
        }

        static bool IsInside(CircularGeofence g, Android.Locations.Location l)
        {
            var results = new float[1];
            Android.Locations.Location.DistanceBetween(g.Latitude, g.Longitude, l.Latitude, l.Longitude, results);
            return results[0] <= g.Radius;
        }

        static void Send(Watched w, int transition, Android.Locations.Location location)
        {
            var intent = new Intent(w.Intent.Intent);
            intent.PutExtra(GeofencingEvent.ExtraTransition, transition);
            intent.PutExtra(GeofencingEvent.ExtraIds, w.Geofence.RequestId);
            intent.PutExtra(GeofencingEvent.ExtraLocation, location);
            w.Intent.Send(intent);
        }
    }

    public sealed class GeofencingEvent : Java.Lang.Object
    {
        internal const string ExtraTransition = "com.google.android.location.intent.extra.transition";
        internal const string ExtraIds = "com.google.android.location.intent.extra.geofence_list";
        internal const string ExtraLocation = "com.google.android.location.intent.extra.triggering_location";

        GeofencingEvent()
        {
        }

        public bool HasError { get; private set; }
        public int GeofenceTransition { get; private set; }
        public IList<IGeofence> TriggeringGeofences { get; private set; }
        public Android.Locations.Location TriggeringLocation { get; private set; }

        /// <summary>The event carried by an intent that the geofencing API sent; one without it is an error.</summary>
        public static GeofencingEvent FromIntent(Intent intent)
        {
            var extras = intent.Extras;
            if (extras == null || !extras.ContainsKey(ExtraTransition))
            {
                return new GeofencingEvent { HasError = true, TriggeringGeofences = new List<IGeofence>() };
            }
            return new GeofencingEvent
            {
                GeofenceTransition = extras.GetInt(ExtraTransition),
                TriggeringGeofences = extras.GetString(ExtraIds).Split(',').Select(id => (IGeofence)new CircularGeofence { RequestId = id }).ToList(),
                TriggeringLocation = extras.Get(ExtraLocation) as Android.Locations.Location
            };
        }
    }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal Func<GoogleMap, CameraPosition> Apply;
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom)
        {
            return new CameraUpdate { Apply = map => new CameraPosition(new LatLng(latLng.Latitude, latLng.Longitude), zoom) };
        }

        /// <summary>Centres the bounds and takes the largest zoom at which they fit the screen less the padding.</summary>
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding)
        {
            return new CameraUpdate
            {
                Apply = map =>
                {
                    var screen = Android.Util.DisplayMetrics.Device;
                    var w = Math.Max(1, screen.WidthPixels - 2 * padding);
                    var h = Math.Max(1, screen.HeightPixels - 2 * padding);
                    var lonSpan = Math.Max(1e-9, bounds.Northeast.Longitude - bounds.Southwest.Longitude);
                    var latSpan = Math.Max(1e-9, bounds.Northeast.Latitude - bounds.Southwest.Latitude);
                    // The size comes from the whole screen's DisplayMetrics rather than the map
                    // view's laid-out size, and the zoom is clamped to 2 through 21.
                    var zoom = Math.Min(Math.Log(w * 360.0 / (256 * lonSpan), 2), Math.Log(h * 180.0 / (256 * latSpan), 2));
                    return new CameraPosition(bounds.Center, (float)Math.Max(2, Math.Min(21, zoom)));
                }
            };
        }
    }

    public class UiSettings : Java.Lang.Object
    {
        public bool MyLocationButtonEnabled { get; set; }
        public bool MapToolbarEnabled { get; set; }
    }

    public class Projection : Java.Lang.Object
    {
        readonly GoogleMap map;

        internal Projection(GoogleMap map)
        {
            this.map = map;
        }

        /// <summary>The screen's corners at the camera's zoom (Web Mercator: 256 px per 360° at zoom 0).</summary>
        public VisibleRegion VisibleRegion
        {
            get
            {
                var camera = map.CameraPosition;
                var screen = Android.Util.DisplayMetrics.Device;
                // One degrees-per-pixel figure is used for both axes, so latitude ignores the
                // Mercator stretch, and there is no tilt or bearing; the real projection accounts
                // for these.
                var degPerPx = 360.0 / (256 * Math.Pow(2, camera.Zoom));
                var halfW = screen.WidthPixels / 2.0 * degPerPx;
                var halfH = screen.HeightPixels / 2.0 * degPerPx;
                var c = camera.Target;
                return new VisibleRegion(
                    new LatLng(c.Latitude - halfH, c.Longitude - halfW),
                    new LatLng(c.Latitude - halfH, c.Longitude + halfW),
                    new LatLng(c.Latitude + halfH, c.Longitude - halfW),
                    new LatLng(c.Latitude + halfH, c.Longitude + halfW));
            }
        }
    }

    /// <summary>A map that keeps its markers and camera; nothing is drawn.</summary>
    public class GoogleMap : Java.Lang.Object
    {
        static readonly List<GoogleMap> shown = new List<GoogleMap>();
        readonly List<Marker> markers = new List<Marker>();
        IOnCameraChangeListener cameraListener;
        IOnInfoWindowClickListener infoWindowListener;
        int nextId;

        public GoogleMap()
        {
            CameraPosition = new CameraPosition(new LatLng(0, 0), 2);
        }

        public event EventHandler<MyLocationChangeEventArgs> MyLocationChange;

        /// <summary>
        /// Only a flag in this stub, needing no location permission, unlike the real map, which
        /// throws SecurityException when the permission is missing.
        /// </summary>
        public bool MyLocationEnabled { get; set; }
        /// <summary>The location dot: the last fix the my-location layer had.</summary>
        public Android.Locations.Location MyLocation { get; private set; }
        public UiSettings UiSettings { get; } = new UiSettings();
        public Projection Projection { get { return new Projection(this); } }
        public CameraPosition CameraPosition { get; private set; }
        public IList<Marker> Markers { get { lock (markers) { return markers.ToList(); } } }

        public Marker AddMarker(MarkerOptions options)
        {
            lock (markers)
            {
                var marker = new Marker("m" + nextId++, options);
                markers.Add(marker);
                return marker;
            }
        }

        public void Clear()
        {
            lock (markers)
            {
                markers.Clear();
            }
        }

        public void MoveCamera(CameraUpdate update)
        {
            CameraPosition = update.Apply(this);
            var l = cameraListener;
            if (l != null)
            {
                l.OnCameraChange(CameraPosition);
            }
        }

        /// <summary>
        /// Jumps at once and notifies the listener immediately, where the real map animates over
        /// time; StopAnimation accordingly does nothing.
        /// </summary>
        public void AnimateCamera(CameraUpdate update) { MoveCamera(update); }
        public void StopAnimation() { }

        public void SetOnCameraChangeListener(IOnCameraChangeListener listener) { cameraListener = listener; }
        public void SetOnInfoWindowClickListener(IOnInfoWindowClickListener listener) { infoWindowListener = listener; }

        /// <summary>A tap on a marker's info window.</summary>
        public void PerformInfoWindowClick(Marker marker)
        {
            var l = infoWindowListener;
            if (l != null)
            {
                l.OnInfoWindowClick(marker);
            }
        }

        /// <summary>A fix of the device's location, when MyLocationEnabled.</summary>
        public void PerformMyLocationChange(Android.Locations.Location location)
        {
            if (!MyLocationEnabled)
            {
                return;
            }
            MyLocation = location;
            var changed = MyLocationChange;
            if (changed != null)
            {
                changed(this, new MyLocationChangeEventArgs(location));
            }
        }

        /// <summary>While its fragment is resumed the map gets the device's fixes, the known one first.</summary>
        internal void SetShown(bool isShown)
        {
            lock (shown)
            {
                shown.Remove(this);
                if (isShown)
                {
                    shown.Add(this);
                }
            }
            var location = Android.Gms.Location.LocationServices.DeviceLocation;
            if (isShown && location != null)
            {
                PerformMyLocationChange(location);
            }
        }

        internal static void DeviceMoved(Android.Locations.Location location)
        {
            List<GoogleMap> maps;
            lock (shown)
            {
                maps = shown.ToList();
            }
            foreach (var map in maps)
            {
                map.PerformMyLocationChange(location);
            }
        }

        public interface IOnCameraChangeListener : Android.Runtime.IJavaObject
        {
            void OnCameraChange(CameraPosition position);
        }

        public interface IOnInfoWindowClickListener : Android.Runtime.IJavaObject
        {
            void OnInfoWindowClick(Marker marker);
        }

        public class MyLocationChangeEventArgs : EventArgs
        {
            public MyLocationChangeEventArgs(Android.Locations.Location location)
            {
                Location = location;
            }

            public Android.Locations.Location Location { get; private set; }
        }
    }

    public class MapFragment : Fragment
    {
        readonly GoogleMap map = new GoogleMap();

        /// <summary>
        /// The map exists from the fragment's construction, whereas the real fragment gives no map
        /// until its view has been created.
        /// </summary>
        public GoogleMap Map { get { return map; } }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // An empty layout stands in for the map view, which the real fragment inflates and
            // renders.
            return new Android.Widget.FrameLayout(Activity);
        }

        public override void OnResume()
        {
            base.OnResume();
            map.SetShown(true);
        }

        public override void OnPause()
        {
            map.SetShown(false);
            base.OnPause();
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        /// <summary>
        /// Values are stored as given, while the real LatLng clamps latitude to -90..90 and wraps
        /// longitude into -180..180.
        /// </summary>
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
    }

    public class LatLngBounds : Java.Lang.Object
    {
        internal LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; private set; }
        public LatLng Northeast { get; private set; }
        public LatLng Center { get { return new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, (Southwest.Longitude + Northeast.Longitude) / 2); } }

        public class Builder : Java.Lang.Object
        {
            readonly List<LatLng> points = new List<LatLng>();

            public Builder Include(LatLng point)
            {
                points.Add(point);
                return this;
            }

            public LatLngBounds Build()
            {
                if (points.Count == 0)
                {
                    throw new Java.Lang.IllegalStateException("no included points");
                }
                // Takes plain minimum and maximum longitudes, so points on both sides of the 180°
                // meridian give bounds spanning the long way round; the real builder picks the
                // narrower span.
                return new LatLngBounds(
                    new LatLng(points.Min(p => p.Latitude), points.Min(p => p.Longitude)),
                    new LatLng(points.Max(p => p.Latitude), points.Max(p => p.Longitude)));
            }
        }
    }

    public class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; private set; }
        public float Zoom { get; private set; }
    }

    public class VisibleRegion : Java.Lang.Object
    {
        public VisibleRegion(LatLng nearLeft, LatLng nearRight, LatLng farLeft, LatLng farRight)
        {
            NearLeft = nearLeft;
            NearRight = nearRight;
            FarLeft = farLeft;
            FarRight = farRight;
        }

        public LatLng NearLeft { get; private set; }
        public LatLng NearRight { get; private set; }
        public LatLng FarLeft { get; private set; }
        public LatLng FarRight { get; private set; }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(float hue)
        {
            Hue = hue;
        }

        public float Hue { get; private set; }
    }

    public static class BitmapDescriptorFactory
    {
        public const float HueRed = 0f;
        public const float HueOrange = 30f;
        public const float HueGreen = 120f;
        public const float HueBlue = 240f;

        public static BitmapDescriptor DefaultMarker(float hue)
        {
            return new BitmapDescriptor(hue);
        }
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }

        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
    }

    public class Marker : Java.Lang.Object
    {
        internal Marker(string id, MarkerOptions options)
        {
            Id = id;
            Position = options.Position;
            Title = options.Title;
            Snippet = options.Snippet;
        }

        public string Id { get; private set; }
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public BitmapDescriptor Icon { get; private set; }

        public void SetIcon(BitmapDescriptor icon) { Icon = icon; }
    }
}
