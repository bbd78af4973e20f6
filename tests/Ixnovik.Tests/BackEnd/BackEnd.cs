using System;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Ixnovik.StubServer;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Tests.BackEnd
{
    /// <summary>
    /// stubs/Server as the back end, at the host names and ports the app uses (stubs/Server/setup.sh
    /// points them at this machine), started once for the test run. Test runs on one machine take
    /// turns through a lock file; a stand-in someone runs on its own there is used if it has the same
    /// data, else its ports are waited for.
    /// </summary>
    static class BackEnd
    {
        // Ana, of stubs/Server/server-data.json.
        public const int AccountId = 1, UserId = 11;
        public const string UserName = "ana.costa", ApiKey = "5f1c0e7a9b3d4c2e8a6f1b0d9c7e5a3f2b1d0c9e";

        static readonly Lazy<FileStream> turn = new Lazy<FileStream>(Start);

        public static void EnsureRunning() => _ = turn.Value;

        static FileStream Start()
        {
            FileStream held = null;
            var giveUp = DateTime.UtcNow.AddMinutes(10);
            while (held == null)
            {
                try
                {
                    held = new FileStream(Path.Combine(Path.GetTempPath(), "ixnovik-stub-server.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (DateTime.UtcNow < giveUp)
                {
                    Thread.Sleep(500);
                }
            }
            while (true)
            {
                var server = new StubServer.StubServer();
                try
                {
                    server.Start();
                    AppDomain.CurrentDomain.ProcessExit += (sender, e) => server.Stop();
                    return held;
                }
                catch (Exception e) when (PortTaken(e) && DateTime.UtcNow < giveUp)
                {
                    if (RunningHasOurData())
                        return held;
                    Thread.Sleep(1000);
                }
            }
        }

        // A stand-in started on its own is used when it knows Ana as the data file here does.
        static bool RunningHasOurData()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    var reply = client.PostAsync("https://api.example/mobile/login/",
                        new StringContent("email=ana%40demo.example&password=ana-secret-1")).Result;
                    var fields = JObject.Parse(reply.Content.ReadAsStringAsync().Result)["fields"];
                    return (string)fields["username"] == UserName && (string)fields["key"] == ApiKey;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        static bool PortTaken(Exception e)
        {
            for (; e != null; e = e.InnerException)
                if (e is SocketException { SocketErrorCode: SocketError.AddressAlreadyInUse } || e.GetType().Name == "AddressInUseException")
                    return true;
            return false;
        }
    }
}
