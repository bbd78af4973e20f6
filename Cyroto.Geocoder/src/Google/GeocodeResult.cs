/*
 * Builds one flat address record from a single element of a geocode results array. The constructor
 * walks address_components and classifies each component by the first entry of its types array
 * only. It copies that component's long_name or short_name into the matching property, then copies
 * formatted_address and reads the coordinates from geometry.location. A property stays null when
 * no component of its type appears.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace Cyroto.Geocoder.Google
{
    public class GeocodeResult
    {

        public string StreetAddress { get; internal set; }

        public string StreetNumber { get; internal set; }

        public string Neighborhood { get; internal set; }

        public string PostalCode { get; internal set; }

        public string City { get; internal set; }

        public string State { get; internal set; }

        public string Country { get; internal set; }

        public double Latitude { get; internal set; }

        public double Longitude { get; internal set; }

        public string FormattedAddress { get; internal set; }

        public GeocodeResult(JToken result)
        {
            // A later component overwrites an earlier one that maps to the same property, so when
            // both locality and administrative_area_level_2 appear, City holds whichever comes
            // last.
            foreach (var address_component in result["address_components"])
            {
                var types = address_component.Value<JArray>("types");
                if (types.Count != 0)
                {
                    // A component whose types begin with something unlisted, such as
                    // ["sublocality", "political"], matches no case and is ignored, because only
                    // the first type is tested.
                    switch ((types.First as JValue).Value.ToString())
                    {
                        case "street_address":
                            StreetAddress = address_component["long_name"].ToString();
                            break;
                        case "route":
                            StreetAddress = address_component["long_name"].ToString();
                            break;
                        // Country and State take short_name, while every other field keeps
                        // long_name.
                        case "country":
                            Country = address_component["short_name"].ToString();
                            break;
                        case "administrative_area_level_1":
                            State = address_component["short_name"].ToString();
                            break;
                        case "administrative_area_level_2":
                            City = address_component["long_name"].ToString();
                            break;
                        case "locality":
                            City = address_component["long_name"].ToString();
                            break;
                        case "neighborhood":
                            Neighborhood = address_component["long_name"].ToString();
                            break;
                        case "postal_code":
                            PostalCode = address_component["long_name"].ToString();
                            break;
                        case "street_number":
                            StreetNumber = address_component["long_name"].ToString();
                            break;
                        default:
                            break;
                    }
                }
            }

            FormattedAddress = result["formatted_address"].ToString();

            // Rendering and parsing both use the invariant culture, so a machine whose culture
            // uses a comma as the decimal separator still reads 12.5 correctly.
            Latitude = double.Parse(((JValue)result["geometry"]["location"]["lat"]).ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            Longitude = double.Parse(((JValue)result["geometry"]["location"]["lng"]).ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
    }
}
