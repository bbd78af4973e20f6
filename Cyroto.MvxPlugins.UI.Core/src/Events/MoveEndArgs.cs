/*
 * Event data raised when a map finishes moving: the new centre, zoom and radius.
 */
using System;

namespace Cyroto.MvxPlugins.UI.Core.Events
{
    public class MoveEndArgs : EventArgs
    {
        public double LatitudeCenter { get; private set; }
        public double LongitudeCenter { get; private set; }
        public double Radius { get; private set; }

        public float Zoom { get; private set; }

        /// <summary>
        /// The arguments run latitude, longitude, zoom, radius, so zoom comes before radius.
        /// </summary>
        public MoveEndArgs(double latitude, double longitude, float zoom, double radius)
        {
            LatitudeCenter = latitude;
            LongitudeCenter = longitude;
            Zoom = zoom;
            Radius = radius;
        }
    }
}
