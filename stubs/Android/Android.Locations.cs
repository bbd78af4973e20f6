// Stands in for Android.Locations (Mono.Android): a location fix and the distance between two points on the WGS84 ellipsoid.
using System;

namespace Android.Locations
{
    public class Location : Java.Lang.Object, Android.OS.IParcelable
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public Location(Location l)
        {
            Provider = l.Provider;
            Latitude = l.Latitude;
            Longitude = l.Longitude;
            Accuracy = l.Accuracy;
            Time = l.Time;
        }

        public string Provider { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Accuracy { get; set; }

        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public long Time { get; set; }

        public float DistanceTo(Location dest)
        {
            var results = new float[1];
            DistanceBetween(Latitude, Longitude, dest.Latitude, dest.Longitude, results);
            return results[0];
        }

        /// <summary>
        /// The distance in meters (results[0]) and, when there is room, the initial and final bearings in degrees,
        /// by Vincenty's inverse formula on the WGS84 ellipsoid, as Android computes it.
        /// </summary>
        public static void DistanceBetween(double startLatitude, double startLongitude, double endLatitude, double endLongitude, float[] results)
        {
            if (results == null || results.Length < 1)
            {
                throw new Java.Lang.IllegalArgumentException("results is null or has length < 1");
            }
            const double a = 6378137.0, f = 1 / 298.257223563, b = (1.0 - f) * a;
            double lat1 = startLatitude * Math.PI / 180, lat2 = endLatitude * Math.PI / 180;
            double l = (endLongitude - startLongitude) * Math.PI / 180;
            double aSqMinusBSqOverBSq = (a * a - b * b) / (b * b);
            double u1 = Math.Atan((1.0 - f) * Math.Tan(lat1)), u2 = Math.Atan((1.0 - f) * Math.Tan(lat2));
            double cosU1 = Math.Cos(u1), cosU2 = Math.Cos(u2), sinU1 = Math.Sin(u1), sinU2 = Math.Sin(u2);
            double cosU1cosU2 = cosU1 * cosU2, sinU1sinU2 = sinU1 * sinU2;
            double sigma = 0, deltaSigma = 0, cosSqAlpha, cos2SM, cosSigma = 0, sinSigma = 0, cosLambda = 0, sinLambda = 0;
            double lambda = l;
            for (var iter = 0; iter < 20; iter++)
            {
                var lambdaOrig = lambda;
                cosLambda = Math.Cos(lambda);
                sinLambda = Math.Sin(lambda);
                var t1 = cosU2 * sinLambda;
                var t2 = cosU1 * sinU2 - sinU1 * cosU2 * cosLambda;
                var sinSqSigma = t1 * t1 + t2 * t2;
                sinSigma = Math.Sqrt(sinSqSigma);
                cosSigma = sinU1sinU2 + cosU1cosU2 * cosLambda;
                sigma = Math.Atan2(sinSigma, cosSigma);
                var sinAlpha = sinSigma == 0 ? 0.0 : cosU1cosU2 * sinLambda / sinSigma;
                cosSqAlpha = 1.0 - sinAlpha * sinAlpha;
                cos2SM = cosSqAlpha == 0 ? 0.0 : cosSigma - 2.0 * sinU1sinU2 / cosSqAlpha;
                var uSquared = cosSqAlpha * aSqMinusBSqOverBSq;
                var bigA = 1 + uSquared / 16384.0 * (4096.0 + uSquared * (-768 + uSquared * (320.0 - 175.0 * uSquared)));
                var bigB = uSquared / 1024.0 * (256.0 + uSquared * (-128.0 + uSquared * (74.0 - 47.0 * uSquared)));
                var c = f / 16.0 * cosSqAlpha * (4.0 + f * (4.0 - 3.0 * cosSqAlpha));
                var cos2SMSq = cos2SM * cos2SM;
                deltaSigma = bigB * sinSigma * (cos2SM + bigB / 4.0 * (cosSigma * (-1.0 + 2.0 * cos2SMSq)
                    - bigB / 6.0 * cos2SM * (-3.0 + 4.0 * sinSigma * sinSigma) * (-3.0 + 4.0 * cos2SMSq)));
                lambda = l + (1.0 - c) * f * sinAlpha * (sigma + c * sinSigma * (cos2SM + c * cosSigma * (-1.0 + 2.0 * cos2SM * cos2SM)));
                if (iter == 19 || Math.Abs((lambda - lambdaOrig) / (lambda == 0 ? 1 : lambda)) < 1.0e-12)
                {
                    results[0] = (float)(b * bigA * (sigma - deltaSigma));
                    break;
                }
            }
            if (results.Length > 1)
            {
                results[1] = (float)(Math.Atan2(cosU2 * sinLambda, cosU1 * sinU2 - sinU1 * cosU2 * cosLambda) * 180 / Math.PI);
                if (results.Length > 2)
                {
                    results[2] = (float)(Math.Atan2(cosU1 * sinLambda, -sinU1 * cosU2 + cosU1 * sinU2 * cosLambda) * 180 / Math.PI);
                }
            }
        }
    }
}
