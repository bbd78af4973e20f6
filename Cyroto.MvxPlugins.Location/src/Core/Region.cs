namespace Cyroto.MvxPlugins.Location.Core
{
    /// <summary>
    /// A circular area: its centre in degrees and its radius in metres.
    /// </summary>
    public class Region
    {
        public Region(double latitude, double longitude, int radius)
        {
            Latitude = latitude;
            Longitude = longitude;
            Radius = radius;
        }

        public double Latitude { get; private set; }

        public double Longitude { get; private set; }

        public int Radius { get; private set; }
    }
}
