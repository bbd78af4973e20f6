/*
 * Compares a device GPS fix with a stored address or visit location and rates it Near, Far or
 * Uncertain against a distance threshold. Both comparisons convert the MvvmCross fix to the app's
 * Location type first. When an accuracy is unknown, or the fix is less precise than the threshold,
 * the answer is Uncertain instead of a distance result.
 */
using Cirrious.MvvmCross.Plugins.Location;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Cirrious.CrossCore;
using System.Linq;

namespace Ixnovik.Core
{
    /// <summary>
    /// This class contains various helper functions for GPS.
    /// </summary>
    public static class LocationHelper
    {
        const double ACCURACY_DIVISOR_FACTOR = 4.0;

        /// <summary>
        /// Converts the MvxGeoLocation to its own Ixnovik.Core.DataModel.Location.
        /// </summary>
        public static Ixnovik.Core.DataModel.Location ConvertMvxGeoLocation(MvxGeoLocation mvxGeoLocation)
        {
            // Coordinates.Accuracy must have a value, because reading .Value on an empty nullable
            // throws InvalidOperationException.
            return new Ixnovik.Core.DataModel.Location()
            {
                Latitude = mvxGeoLocation.Coordinates.Latitude,
                Longitude = mvxGeoLocation.Coordinates.Longitude,
                Accuracy = mvxGeoLocation.Coordinates.Accuracy.Value
            };

        }

        /// <summary>
        /// Gives information about the distance between current location and an address.
        /// </summary>
        public static DistanceResult AddressNearLocation(MvxGeoLocation location, DataModel.Address address, int nearDistance)
        {
            Ixnovik.Core.DataModel.Location convertedLocation = ConvertMvxGeoLocation(location);

            // Only the most recent location of the address is used. An address with no locations
            // gives null, and the result is Uncertain.
            var addressLocation = address.Locations.Count == 0 ? null : address.Locations.Last();

            // A negative accuracy means unknown. A fix whose accuracy radius is larger than
            // nearDistance cannot settle the question, so both cases give Uncertain.
            if (addressLocation == null
                || convertedLocation.Accuracy < 0
                || addressLocation.Accuracy < 0
                || convertedLocation.Accuracy > nearDistance)
            {
                return DistanceResult.Uncertain;
            }

            // The comparison is strict. With nearDistance 100 and accuracy 20, a distance of 80
            // gives Near and a distance of 100 gives Far.
            return (convertedLocation.DistanceTo(addressLocation) < nearDistance) ? DistanceResult.Near : DistanceResult.Far;
        }

       
        /// <summary>
        /// Gives information about the distance between current location and a visit.
        /// </summary>
        public static DistanceResult VisitNearLocation(MvxGeoLocation location, DataModel.Visit visit, int nearDistance)
        {
            var convertedLocation = ConvertMvxGeoLocation(location);
            // The visit is compared through its start coordinates and start accuracy.
            Ixnovik.Core.DataModel.Location visitLocation = new DataModel.Location
            {
                Latitude = visit.StartLatitude, Longitude = visit.StartLongitude, Accuracy = visit.StartAccuracy
            };

            if (convertedLocation.Accuracy < 0 || visitLocation.Accuracy < 0 || convertedLocation.Accuracy > nearDistance)
            {
                return DistanceResult.Uncertain;
            }

            return (convertedLocation.DistanceTo(visitLocation) < nearDistance) ? DistanceResult.Near : DistanceResult.Far;
        }
    }
}
