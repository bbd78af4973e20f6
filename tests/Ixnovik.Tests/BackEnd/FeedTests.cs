/*
 * Drives the feed view model against the stub back end, first online and then with the Net
 * plugin's request interface swapped for a proxy that fails every Get call. The constructor makes
 * sure the back end is up, starts the core host and loads the real Net plugin. ShowFeed opens a
 * company's feed and blocks until its first page has finished. The test checks the paged items
 * online and waits for the feed cache file to be written. It then shows the same feed offline,
 * expects the cached first page with FetchSuccess false, and puts the real plugin back afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Cirrious.CrossCore;
using Cyroto.MvxPlugins.Net.Core;
using Ixnovik.Core;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Ixnovik.Tests.Core;
using Ixnovik.Tests.DataModel;
using Ixnovik.Tests.Plugins;
using Xunit;

namespace Ixnovik.Tests.BackEnd
{
    /// <summary>
    /// Ixnovik.Core's feed screen on the app's Net plugin, against the back end at api.example.
    /// </summary>
    [Collection("Database")]
    public class FeedTests
    {
        /// <summary>The Net plugin on a phone without network: no request gets through.</summary>
        public class NoNetwork : DispatchProxy
        {
            /// <summary>
            /// Every method whose name starts with Get throws a WebException with ConnectFailure,
            /// as a request that reaches no host would; any other call returns null.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) => method.Name.StartsWith("Get")
                ? throw new WebException("Network is unreachable", WebExceptionStatus.ConnectFailure) : null;
        }

        /// <summary>
        /// Taking the Database fixture makes xUnit hand over the shared instance of the Database
        /// collection.
        /// </summary>
        public FeedTests(Database database)
        {
            BackEnd.EnsureRunning();
            CoreHost.Start();
            PluginTests.Load<Cyroto.MvxPlugins.Net.PluginLoader, IHttpWebRequest>();
        }

        /// <summary>Opens Acme's feed as the screen does and waits for its first page.</summary>
        static FeedViewModel ShowFeed(Company company)
        {
            var feed = new FeedViewModel();
            feed.Init(company.LocalId, 0);
            using (var loaded = new ManualResetEventSlim())
            {
                feed.OnFinished = loaded.Set;
                // Reading Feeds is what the test relies on to start the first fetch; OnFinished is
                // hooked before it, so even an early finish still sets the event.
                _ = feed.Feeds;
                // A fetch that never finishes fails the test here after twenty seconds instead of
                // hanging it.
                Assert.True(loaded.Wait(TimeSpan.FromSeconds(20)));
            }
            return feed;
        }

        [Fact]
        public void A_companys_feed_comes_in_pages_from_the_back_end_and_its_first_page_from_the_cache_offline()
        {
            IxnovikInfo.SetSetting("username", BackEnd.UserName);
            IxnovikInfo.SetSetting("apikey", BackEnd.ApiKey);
            // Reuses the company with global id 31 when an earlier test in the same database saved
            // it, so it is stored only once.
            var acme = Db.GetByGlobalId<Company>(31);
            if (acme == null)
                Db.Save(acme = new Company { GlobalId = 31, BrandName = "Acme" });
            var items = new[] { "Bruno Lange added the opportunity Office furniture renewal",
                "Ana Costa added the contact Clara Souza", "Ana Costa added the company Acme" };

            var online = ShowFeed(acme);
            Assert.True(online.FetchSuccess);
            Assert.Equal(items, online.Feeds.Select(f => f.Rendered));
            // The list asks for the next page when scrolled to its end: there is none.
            online.Feeds.NextPage();
            Assert.Equal(1, online.Feeds.Page);
            Assert.Equal(items, online.Feeds.Select(f => f.Rendered));

            var cache = Path.Combine(Database.Folder, "cache", "feeds-Company-31.json");
            // The cache is written in the background, so this polls for up to ten seconds for a
            // non-empty file before the network is cut; going offline earlier would leave nothing
            // to fall back on.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(cache) && new FileInfo(cache).Length > 0, TimeSpan.FromSeconds(10)));
            Mvx.RegisterSingleton<IHttpWebRequest>(DispatchProxy.Create<IHttpWebRequest, NoNetwork>());
            try
            {
                var offline = ShowFeed(acme);
                Assert.False(offline.FetchSuccess);
                Assert.Equal(items, offline.Feeds.Select(f => f.Rendered));
            }
            finally
            {
                // Runs even when an assertion fails, so the NoNetwork proxy never stays registered
                // for other tests in the collection.
                PluginTests.Load<Cyroto.MvxPlugins.Net.PluginLoader, IHttpWebRequest>();
            }
        }
    }
}
