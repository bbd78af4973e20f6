using System;
using System.Collections.Generic;
using System.Globalization;

namespace Cyroto.Geocoder.Google
{
    public class GeocodingRequest
    {


        /// <summary>
        /// The address that you want to geocode.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// The textual latitude/longitude value for which you wish to obtain the closest, human-readable address.
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// The textual latitude/longitude value for which you wish to obtain the closest, human-readable address.
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// A component filter for which you wish to obtain a geocode. 
        /// </summary>
        public Dictionary<string, string> Components { get; set; }

        /// <summary>
        /// The language in which to return results. 
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Sends only coordinates, language and key; Address and Components are not included.
        /// </summary>
        internal Uri ToUri()
        {
            // A fixed culture keeps "." as the decimal separator, so 48.5 is written "48.5", not
            // "48,5", and the comma between latitude and longitude stays unambiguous.
            var invariant = new CultureInfo("en-US");
            var uri = string.Format("latlng={0},{1}", Latitude.ToString(invariant), Longitude.ToString(invariant));
            // Without a Language, the current UI culture name is sent, e.g. "de-DE".
            uri += "&language=" + (string.IsNullOrEmpty(Language) ? CultureInfo.CurrentUICulture.Name : Language);
            uri += "&key=YOUR_API_KEY";
            return new Uri("json?" + uri, UriKind.Relative);
        }
    }

}
