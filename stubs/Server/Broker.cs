// Stands in for the Ixnovik back end's MQTT broker (broker.example:8883, TLS) and for the server
// side that listens on the device topics: it stores each MODEL_SAVE under a global id, echoes it
// to the sending device, relays it to the account's other devices and answers the requests
// (settings, the device's own rows, rows asked for again).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixnovik.StubServer
{
    public class Broker
    {
        const string ServerClientId = "ixnovik-back-end";

        /// <summary>The rows that the app sends without awaiting an answer (its ExpectsPublishResponse false): no echo.</summary>
        static readonly HashSet<string> Unanswered = new HashSet<string> {
            "crm.opportunityrevoke", "notes.note", "sales_fencing.keepaliveinfo", "sales_fencing.userinofficeevent",
            "customforms.customform", "calendr.appointmentformdata" };

        readonly StubServer server;
        readonly BackEndState state;
        readonly Channel<(string Topic, string ClientId, string UserName, string Payload)> incoming =
            Channel.CreateUnbounded<(string, string, string, string)>(new UnboundedChannelOptions { SingleReader = true });
        MqttServer mqtt;
        Task worker;

        internal Broker(StubServer server, BackEndState state)
        {
            this.server = server;
            this.state = state;
        }

        internal void Start(X509Certificate2 certificate)
        {
            var factory = new MqttServerFactory();
            var options = factory.CreateServerOptionsBuilder()
                .WithoutDefaultEndpoint()
                .WithEncryptedEndpoint()
                .WithEncryptedEndpointBoundIPAddress(IPAddress.Loopback)
                .WithEncryptedEndpointBoundIPV6Address(IPAddress.None)
                .WithEncryptedEndpointPort(server.MqttPort)
                .WithEncryptionCertificate(certificate)
                .WithEncryptionSslProtocol(SslProtocols.Tls12 | SslProtocols.Tls13)
                .WithPersistentSessions(true)
                .Build();
            mqtt = factory.CreateMqttServer(options);
            mqtt.ValidatingConnectionAsync += ValidateConnection;
            mqtt.InterceptingPublishAsync += InterceptPublish;
            worker = Task.Run(Work);
            mqtt.StartAsync().GetAwaiter().GetResult();
        }

        internal void Stop()
        {
            if (mqtt == null)
                return;
            mqtt.StopAsync(new MqttServerStopOptions()).GetAwaiter().GetResult();
            mqtt.Dispose();
            mqtt = null;
            incoming.Writer.TryComplete();
            worker.Wait(TimeSpan.FromSeconds(5));
        }

        // The app logs in with its user name and API key; its client id is its device id.
        Task ValidateConnection(ValidatingConnectionEventArgs e)
        {
            var user = state.Authenticate(e.UserName, e.Password);
            if (user == null || string.IsNullOrEmpty(e.ClientId))
            {
                server.Trace("mqtt refused " + e.ClientId + " (" + e.UserName + ")");
                e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                return Task.CompletedTask;
            }
            state.DeviceConnected(e.ClientId, user);
            server.Trace("mqtt connected " + e.ClientId + " (" + e.UserName + ")" + (e.CleanSession == true ? " clean" : ""));
            return Task.CompletedTask;
        }

        // The server side's subscription: {account}/control/data/device/+ and
        // {account}/control/data/user/+.
        Task InterceptPublish(InterceptingPublishEventArgs e)
        {
            var topic = e.ApplicationMessage.Topic.Split('/');
            if (topic.Length == 5 && topic[1] == "control" && topic[2] == "data" && (topic[3] == "device" || topic[3] == "user"))
                incoming.Writer.TryWrite((e.ApplicationMessage.Topic, e.ClientId, e.UserName, e.ApplicationMessage.ConvertPayloadToString()));
            return Task.CompletedTask;
        }

        async Task Work()
        {
            await foreach (var message in incoming.Reader.ReadAllAsync())
            {
                try
                {
                    await Handle(message.Topic, message.ClientId, message.UserName, message.Payload);
                }
                catch (Exception ex)
                {
                    server.Trace("mqtt message on " + message.Topic + " failed: " + ex.Message);
                }
            }
        }

        async Task Handle(string topic, string clientId, string userName, string payload)
        {
            var parts = topic.Split('/');
            var user = state.User(userName);
            if (user == null || parts[0] != user.Account.ToString())
            {
                server.Trace("mqtt ignored " + topic + " from " + userName);
                return;
            }
            var deviceId = parts[3] == "device" ? parts[4] : clientId;
            var message = BackEndState.Parse(payload);
            var type = message.Value<string>("message_type");
            server.Trace("mqtt " + type + " " + message.Value<string>("model") + " from " + deviceId);

            switch (type)
            {
                case "MODEL_SAVE":
                    if (message.Value<string>("model") == "mobile.device")
                        state.SaveDeviceRegistration(message, user, deviceId);
                    else
                        await SaveModel(message, user, deviceId);
                    break;
                case "APP_SETTINGS_REQUEST":
                    await Publish(DeviceTopic(user.Account, deviceId), new JObject {
                        ["message_type"] = "CHANGE_SETTINGS", ["settings"] = state.Settings });
                    break;
                case "DEVICE_SPECIFIC_DATA_REQUEST":
                    foreach (var record in state.UserRecords(user))
                    {
                        record.AddFirst(new JProperty("message_type", "MODEL_SAVE"));
                        await Publish(DeviceTopic(user.Account, deviceId), record);
                    }
                    break;
                case "MODEL_RESYNC":
                    var records = state.Resync(user, message.Value<string>("model"), message["global_id"]?.ToString());
                    foreach (var record in records)
                    {
                        record.AddFirst(new JProperty("message_type", "MODEL_SAVE"));
                        await Publish(DeviceTopic(user.Account, deviceId), record);
                    }
                    server.Trace("mqtt resent " + records.Count + " " + message.Value<string>("model") + " to " + deviceId);
                    break;
                case "STORE_LOST_MESSAGE":
                    state.StoreLostMessage(message, deviceId);
                    break;
                case "SEND_APPOINTMENT_CONFIRMATION_EMAIL":
                    state.QueueEmail(message, deviceId);
                    break;
                default:
                    server.Trace("mqtt unknown message type " + type);
                    break;
            }
        }

        async Task SaveModel(JObject message, BackEndUser user, string deviceId)
        {
            var (record, repeated) = state.SaveModel(message, user);
            record.AddFirst(new JProperty("message_type", "MODEL_SAVE"));
            record["sender"] = deviceId;
            record["transaction_uuid"] = message["transaction_uuid"];

            // The echo tells the sender which of its rows (internal_id) got the global id.
            var echo = (JObject)record.DeepClone();
            var internalId = message["fields"]?["internal_id"];
            if (internalId != null)
                ((JObject)echo["fields"])["internal_id"] = internalId.DeepClone();
            server.Trace("mqtt stored " + record["model"] + " " + record["pk"] + " from " + deviceId);
            if (!Unanswered.Contains(record.Value<string>("model")))
                await Publish(DeviceTopic(user.Account, deviceId), echo);

            // A repeated transaction was relayed the first time.
            if (repeated)
                return;
            foreach (var device in state.OtherDevices(user.Account, deviceId))
                await Publish(DeviceTopic(user.Account, device.DeviceId), record);
        }

        internal static string UserTopic(int account, int user)
        {
            return account + "/control/user/" + user;
        }

        internal static string DeviceTopic(int account, string deviceId)
        {
            return account + "/control/devices/" + deviceId;
        }

        internal Task Publish(string topic, JObject message)
        {
            var applicationMessage = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(message.ToString(Formatting.None))
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
                .Build();
            return mqtt.InjectApplicationMessage(new InjectedMqttApplicationMessage(applicationMessage) { SenderClientId = ServerClientId }, CancellationToken.None);
        }

        /// <summary>
        /// Messages the broker holds for a device that it has not delivered yet.
        /// </summary>
        public async Task<long> QueuedFor(string deviceId)
        {
            var sessions = await mqtt.GetSessionsAsync();
            return sessions.FirstOrDefault(s => s.Id == deviceId)?.PendingApplicationMessagesCount ?? 0;
        }
    }
}
