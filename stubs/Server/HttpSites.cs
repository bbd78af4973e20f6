// Stands in for the Ixnovik back end's HTTPS sites (api.example, tech.sync-host.example,
// tech.vendor.example) and for Google's reverse geocoding at maps.googleapis.com, all served on
// one port with one certificate and told apart by the Host header.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixnovik.StubServer
{
    /// <summary>
    /// Serves the back end's HTTPS paths and a reverse-geocoding path from one Kestrel host on the
    /// loopback address. Each path is limited to its host names, and its handler reads and changes
    /// the shared BackEndState and logs through the server's Trace. NoSignalsLifetime replaces the
    /// host's console lifetime, so Ctrl-C and SIGTERM no longer stop the web host by themselves;
    /// Stop ends it.
    /// </summary>
    class NoSignalsLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    class HttpSites
    {
        const string Api = "api.example";
        const string SyncHost = "tech.sync-host.example";
        const string Vendor = "tech.vendor.example";
        const string Maps = "maps.googleapis.com";

        readonly StubServer server;
        readonly BackEndState state;
        WebApplication app;

        public HttpSites(StubServer server, BackEndState state)
        {
            this.server = server;
            this.state = state;
        }

        public void Start(X509Certificate2 certificate)
        {
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            // The program, not the web host, decides when to stop (Ctrl-C, SIGTERM, Stop()).
            builder.Services.AddSingleton<IHostLifetime>(new NoSignalsLifetime());
            builder.Services.Configure<HostOptions>(host => host.ShutdownTimeout = TimeSpan.FromSeconds(2));
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                // A device's database upload can be large.
                kestrel.Limits.MaxRequestBodySize = null;
                kestrel.Listen(IPAddress.Loopback, server.HttpsPort, listen => listen.UseHttps(certificate));
            });
            builder.Services.Configure<FormOptions>(form => form.MultipartBodyLengthLimit = long.MaxValue);
            app = builder.Build();

            app.MapPost("/mobile/login/", Login).RequireHost(Api);
            app.MapGet("/mobile/registration/", context => Page(context, RegistrationForm(""))).RequireHost(Api);
            app.MapPost("/mobile/registration/", Register).RequireHost(Api);
            app.MapGet("/feed/list/", FeedList).RequireHost(Api);
            app.MapPost("/mobile/receive_database/", ReceiveDatabase).RequireHost(Api, Vendor);
            app.MapGet("/mobile/download/bundle/", Bundle).RequireHost(SyncHost);
            app.MapGet("/mobile/download/journal/", Journal).RequireHost(SyncHost);
            app.MapGet("/mobile/sync/status/", SyncStatus).RequireHost(Vendor);
            app.MapGet("/maps/api/geocode/json", Geocode).RequireHost(Maps);

            app.StartAsync().GetAwaiter().GetResult();
        }

        public void Stop()
        {
            if (app == null)
                return;
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
            app = null;
        }

        static Task Json(HttpContext context, JToken body, int status = 200)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(body.ToString(Formatting.None));
        }

        static Task Page(HttpContext context, string html)
        {
            context.Response.ContentType = "text/html; charset=utf-8";
            return context.Response.WriteAsync("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Ixnovik</title></head><body>" + html + "</body></html>");
        }

        // The app sends url-encoded forms without a Content-Type, so the body is read as is.
        static async Task<Dictionary<string, string>> Form(HttpContext context)
        {
            using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                var body = await reader.ReadToEndAsync();
                return QueryHelpers.ParseQuery(body).ToDictionary(p => p.Key, p => p.Value.ToString());
            }
        }

        BackEndUser QueryUser(HttpContext context)
        {
            return state.Authenticate(context.Request.Query["username"], context.Request.Query["api_key"]);
        }

        async Task Login(HttpContext context)
        {
            var form = await Form(context);
            form.TryGetValue("email", out var email);
            form.TryGetValue("password", out var password);
            var profile = state.Login(email, password, form);
            if (profile == null)
            {
                server.Trace("login refused for " + email);
                await Json(context, new JObject { ["detail"] = "Invalid e-mail or password." }, 401);
                return;
            }
            server.Trace("login of " + email);
            await Json(context, profile);
        }

        static string RegistrationForm(string message)
        {
            return "<h1>Create an Ixnovik account</h1><p>" + WebUtility.HtmlEncode(message) + "</p>"
                + "<form method=\"post\"><p><label>Company <input name=\"account_name\" required></label></p>"
                + "<p><label>First name <input name=\"first_name\" required></label></p>"
                + "<p><label>Last name <input name=\"last_name\" required></label></p>"
                + "<p><label>E-mail <input name=\"email\" type=\"email\" required></label></p>"
                + "<p><label>Password <input name=\"password\" type=\"password\" required></label></p>"
                + "<p><button>Register</button></p></form>";
        }

        async Task Register(HttpContext context)
        {
            var form = await context.Request.ReadFormAsync();
            string email = form["email"], password = form["password"];
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
            {
                await Page(context, RegistrationForm("E-mail and password are required."));
                return;
            }
            var pin = state.Register(form["account_name"], form["first_name"], form["last_name"], email.Trim(), password);
            if (pin == null)
            {
                await Page(context, RegistrationForm("This e-mail is already registered."));
                return;
            }
            await Page(context, "<h1>Welcome to Ixnovik</h1><p>Log in on the app with " + WebUtility.HtmlEncode(email.Trim())
                + ". Your PIN is <b>" + pin + "</b>.</p>");
        }

        async Task FeedList(HttpContext context)
        {
            var user = QueryUser(context);
            if (user == null)
            {
                context.Response.StatusCode = 401;
                return;
            }
            var query = context.Request.Query;
            int.TryParse(query["limit"], out var limit);
            int.TryParse(query["offset"], out var offset);
            string label = query.ContainsKey("label") ? query["label"].ToString() : null;
            int? contentId = int.TryParse(query["content_id"], out var id) ? id : (int?)null;
            await Json(context, state.Feed(user, limit > 0 ? limit : 20, offset, label, contentId, query["self_only"] == "1"));
        }

        async Task ReceiveDatabase(HttpContext context)
        {
            var form = await context.Request.ReadFormAsync();
            var user = state.Authenticate(form["username"], form["api_key"]);
            if (user == null)
            {
                context.Response.StatusCode = 401;
                return;
            }
            var folder = Path.Combine(server.UploadDirectory, user.Username, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff"));
            Directory.CreateDirectory(folder);
            var received = new JArray();
            foreach (var file in form.Files)
            {
                using (var target = File.Create(Path.Combine(folder, Path.GetFileName(file.FileName))))
                    await file.CopyToAsync(target);
                received.Add(file.FileName + " (" + file.Length + " bytes)");
            }
            File.WriteAllText(Path.Combine(folder, "form.json"),
                new JObject(form.Where(f => f.Key != "api_key").Select(f => new JProperty(f.Key, f.Value.ToString()))).ToString());
            server.Trace("received " + string.Join(", ", received) + " from " + form["device_id"]);
            await Json(context, new JObject { ["received"] = received });
        }

        async Task Bundle(HttpContext context)
        {
            var user = QueryUser(context);
            if (user == null)
            {
                context.Response.StatusCode = 401;
                return;
            }
            var bundle = state.Bundle(user, context.Request.Headers.Range.Count > 0);
            server.Trace("bundle of " + bundle.Length + " bytes for " + user.Username);
            await Results.Bytes(bundle, "application/octet-stream", enableRangeProcessing: true).ExecuteAsync(context);
        }

        async Task Journal(HttpContext context)
        {
            var user = QueryUser(context);
            if (user == null)
            {
                context.Response.StatusCode = 401;
                return;
            }
            var journal = Encoding.UTF8.GetBytes(state.Journal(user));
            server.Trace("journal of " + journal.Length + " bytes for " + user.Username);
            await Results.Bytes(journal, "text/plain; charset=utf-8", enableRangeProcessing: true).ExecuteAsync(context);
        }

        async Task SyncStatus(HttpContext context)
        {
            var user = state.AuthenticateKey(context.Request.Headers["ixnovik-auth-key"]);
            string deviceId = context.Request.Headers["ixnovik-auth-device"];
            if (user == null || string.IsNullOrEmpty(deviceId))
            {
                context.Response.StatusCode = 401;
                return;
            }
            await Json(context, new JObject { ["client_queue_len"] = await server.Broker.QueuedFor(deviceId) });
        }

        /// <summary>
        /// Unlike Google's geocoding service, which answers REQUEST_DENIED when no key parameter is
        /// sent, this stub reads only latlng and ignores any key or language.
        /// </summary>
        async Task Geocode(HttpContext context)
        {
            var latlng = context.Request.Query["latlng"].ToString().Split(',');
            if (latlng.Length != 2
                || !double.TryParse(latlng[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                || !double.TryParse(latlng[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
            {
                await Json(context, new JObject { ["results"] = new JArray(), ["status"] = "INVALID_REQUEST" });
                return;
            }
            var place = state.NearestPlace(lat, lng);
            if (place == null)
            {
                await Json(context, new JObject { ["results"] = new JArray(), ["status"] = "ZERO_RESULTS" });
                return;
            }
            // At most one result is sent, where Google's reverse geocoding usually lists several,
            // from the street address up to the country.
            await Json(context, new JObject { ["results"] = new JArray(GeocodeResult(place)), ["status"] = "OK" });
        }

        static JObject Component(string longName, string shortName, params string[] types)
        {
            return new JObject { ["long_name"] = longName, ["short_name"] = shortName, ["types"] = new JArray(types) };
        }

        /// <summary>
        /// The result lacks the place_id that Google gives every result. Its location_type is
        /// always ROOFTOP and its types always street_address, whatever the place.
        /// </summary>
        static JObject GeocodeResult(JObject place)
        {
            string number = place.Value<string>("number"), street = place.Value<string>("street"),
                neighborhood = place.Value<string>("neighborhood"), city = place.Value<string>("city"),
                postalCode = place.Value<string>("postal_code");
            return new JObject {
                ["address_components"] = new JArray(
                    Component(number, number, "street_number"),
                    Component(street, street, "route"),
                    Component(neighborhood, neighborhood, "neighborhood", "political"),
                    Component(city, city, "locality", "political"),
                    Component(place.Value<string>("state"), place.Value<string>("state_code"), "administrative_area_level_1", "political"),
                    Component(place.Value<string>("country"), place.Value<string>("country_code"), "country", "political"),
                    Component(postalCode, postalCode, "postal_code")),
                ["formatted_address"] = street + " " + number + ", " + postalCode + " " + city + ", " + place.Value<string>("country"),
                ["geometry"] = new JObject {
                    ["location"] = new JObject { ["lat"] = place["lat"], ["lng"] = place["lng"] },
                    ["location_type"] = "ROOFTOP" },
                ["types"] = new JArray("street_address") };
        }
    }
}
