/*
 * Drives the MQTT client through the IMqttClient interface against an in-process MQTTnet broker on
 * two loopback ports, one plain and one TLS. The constructor makes a throwaway CA, writes its
 * certificate into the app's asset folder for the client to trust, and signs a localhost
 * certificate for the broker. It also installs broker hooks that check credentials and can cut the
 * connection on one topic. Each test builds its client with NewClient and waits for events in
 * blocking collections through Next. Dispose stops the broker and removes the CA file and the
 * persistence folder. xUnit makes a new instance for each test, so ports, folder and CA are fresh
 * every time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Mqtt.Plugin.M2Mqtt;
using Mqtt.Plugin.M2Mqtt.Droid;
using Mqtt.Plugin.M2Mqtt.Persistence;
using Xunit;

namespace Ixnovik.Tests.Mqtt
{
    /// <summary>
    /// The app's MQTT plugin (uPLibrary's MvxDroidMqttClient over its M2Mqtt client) as Ixnovik.Core.Background drives it
    /// through IMqttClient, against an MQTTnet broker on loopback ports.
    /// </summary>
    public class MvxDroidMqttClientTests : IDisposable
    {
        /// <summary>
        /// Serves both as the client's connect timeout and as the longest wait for any expected
        /// event or state change.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        readonly MqttServer broker;
        readonly int port = FreePort();
        readonly int tlsPort = FreePort();
        /// <summary>
        /// A unique folder per instance, so pending publishes persisted in one test are never seen
        /// by another.
        /// </summary>
        readonly string storage = Path.Combine(Path.GetTempPath(), "mqttpersist-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Relative asset name handed to the client in Certificates; the file itself is written
        /// under the asset root directory.
        /// </summary>
        readonly string caAsset = "Certificates/test-ca-" + Guid.NewGuid().ToString("N") + ".der";
        readonly ConcurrentQueue<MQTTnet.MqttApplicationMessage> brokerGot = new ConcurrentQueue<MQTTnet.MqttApplicationMessage>();
        /// <summary>
        /// Decremented with Interlocked on the broker's hook thread, and set by a test before it
        /// connects. A result of 0 or more means a drop was still owed: starting from 1, the first
        /// publish goes 1→0 and is dropped, and the next goes 0→-1 and passes.
        /// </summary>
        int dropsLeft;      // publishes on "acc/drop" the broker takes and then closes the connection without an ack

        public MvxDroidMqttClientTests()
        {
            // a CA of the test's own, given to the app as an asset, and the broker's certificate for localhost signed by it
            using var caKey = RSA.Create(2048);
            var caRequest = new CertificateRequest("CN=Ixnovik test CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Marks the certificate as a CA with no path-length limit; together with KeyCertSign,
            // this lets it sign the broker certificate.
            caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
            using var ca = caRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            // Starts a day back and ends before the CA does, so the validity falls inside the
            // issuer's window, which Create requires. The serial number only has to be present.
            using var signed = request.Create(ca, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddHours(12), new byte[] { 1, 2, 3, 4 });
            // Exported with its key and loaded again from PFX, which gives the broker one
            // certificate object that holds the private key for serving TLS.
            var serverCertificate = X509CertificateLoader.LoadPkcs12(signed.CopyWithPrivateKey(key).Export(X509ContentType.Pfx), null);
            var caFile = Path.Combine(global::Android.App.Application.Context.Assets.RootDirectory, caAsset);
            Directory.CreateDirectory(Path.GetDirectoryName(caFile));
            File.WriteAllBytes(caFile, ca.Export(X509ContentType.Cert));

            var options = new MqttServerFactory().CreateServerOptionsBuilder()
                .WithDefaultEndpoint().WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(port)
                .WithEncryptedEndpoint().WithEncryptedEndpointBoundIPAddress(IPAddress.Loopback).WithEncryptedEndpointPort(tlsPort)
                .WithEncryptionCertificate(serverCertificate).Build();
            broker = new MqttServerFactory().CreateMqttServer(options);
            broker.ValidatingConnectionAsync += e =>
            {
                // Any other pair is refused with BadUserNameOrPassword. The client sees this as
                // CONNACK return code 4, which the wrong-password test checks.
                if (e.UserName != "rep" || e.Password != "api-key")
                    e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                return Task.CompletedTask;
            };
            broker.InterceptingPublishAsync += e =>
            {
                // Every publish is recorded, dropped ones included, so brokerGot lists each
                // delivery attempt with its Dup flag in arrival order.
                brokerGot.Enqueue(e.ApplicationMessage);
                if (e.ApplicationMessage.Topic == "acc/drop" && Interlocked.Decrement(ref dropsLeft) >= 0)
                {
                    // The message is not forwarded to subscribers and the connection closes before
                    // any PUBACK, leaving a QoS 1 message unacknowledged on the client.
                    e.ProcessPublish = false;
                    e.CloseConnection = true;
                }
                return Task.CompletedTask;
            };
            // Blocks until both endpoints are listening, so a client built right after
            // construction can connect.
            broker.StartAsync().Wait();
        }

        public void Dispose()
        {
            broker.StopAsync(new MqttServerStopOptions()).Wait();
            broker.Dispose();
            // Removes the per-instance CA file. The persistence folder is checked first because it
            // may not exist when nothing was stored.
            File.Delete(Path.Combine(global::Android.App.Application.Context.Assets.RootDirectory, caAsset));
            if (Directory.Exists(storage))
                Directory.Delete(storage, true);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        /// <summary>Set up as Ixnovik.Core.Background's MqttService.SetupClient does, with this broker.</summary>
        IMqttClient NewClient(bool secure, string password = "api-key")
        {
            // Typed as the interface, so the tests use only what the app's service sees.
            IMqttClient client = new MvxDroidMqttClient();
            client.ClientOptions = new MqttClientOptions
            {
                ConnectTimeout = Wait,
                KeepAliveInterval = TimeSpan.FromSeconds(90),
                Persistence = new FilePersistenceOptions { StoragePath = storage },
                PublishAfterSubscription = true,
            };
            // The CA goes in as an asset name, not a path. The host name localhost is the only
            // subject alternative name on the broker certificate.
            client.ConnectOptions = new MqttConnectionOptions
            {
                BrokerAddress = "localhost",
                BrokerPort = secure ? tlsPort : port,
                Secure = secure,
                Certificates = new List<string> { caAsset },
                ClientId = "device-1",
                UserName = "rep",
                Password = password,
                CleanSession = false,
            };
            return client;
        }

        /// <summary>
        /// Waits up to Wait for one item and fails with a message if none arrives, instead of
        /// blocking forever.
        /// </summary>
        static T Next<T>(BlockingCollection<T> events)
        {
            Assert.True(events.TryTake(out T item, Wait), "no event within " + Wait);
            return item;
        }

        [Fact]
        public void OverTlsPublishesAtEachQosAndReceivesThemBack()
        {
            var client = NewClient(secure: true);
            var received = new BlockingCollection<MessageReceivedArgs>();
            var published = new BlockingCollection<ushort>();
            client.MessageReceived += (s, e) => received.Add(e);
            client.MessagePublished += (s, e) => published.Add(e.MessageId);
            client.Connect();
            try
            {
                Assert.True(client.IsConnected);
                // Subscribing at QoS 2 means each message comes back at the QoS it was published
                // with, since delivery uses the lower of the two.
                client.Subscribe(new[] { "acc/data/#" }, new byte[] { 2 });

                var ids = new List<ushort>();
                for (byte qos = 0; qos <= 2; qos++)
                {
                    // Publish returns the message id at once; MessagePublished fires later, when
                    // the exchange for that QoS has completed.
                    ids.Add(client.Publish("acc/data/" + qos, "{\"qos\":" + qos + "}", qos));
                    var message = Next(received);
                    Assert.Equal("acc/data/" + qos, message.Topic);
                    Assert.Equal("{\"qos\":" + qos + "}", message.Message);
                    Assert.Equal(qos, message.QosLevel);
                }
                // The test expects completions in publish order, the QoS 0 message included, each
                // carrying the id that Publish returned.
                var acknowledged = new List<ushort> { Next(published), Next(published), Next(published) };
                Assert.Equal(ids, acknowledged);
                Assert.Equal(0, client.PendingPublishesCount);
                Assert.False(client.AnyErrors);
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void UnacknowledgedQos1PublishIsSentAgainFromPersistenceAfterReconnect()
        {
            // One drop: the first publish on acc/drop is swallowed and the connection cut, and the
            // resend passes through.
            dropsLeft = 1;
            var client = NewClient(secure: false);
            var received = new BlockingCollection<MessageReceivedArgs>();
            var published = new BlockingCollection<ushort>();
            client.MessageReceived += (s, e) => received.Add(e);
            client.MessagePublished += (s, e) => published.Add(e.MessageId);
            client.Connect();
            client.Subscribe(new[] { "acc/#" }, new byte[] { 1 });
            // At QoS 1, the client keeps the message until a PUBACK, which the broker will not
            // send this time.
            ushort id = client.Publish("acc/drop", "visit 7", 1);

            // the broker took it and closed the connection without PUBACK
            Assert.True(SpinWait.SpinUntil(() => !client.IsConnected, Wait));
            Assert.Empty(received);
            Assert.Empty(published);
            // The payload is still held as pending after the connection dropped.
            Assert.Equal(new[] { "visit 7" }, client.GetPendingPublishes());

            // Disconnecting first makes Connect start from a closed client. With the same client
            // id and storage folder, the reconnect sends the persisted message again.
            client.Disconnect();
            client.Connect();
            try
            {
                // The resend is awaited only after this subscribe, with the
                // PublishAfterSubscription option set in NewClient.
                client.Subscribe(new[] { "acc/#" }, new byte[] { 1 });
                Assert.Equal(id, Next(published));
                Assert.Equal("visit 7", Next(received).Message);
                Assert.Equal(0, client.PendingPublishesCount);
                // The broker saw two copies: the first with Dup false and the resend with Dup
                // true, marking it as a redelivery.
                Assert.Equal(new[] { false, true }, brokerGot.Select(m => m.Dup).ToArray());
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            // The broker's credential check refuses old-key.
            var client = NewClient(secure: false, password: "old-key");
            var refused = Assert.Throws<ConnectionRefusedException>(() => client.Connect());
            // 4 is the MQTT 3.1.1 CONNACK code for a bad user name or password.
            Assert.Equal(4, refused.ErrorCode);
            Assert.False(client.IsConnected);
            // Called after a refused connect too; the test expects this not to throw.
            client.Disconnect();
        }
    }
}
