using System;

namespace Cyroto.MvxPlugins.UI.Core.Maps
{
    /// <summary>
    /// Describes one map marker: its position, its text, its colour and two click callbacks.
    /// </summary>
    public interface IMapMarker
    {
        Action InfoWindowClick { get; set; }
        Action OnClick { get; set; }
        double Latitude { get; set; }
        double Longitude { get; set; }
        string Title { get; set; }
        string Snippet { get; set; }
        MapMarkerColor Color { get; set; }
    }
}
