/*
 * Wraps a Google MapFragment as the cross-platform map. OnCreateView configures the map, applies
 * any initial position, and raises MapCreated. Markers are added on the UI thread and kept in a
 * dictionary keyed by the native marker id, so info window clicks can be routed back to the source
 * IMapMarker. Each camera change raises OnMoveEnd with the center, zoom and a visible radius. The
 * first location fix centres the camera on all markers and the user, unless the map was already
 * positioned by an initial position or an earlier centring.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Java.Interop;
using Cyroto.MvxPlugins.UI.Core.Events;
using Cyroto.MvxPlugins.UI.Core.Maps;
using static Android.Gms.Maps.GoogleMap;

namespace Cyroto.MvxPlugins.UI.Droid.Maps
{
    public class CyrotoMap : MapFragment, ICyrotoMap, IOnInfoWindowClickListener, IOnCameraChangeListener
    {
        public event MoveEndHandler OnMoveEnd;
        public event System.Action MapCreated;
        public bool MyLocationButtonEnabled { get; set; }

        /// <summary>
        /// Stays null until either Initial property is set. Only a value set before OnCreateView
        /// moves the first camera.
        /// </summary>
        LatLng initialPosition;
        public double InitialLatitude
        {
            get => initialPosition == null ? 0 : initialPosition.Latitude;
            set {
                // LatLng is immutable, so the setter rebuilds it and keeps the other coordinate,
                // or 0 if none is set yet. For example, latitude 52 then longitude 13 gives (52,
                // 13).
                initialPosition = new LatLng(value, initialPosition == null ? 0 : initialPosition.Longitude);
            }
        }

        public double InitialLongitude
        {
            get => initialPosition == null ? 0 : initialPosition.Longitude;
            set {
                initialPosition = new LatLng(initialPosition == null ? 0 : initialPosition.Latitude, value);
            }
        }

        /// <summary>
        /// This zoom is used for single points: the initial position, PanTo, and the user's
        /// location when there are no markers.
        /// </summary>
        static int PointDisplayZoom = 15;
        static int MarkersPaddingDp = 32;

        /// <summary>
        /// Keyed by the native Marker.Id. The value pairs the native marker with the IMapMarker it
        /// came from, and CentralizeMarkers reads the coordinates from that IMapMarker.
        /// </summary>
        Dictionary<string, KeyValuePair<Marker, IMapMarker>> markers =
            new Dictionary<string, KeyValuePair<Marker, IMapMarker>>();

        Location currentLocation;
        /// <summary>
        /// Becomes true once the camera has been placed, either at the initial position or after a
        /// posted centring, and then later location fixes stop moving the camera.
        /// </summary>
        bool centralized = false;

        public CyrotoMap()
        {
            MyLocationButtonEnabled = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            // The flag turns on both the location layer and its button, so it must be set before
            // the view is created to have any effect.
            Map.MyLocationEnabled = MyLocationButtonEnabled;
            Map.UiSettings.MyLocationButtonEnabled = MyLocationButtonEnabled;
            Map.UiSettings.MapToolbarEnabled = false;
            Map.SetOnInfoWindowClickListener(this);
            Map.SetOnCameraChangeListener(this);

            // Each fix is stored so that later CentralizeMarkers calls include the user's
            // position, but only fixes before the first centring move the camera.
            Map.MyLocationChange += (object sender, GoogleMap.MyLocationChangeEventArgs e) => {
                this.currentLocation = e.Location;
                if (!centralized)
                    CentralizeMarkers();
            };

            if (initialPosition != null)
            {
                Map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(initialPosition, PointDisplayZoom));
                centralized = true;
            }

            if (MapCreated != null) MapCreated();

            return view;
        }

        void IOnCameraChangeListener.OnCameraChange(CameraPosition position)
        {
            var target = position.Target;
            // The visible region is read from the current projection, so the radius always matches
            // what is on screen.
            var farLeft = Map.Projection.VisibleRegion.FarLeft;

            var center = new Location("center") { Latitude = target.Latitude, Longitude = target.Longitude };
            var edge = new Location("farLeft") { Latitude = farLeft.Latitude, Longitude = farLeft.Longitude };
            // DistanceTo gives metres from the center to the top-left corner of the visible
            // region, so the radius covers the whole view.
            var radiusMeters = edge.DistanceTo(center);

            this.OnMoveEnd?.Invoke(this, new MoveEndArgs(target.Latitude, target.Longitude, position.Zoom, radiusMeters));
        }

        void IOnInfoWindowClickListener.OnInfoWindowClick(Marker m)
        {
            // A click on a marker that is not in the dictionary, for example after ClearMarkers,
            // only logs a warning.
            if (markers.ContainsKey(m.Id))
            {
                var mapMarker = markers[m.Id].Value;
                if (mapMarker.InfoWindowClick != null)
                    mapMarker.InfoWindowClick();
            }
            else
            {
                Mvx.Warning("Unknown marker id {0}", m.Id);
            }
        }

        public void AddMarker(IMapMarker marker)
        {
            this.Activity.RunOnUiThread(async () =>
            {
                var mapMarker = new MapMarker(marker);
                var m = Map.AddMarker(mapMarker.MarkerOptions);
                SetMarkerColor(marker, m);

                // Keying by the native id lets OnInfoWindowClick find the IMapMarker that this
                // native marker was built from.
                markers[m.Id] = new KeyValuePair<Marker, IMapMarker>(m, marker);
            });
        }

        /// <summary>
        /// Blocks the calling thread until the UI thread has added every marker. The parameter
        /// hides the field, so the dictionary is reached through this.markers.
        /// </summary>
        public void AddMarkerRangeSync(IEnumerable<IMapMarker> markers)
        {
            var finished = new ManualResetEvent(false);
            this.Activity.RunOnUiThread(() =>
            {
                foreach (var marker in markers)
                {
                    var mapMarker = new MapMarker(marker);
                    var m = Map.AddMarker(mapMarker.MarkerOptions);
                    SetMarkerColor(marker, m);

                    // An id that is already present is logged and then overwritten, so the
                    // dictionary keeps only the newest pair.
                    if (this.markers.ContainsKey(m.Id))
                        Mvx.Warning("CyrotoMap.AddMarkerRangeSync: marker being replaced");
                    this.markers[m.Id] = new KeyValuePair<Marker, IMapMarker>(m, marker);
                }
                finished.Set();
            });

            finished.WaitOne();
        }

        private static void SetMarkerColor(IMapMarker marker, Marker m)
        {
            // White is drawn with the orange hue. Any other unlisted colour keeps the default
            // marker icon.
            switch (marker.Color)
            {
                case MapMarkerColor.White:
                    {
                        m.SetIcon(BitmapDescriptorFactory.DefaultMarker(BitmapDescriptorFactory.HueOrange));
                        break;
                    }
                case MapMarkerColor.Red:
                    {
                        m.SetIcon(BitmapDescriptorFactory.DefaultMarker(BitmapDescriptorFactory.HueRed));
                        break;
                    }
                case MapMarkerColor.Blue:
                    {
                        m.SetIcon(BitmapDescriptorFactory.DefaultMarker(BitmapDescriptorFactory.HueBlue));
                        break;
                    }
                case MapMarkerColor.Green:
                    {
                        m.SetIcon(BitmapDescriptorFactory.DefaultMarker(BitmapDescriptorFactory.HueGreen));
                        break;
                    }
                default:
                    break;
            }
        }

        public void ClearMarkers()
        {
            this.Activity.RunOnUiThread(async () =>
            {
                // The dictionary and the map are cleared together, so no dictionary entry refers
                // to a marker that is no longer on the map.
                markers.Clear();
                Map.Clear();
            });
        }

        public void PanTo(IMapMarker marker)
        {
            var latlng = new LatLng(marker.Latitude, marker.Longitude);
            Map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(latlng, PointDisplayZoom));
        }

        /// <summary>
        /// Works out the target on the calling thread and posts only the animation to the UI
        /// thread. With no markers it zooms to the user if a location is known and does nothing
        /// otherwise; with markers it fits them all plus the user, with 32 dp of padding.
        /// </summary>
        public void CentralizeMarkers()
        {
            CameraUpdate boundsUpdate = null;

            LatLng currentLatLng = null;
            if (this.currentLocation != null)
            {
                currentLatLng = new LatLng(currentLocation.Latitude, currentLocation.Longitude);
            }

            if (markers.Count == 0)
            {
                if (currentLatLng != null)
                {
                    boundsUpdate = CameraUpdateFactory.NewLatLngZoom(currentLatLng, PointDisplayZoom);
                }
            }
            else
            {
                var builder = new LatLngBounds.Builder();
                foreach (var i in this.markers.Values)
                {
                    var marker = i.Value;
                    builder.Include(new LatLng(marker.Latitude, marker.Longitude));
                }
                if (currentLatLng != null)
                {
                    builder.Include(currentLatLng);
                }

                try
                {
                    boundsUpdate = CameraUpdateFactory.NewLatLngBounds(builder.Build(), DpToPx(MarkersPaddingDp));
                }
                catch (Exception ex)
                {
                    // A failure while building the bounds is logged and leaves the camera where it
                    // is, instead of throwing.
                    Mvx.Warning("CyrotoMap.Droid: No points included in LatLngBounds - "+ex.ToString());
                }
            }

            if (boundsUpdate != null)
            {
                this.Activity.RunOnUiThread(() =>
                {
                    // Any running animation is stopped before the new one starts, so centring
                    // calls that follow each other quickly do not overlap.
                    Map.StopAnimation();
                    Map.AnimateCamera(boundsUpdate);
                });
                centralized = true;
            }
        }

        public int DpToPx(int dp)
        {
            var displayMetrics = Activity.Resources.DisplayMetrics;
            // Scales by the screen's horizontal dpi over the default density of 160: with Xdpi
            // 320, 32 dp becomes 64 px.
            return (int)Math.Round(dp * (displayMetrics.Xdpi / (int)Android.Util.DisplayMetricsDensity.Default));
        }
    }

    /// <summary>
    /// Turns an IMapMarker into MarkerOptions with its position, title and snippet, ready for
    /// GoogleMap.AddMarker.
    /// </summary>
    public class MapMarker
    {
        LatLng latLng;

        public MapMarker(IMapMarker marker)
        {
            Marker = marker;
            latLng = new LatLng(marker.Latitude, marker.Longitude);

            markerOptions.SetPosition(latLng);
            markerOptions.SetTitle(marker.Title);
            markerOptions.SetSnippet(marker.Snippet);
        }

        public IMapMarker Marker { get; internal set; }

        MarkerOptions markerOptions = new MarkerOptions();
        public MarkerOptions MarkerOptions { get { return markerOptions; } }
    }
}
