// Plays the map on the touch screen, as a person sees it and no more: `show` lists the markers of the map on
// the screen (numbered, with title, snippet, position and colour), its camera and its location dot, and
//   tap marker <n>     taps the info window of the map's marker n.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;

namespace Ixnovik.AndroidHost
{
    partial class Host
    {
        /// <summary>The map on the screen: a map fragment that a view model on the screen holds, attached to the top activity.</summary>
        GoogleMap ScreenMap()
        {
            var top = Top;
            foreach (var viewModel in ScreenViewModels())
                foreach (var property in viewModel.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && (p.PropertyType.IsInterface || typeof(Fragment).IsAssignableFrom(p.PropertyType))))
                {
                    object value;
                    try
                    {
                        value = property.GetValue(viewModel);
                    }
                    catch (TargetInvocationException)
                    {
                        continue;
                    }
                    var fragment = value as MapFragment;
                    if (fragment != null && fragment.Activity != null && fragment.Activity == top)
                        return fragment.Map;
                }
            return null;
        }

        void ShowMap()
        {
            var map = ScreenMap();
            if (map == null)
                return;
            var camera = map.CameraPosition;
            var dot = !map.MyLocationEnabled ? "off" : map.MyLocation == null ? "no fix yet"
                : Position(map.MyLocation.Latitude, map.MyLocation.Longitude);
            Print("map: camera " + Position(camera.Target.Latitude, camera.Target.Longitude)
                + " zoom " + camera.Zoom.ToString("0.0", CultureInfo.InvariantCulture) + ", my location " + dot);
            var markers = map.Markers;
            for (var i = 0; i < markers.Count; i++)
            {
                var marker = markers[i];
                Print("  marker [" + i + "] " + marker.Title + " - " + marker.Snippet
                    + " at " + Position(marker.Position.Latitude, marker.Position.Longitude) + " " + Colour(marker.Icon));
            }
        }

        /// <summary>A tap on the info window of the map's marker n.</summary>
        void TapMarker(string number)
        {
            var map = ScreenMap();
            if (map == null)
            {
                Print("no map on the screen");
                return;
            }
            var markers = map.Markers;
            int index;
            if (!int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) || index < 0 || index >= markers.Count)
            {
                Print("no marker " + number + " on the map");
                return;
            }
            map.PerformInfoWindowClick(markers[index]);
        }

        static string Position(double latitude, double longitude)
        {
            return latitude.ToString("0.00000", CultureInfo.InvariantCulture) + "," + longitude.ToString("0.00000", CultureInfo.InvariantCulture);
        }

        /// <summary>A marker without an icon of its own shows the default one, which is red.</summary>
        static string Colour(BitmapDescriptor icon)
        {
            if (icon == null)
                return "red (default)";
            switch ((int)icon.Hue)
            {
                case (int)BitmapDescriptorFactory.HueRed: return "red";
                case (int)BitmapDescriptorFactory.HueOrange: return "orange";
                case (int)BitmapDescriptorFactory.HueGreen: return "green";
                case (int)BitmapDescriptorFactory.HueBlue: return "blue";
                default: return "hue " + icon.Hue.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
