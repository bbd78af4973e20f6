/*
 * Platform-neutral map surface: markers, camera movement, and creation and move-end events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyroto.MvxPlugins.UI.Core.Events;

namespace Cyroto.MvxPlugins.UI.Core.Maps
{
    public interface ICyrotoMap
    {
        bool MyLocationButtonEnabled { get; set; }
        event Action MapCreated;
        event MoveEndHandler OnMoveEnd;
        double InitialLatitude { get; set; }
        double InitialLongitude { get; set; }
        void AddMarker(IMapMarker marker);
        /// <summary>
        /// Takes a sequence of markers to add together, in contrast to AddMarker's single one.
        /// </summary>
        void AddMarkerRangeSync(IEnumerable<IMapMarker> marker);
        void ClearMarkers();
        void PanTo(IMapMarker marker);
        void CentralizeMarkers();
    }
}
