// Stands in for the Ixnovik back end as a whole: the HTTPS sites and the MQTT broker over one
// shared state loaded from the data file. Tests start it in-process with Start and Stop; the
// program (Program.cs) runs it on its own.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Ixnovik.StubServer
{
    public class StubServer : IDisposable
    {
        /// <summary>
        /// Where setup.sh keeps the certificate for the back end's host names.
        /// </summary>
        public const string DefaultCertificateDirectory = "/var/lib/ixnovik-stub-server";

        public int HttpsPort { get; set; } = 443;
        public int MqttPort { get; set; } = 8883;
        public string DataFile { get; set; } = Path.Combine(AppContext.BaseDirectory, "server-data.json");
        public string CertificateDirectory { get; set; } = DefaultCertificateDirectory;
        public string UploadDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "ixnovik-stub-server", "uploads");
        /// <summary>
        /// Where what devices and the back office changed is kept across restarts; null keeps it
        /// in memory only (as tests run it).
        /// </summary>
        public string StateFile { get; set; }
        public Action<string> Log { get; set; }

        public BackEndState State { get; private set; }
        public Broker Broker { get; private set; }
        HttpSites sites;

        internal void Trace(string message)
        {
            Log?.Invoke(DateTime.Now.ToString("HH:mm:ss.fff") + " " + message);
        }

        /// <summary>
        /// Loads the data file (and the state file) and listens on 127.0.0.1 (HTTPS and MQTT over TLS); returns once both
        /// accept connections.
        /// </summary>
        public void Start()
        {
            var pem = X509Certificate2.CreateFromPemFile(
                Path.Combine(CertificateDirectory, "server.crt"), Path.Combine(CertificateDirectory, "server.key"));
            // A certificate with an exportable key, as TLS servers on every platform want it.
            var certificate = X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);

            State = new BackEndState(DataFile, StateFile);
            Broker = new Broker(this, State);
            sites = new HttpSites(this, State);
            try
            {
                Broker.Start(certificate);
                sites.Start(certificate);
            }
            catch
            {
                Stop();
                throw;
            }
            Trace("listening: https on " + HttpsPort + ", mqtt on " + MqttPort);
        }

        public void Stop()
        {
            sites?.Stop();
            sites = null;
            Broker?.Stop();
            Broker = null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
