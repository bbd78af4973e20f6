/*
 * Runs the geocode service against a local HTTP listener that answers two requests in turn, first
 * with a result set and then with a denial, and records the path and query of each request. Before
 * building the request, the test sets pt-BR as the current culture. The expected query therefore
 * shows whether coordinates are written with decimal points. It then checks how the results are
 * split into accurate and inaccurate locations and how the status string maps to the enum. The
 * finally block restores the culture and closes the listener whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Cyroto.Geocoder.Google;
using Xunit;

namespace Ixnovik.Tests.Geocoder
{
    public class GeocoderTests
    {
        /// <summary>
        /// Two results: the first is ROOFTOP with a full set of address components, and the second
        /// is APPROXIMATE with none. The test expects the first in AccurateLocations and the second
        /// in InaccurateLocations.
        /// </summary>
        const string Found = @"{ 'status': 'OK', 'results': [
          { 'formatted_address': 'Rua A, 10 - Centro, Campinas - SP, Brazil',
            'geometry': { 'location': { 'lat': -22.9, 'lng': -47.06 }, 'location_type': 'ROOFTOP' },
            'address_components': [
              { 'long_name': '10', 'short_name': '10', 'types': ['street_number'] },
              { 'long_name': 'Rua A', 'short_name': 'R. A', 'types': ['route'] },
              { 'long_name': 'Centro', 'short_name': 'Centro', 'types': ['neighborhood', 'political'] },
              { 'long_name': 'Campinas', 'short_name': 'Campinas', 'types': ['locality', 'political'] },
              { 'long_name': 'São Paulo', 'short_name': 'SP', 'types': ['administrative_area_level_1'] },
              { 'long_name': 'Brazil', 'short_name': 'BR', 'types': ['country'] },
              { 'long_name': '13010-000', 'short_name': '13010-000', 'types': ['postal_code'] } ] },
          { 'formatted_address': 'Campinas - SP, Brazil',
            'geometry': { 'location': { 'lat': -22.91, 'lng': -47.07 }, 'location_type': 'APPROXIMATE' },
            'address_components': [] } ] }";

        [Fact]
        public async Task Reverse_geocoding_asks_for_the_coordinate_and_reads_results_and_status()
        {
            var port = FreePort();
            var listener = new HttpListener();
            // HttpListener needs the prefix to end in a slash. The service gets the same base URI,
            // and the first assertion shows it appends json and the query to it.
            listener.Prefixes.Add($"http://127.0.0.1:{port}/geo/");
            listener.Start();
            var asked = new List<string>();
            // Runs on a pool thread and blocks in GetContext, answering exactly two requests, one
            // body each, in this order.
            var server = Task.Run(() =>
            {
                foreach (var body in new[] { Found, "{ 'status': 'REQUEST_DENIED', 'results': [] }" })
                {
                    var ctx = listener.GetContext();
                    // Recorded before the response is closed, so the entry is in the list by the
                    // time GetResponse returns on the test thread.
                    asked.Add(ctx.Request.Url.PathAndQuery);
                    var bytes = Encoding.UTF8.GetBytes(body);
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            });
            // on a Brazilian phone, whose numbers have decimal commas
            var culture = CultureInfo.CurrentCulture;
            // In pt-BR, -22.9 formats as -22,9. Had the service used the current culture, the
            // query would read latlng=-22,9,-47,0625 and the first assertion would fail.
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            try
            {
                var service = new GeocodeService(new Uri($"http://127.0.0.1:{port}/geo/"));
                // The longitude -47.0625 differs from the -47.06 in the reply, so the assertions
                // can tell the value sent from the value parsed.
                var request = new GeocodingRequest { Latitude = -22.9, Longitude = -47.0625, Language = "pt-BR" };

                var response = service.GetResponse(request);
                Assert.Equal("/geo/json?latlng=-22.9,-47.0625&language=pt-BR&key=YOUR_API_KEY", asked[0]);
                Assert.Equal(ServiceResponseStatus.Ok, response.Status);
                var place = Assert.Single(response.AccurateLocations);
                // Each field comes from the component carrying the matching type. StreetAddress
                // takes the route's long_name (Rua A, not R. A), while State and Country take the
                // short names SP and BR.
                Assert.Equal(("Rua A", "10", "Centro", "Campinas", "SP", "BR", "13010-000"),
                    (place.StreetAddress, place.StreetNumber, place.Neighborhood, place.City, place.State, place.Country, place.PostalCode));
                Assert.Equal((-22.9, -47.06), (place.Latitude, place.Longitude));
                Assert.Equal("Campinas - SP, Brazil", Assert.Single(response.InaccurateLocations).FormattedAddress);

                // The same request object is sent a second time. The server's second body,
                // REQUEST_DENIED with no results, maps to RequestDenied and empty location lists.
                var denied = service.GetResponse(request);
                Assert.Equal(ServiceResponseStatus.RequestDenied, denied.Status);
                Assert.Empty(denied.AccurateLocations);
                // WaitAsync throws a TimeoutException if the server loop has not finished within
                // 10 seconds, so a stuck listener fails the test instead of hanging it.
                await server.WaitAsync(TimeSpan.FromSeconds(10));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                listener.Close();
            }
        }

        /// <summary>
        /// Binding port 0 lets the OS pick an unused loopback port; the probe reads it and releases
        /// it for the HttpListener.
        /// </summary>
        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
