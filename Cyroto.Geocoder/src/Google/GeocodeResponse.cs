/*
 * Parses the JSON text of a geocode reply into a status and two lists of results, split by how
 * precisely each result was located. The constructor reads the top-level status string and maps it
 * to ServiceResponseStatus. It then turns every element of the results array into a GeocodeResult
 * and files it in one of the two lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cyroto.Geocoder.Google
{
    public class GeocodeResponse
    {
        public List<GeocodeResult> AccurateLocations { get; internal set; }

        public List<GeocodeResult> InaccurateLocations { get; internal set; }
        
        public GeocodeResponse(string response)
        {
            var data = JsonConvert.DeserializeObject<JObject>(response);
            // A missing or unrecognised status string falls to the default branch and becomes
            // InvalidRequest, not Unknown.
            Status = ConvertStatus(data.Value<string>("status"));

            ResultsToList(data.Value<JArray>("results"));
        }

        public ServiceResponseStatus Status { get; set; }

        internal ServiceResponseStatus ConvertStatus(string status)
        {
            switch (status)
            {
                case "OK":
                    return ServiceResponseStatus.Ok;
                case "ZERO_RESULTS":
                    return ServiceResponseStatus.ZeroResults;
                case "OVER_QUERY_LIMIT":
                    return ServiceResponseStatus.OverQueryLimit;
                case "REQUEST_DENIED":
                    return ServiceResponseStatus.RequestDenied;
                case "INVALID_REQUEST":
                    return ServiceResponseStatus.InvalidRequest;
                default:
                    return ServiceResponseStatus.InvalidRequest;
            }
        }


        /// <summary>
        /// Both lists are created fresh on each call, so an empty results array leaves two empty
        /// lists rather than null.
        /// </summary>
        internal void ResultsToList(JArray results)
        {
            AccurateLocations = new List<GeocodeResult>();
            InaccurateLocations = new List<GeocodeResult>();
            foreach (var result in results)
            {

                var locationType = result["geometry"]["location_type"].ToString();
                var location = new GeocodeResult(result);
                // Only a location_type of exactly ROOFTOP counts as accurate; every other value
                // goes to InaccurateLocations.
                if (locationType == "ROOFTOP")
                {
                    AccurateLocations.Add(location);
                }
                else
                {
                    InaccurateLocations.Add(location);
                }
            }
        }
    }
}
