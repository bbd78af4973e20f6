/*
 * Sends a geocoding request to a configurable base address and wraps the reply text in a
 * GeocodeResponse. GetResponse resolves the request's relative "json?..." path against BaseUri.
 * The base must therefore end with a slash, or its last segment is replaced.
 */
using System;

namespace Cyroto.Geocoder.Google
{
    public class GeocodeService
    {
        public static readonly Uri HttpsUri = new Uri("https://maps.googleapis.com/maps/api/geocode/");
        public static readonly Uri HttpUri = new Uri("http://maps.googleapis.com/maps/api/geocode/");

        public Uri BaseUri { get; set; }

        /// <summary>
        /// Use Google service at https://maps.googleapis.com/maps/api/geocode/
        /// </summary>
        public GeocodeService()
            : this(HttpsUri)
        {
        }

        public GeocodeService(Uri baseUri)
        {
            BaseUri = baseUri;
        }

        public GeocodeResponse GetResponse(GeocodingRequest request)
        {
            var httpClient = new SimpleHttpClient();

            Uri reqUri = new Uri(BaseUri, request.ToUri());

            return new GeocodeResponse(httpClient.Get(reqUri.ToString()));
        }

    }
}
