/*
 * Holds one latitude and longitude pair as two settable doubles.
 */
namespace Cyroto.MvxPlugins.Location.Core
{
    public class Coordinate
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
