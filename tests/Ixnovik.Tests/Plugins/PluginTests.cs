/*
 * Loads the networking, telephony and location plugins the way the app's setup does, then uses
 * each through the interface resolved from the Mvx container. Load registers a fresh plugin
 * manager as a singleton, asks it to load one plugin, and resolves the interface that plugin
 * registered. The HTTP test runs a local listener that records method, path, key header, content
 * type and body for three requests. The telephony test sends phone-state broadcasts through the
 * Android context, and the region test checks points against a 200 m perimeter. The Database
 * collection keeps these tests from running alongside others that share the process-wide
 * container.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Cyroto.MvxPlugins.Location.Core;
using Cyroto.MvxPlugins.Net.Core;
using Cyroto.MvxPlugins.Telephony.Core;
using Xunit;
using PhoneState = Android.Telephony.TelephonyManager;

namespace Ixnovik.Tests.Plugins
{
    /// <summary>
    /// The Android plugins as the app's Setup loads them: through a plugin manager, then resolved
    /// from Mvx's container (one for the process, shared with the database tests' collection).
    /// </summary>
    [Collection("Database")]
    public class PluginTests
    {
        /// <summary>
        /// Each call replaces the registered plugin manager with a new one, which the settings test
        /// uses to load its plugin a second time.
        /// </summary>
        internal static T Load<TLoader, T>() where TLoader : IMvxPluginLoader where T : class
        {
            var manager = new MvxPluginManager();
            Mvx.RegisterSingleton<IMvxPluginManager>(manager);
            manager.EnsurePluginLoaded<TLoader>();
            return Mvx.Resolve<T>();
        }

        [Fact]
        public async Task Net_request_gets_with_headers_and_posts_a_form()
        {
            // Port 0 gives a free loopback port, released again for the HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var seen = new List<string>();
            var server = Task.Run(() =>
            {
                // Answers exactly three requests in order. Each reply carries its index, so each
                // assertion can tell which request it got.
                for (var i = 0; i < 3; i++)
                {
                    var context = listener.GetContext();
                    // The body is read in full before replying, so even the multipart upload is
                    // recorded whole.
                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    // A missing header or content type leaves only its separating space. The
                    // expected lines show that the GET has no content type and the form post has
                    // neither header nor content type.
                    seen.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + context.Request.Headers["X-Api-Key"] + " " + context.Request.ContentType + "\n" + body);
                    var reply = Encoding.UTF8.GetBytes("reply " + i);
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            });
            try
            {
                var get = Load<Cyroto.MvxPlugins.Net.PluginLoader, IHttpWebRequest>();
                get.SetAddress($"http://127.0.0.1:{port}/feed?page=2");
                get.Method = "GET";
                get.AddHeader("X-Api-Key", "k1");
                Assert.Equal("reply 0", get.GetStringResponse());

                // Each resolve is a new request: a sent one refuses to be sent again.
                Assert.Throws<InvalidOperationException>(() => get.GetStringResponse());
                var post = Mvx.Resolve<IHttpWebRequest>();
                post.SetAddress($"http://127.0.0.1:{port}/login");
                post.Method = "POST";
                // The form body is URL-encoded and keeps insertion order: ana maria becomes
                // ana%20maria and a&b becomes a%26b.
                post.SetRequestData(new Dictionary<string, string> { { "username", "ana maria" }, { "password", "a&b" } });
                // The response is disposed after its stream is read.
                using (var response = post.GetResponse())
                    Assert.Equal("reply 1", new StreamReader(response.GetResponseStream()).ReadToEnd());

                var file = Path.GetTempFileName();
                File.WriteAllText(file, "db-bytes");
                var upload = Mvx.Resolve<IHttpWebRequest>();
                upload.SetAddress($"http://127.0.0.1:{port}/upload");
                upload.Method = "POST";
                // Files are given as file name → local path. The part is written with the name
                // file and the dictionary key as its filename.
                upload.SetUploadData(new Dictionary<string, string> { { "device", "d1" } }, new Dictionary<string, string> { { "ixnovik.zip", file } });
                Assert.Equal("reply 2", upload.GetStringResponse());
                // Awaited after the third reply, so seen is complete before the checks.
                await server;

                Assert.Equal("GET /feed?page=2 k1 \n", seen[0]);
                Assert.Equal("POST /login  \nusername=ana%20maria&password=a%26b", seen[1]);
                // The boundary is generated, so only the prefix is compared.
                Assert.StartsWith("POST /upload  multipart/form-data; boundary=", seen[2]);
                Assert.Contains("name=\"device\"\r\n\r\nd1\r\n", seen[2]);
                Assert.Contains("name=\"file\"; filename=\"ixnovik.zip\"\r\nContent-Type: file\r\n\r\ndb-bytes\r\n", seen[2]);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void Telephony_manager_turns_phone_states_into_call_events()
        {
            // Handlers are attached after StartMonitoring but before any broadcast, so no event is
            // lost.
            var telephony = Load<Cyroto.MvxPlugins.Telephony.PluginLoader, ITelephonyManager>();
            var events = new List<string>();
            telephony.StartMonitoring();
            telephony.Incoming += (s, e) => events.Add("incoming");
            telephony.InCall += (s, e) => events.Add("in call");
            telephony.Hangup += (s, e) => events.Add("hang up");
            telephony.Ringing += (s, e) => events.Add("ringing");
            try
            {
                // Ringing twice, then off-hook, then idle: since the repeat raises nothing, these
                // four states give three events.
                foreach (var state in new[] { PhoneState.ExtraStateRinging, PhoneState.ExtraStateRinging, PhoneState.ExtraStateOffhook, PhoneState.ExtraStateIdle })
                {
                    var intent = new Intent(PhoneState.ActionPhoneStateChanged);
                    intent.PutExtra(PhoneState.ExtraState, state);
                    Application.Context.SendBroadcast(intent);
                }
                Application.Context.SendBroadcast(new Intent(Intent.ActionNewOutgoingCall));
            }
            finally
            {
                telephony.StopMonitoring();
            }
            // A repeated state raises nothing; an outgoing call raises Ringing.
            Assert.Equal(new[] { "incoming", "in call", "hang up", "ringing" }, events);
        }

        [Fact]
        public void Region_manager_tells_inside_from_outside_a_perimeter()
        {
            var regions = Load<Cyroto.MvxPlugins.Location.PluginLoader, IRegionManager>();
            // Centre latitude and longitude, with a radius of 200 m.
            var office = new Region(-22.9000, -47.0600, 200);

            // 0.001 degree of latitude is about 111 m.
            Assert.True(regions.IsInPerimeter(-22.9010, -47.0600, office));
            // 0.003 degree south is about 333 m, outside the 200 m radius.
            Assert.False(regions.IsInPerimeter(-22.9030, -47.0600, office));
            // At this latitude, 0.001 degree of longitude is about 111 m × cos 22.9°, roughly 102
            // m, so the point is inside. This overload takes a Coordinate.
            Assert.True(regions.IsInPerimeter(new Coordinate { Latitude = -22.9000, Longitude = -47.0610 }, office));
        }
    }
}
