using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Cyroto.Threading;
using uPLibrary.Networking.M2Mqtt.Exceptions;
using uPLibrary.Networking.M2Mqtt.Messages;
using uPLibrary.Networking.M2Mqtt.Persistence;
using uPLibrary.Networking.M2Mqtt.Transactions;

namespace uPLibrary.Networking.M2Mqtt
{
    /// <summary>
    /// MQTT 3.1.1 client over an MqttNetworkChannel. QoS 1 and 2 publishes go through the
    /// persistence, one at a time (its current outbound transaction), until the broker has
    /// acknowledged them; one still unacknowledged is sent again at once on the next connection.
    /// Received QoS 1 and 2 publishes are kept there until the application has handled them.
    /// One client object serves one connection: Connect, then Disconnect or Close.
    /// </summary>
    public class MqttClient
    {
        /// <summary>
        /// Time given to the broker to acknowledge a PUBLISH or PUBREL before it is sent again,
        /// and to answer a SUBSCRIBE or UNSUBSCRIBE.
        /// </summary>
        private static readonly TimeSpan ResponseTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Waits for a broker reply are made in slices of this many ms (see WaitResponse).
        /// </summary>
        private const int WaitSlice = 200;

        /// <summary>
        /// Replies kept for a waiter that has not taken them yet; the oldest go first.
        /// </summary>
        private const int MaxKeptResponses = 16;

        // broker
        private string brokerHostName;
        private IPAddress brokerIpAddress;
        private int brokerPort;
        private TimeSpan connectTimeout;
        private bool secure;
        private List<X509Certificate2> certificates;

        private IPersistence persistence;
        // inbound calls on the persistence come from the receive and event threads
        private object inboundLock = new object();

        private MqttNetworkChannel channel;
        // one packet at a time on the channel
        private object sendLock = new object();
        private MqttReceiveEvent receiveEvent;
        private List<MqttMsgBase> responses;

        private Thread receiveThread;
        private Thread publishThread;
        private AutoResetEvent publishEvent;
        // events are raised in order on their own thread, off the receive thread
        private ActionQueue eventQueue;
        private Thread eventThread;

        // keep alive, in ms and Environment.TickCount
        private int keepAlivePeriod;
        private int lastSendTime;
        private bool pingPending;
        private int pingSentTime;
        private object keepAliveLock = new object();

        // id of the outbound transaction already sent on this connection
        private int sentMessageId;
        private volatile bool subscribed;
        private volatile bool isRunning;
        private volatile bool isConnected;
        private object closeLock = new object();
        // set while no Close is under way: the threads have stopped and left the persistence alone
        private ManualResetEvent closed = new ManualResetEvent(true);
        private List<Exception> errors;

        /// <summary>
        /// Connected to the broker: CONNACK accepted and the connection not lost since. Once false
        /// after a connection, the client's threads have stopped and its persistence is settled.
        /// </summary>
        public bool IsConnected
        {
            get { return this.isConnected; }
        }

        /// <summary>
        /// The receive and publish threads run: from an accepted Connect until Close.
        /// </summary>
        public bool IsRunning
        {
            get { return this.isRunning; }
        }

        /// <summary>
        /// Stored QoS 1 and 2 publishes are sent only once a subscription was acknowledged on the
        /// connection, so that answers to them find the client subscribed.
        /// </summary>
        public bool PublishAfterSubscription { get; set; }

        /// <summary>
        /// Receives a line for each packet sent and received.
        /// </summary>
        public Action<string> DebugLogMessage { get; set; }

        /// <summary>
        /// QoS 1 and 2 publishes not yet acknowledged by the broker.
        /// </summary>
        public int PendingPublishesCount
        {
            get { return this.persistence.PendingPublishesCount; }
        }

        /// <summary>
        /// A publish was received; QoS 1 and 2 ones count as handled once the handlers return.
        /// </summary>
        public event EventHandler<MqttMsgPublishEventArgs> MqttMsgPublishReceived;

        /// <summary>
        /// A publish was sent (QoS 0) or acknowledged (QoS 1 and 2).
        /// </summary>
        public event EventHandler<MqttMsgPublishedEventArgs> MqttMsgPublished;

        /// <summary>
        /// The broker did not answer a PINGREQ within a keep alive period: the client is closed.
        /// </summary>
        public event EventHandler MqttConnectionTimeout;

        /// <summary>
        /// Nothing was sent for a keep alive period, so the connection is being kept up by a
        /// PINGREQ.
        /// </summary>
        public event EventHandler Idle;

        /// <summary>
        /// The host name is looked up here (the plain channel connects by address); a TLS
        /// connection goes by name, the name its certificate must carry.
        /// </summary>
        public MqttClient(string brokerHostName, int brokerPort, TimeSpan connectTimeout, bool secure, IPersistence persistence)
        {
            IPAddress address;
            if (!IPAddress.TryParse(brokerHostName, out address))
            {
                var addresses = Dns.GetHostAddresses(brokerHostName);
                address = addresses.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork) ?? addresses.First();
            }
            this.brokerHostName = brokerHostName;
            this.brokerIpAddress = address;
            this.brokerPort = brokerPort;
            this.connectTimeout = connectTimeout;
            this.secure = secure;
            this.persistence = persistence;
            this.certificates = new List<X509Certificate2>();
            this.receiveEvent = new MqttReceiveEvent();
            this.responses = new List<MqttMsgBase>();
            this.publishEvent = new AutoResetEvent(false);
            this.errors = new List<Exception>();
        }

        /// <summary>
        /// A CA certificate the broker's certificate may chain to (see MqttNetworkChannel).
        /// </summary>
        public void AddCertificate(X509Certificate2 certificate)
        {
            this.certificates.Add(certificate);
        }

        /// <summary>
        /// Opens the connection and sends CONNECT; the broker's return code is given back, and
        /// only when it is CONN_ACCEPTED does the client run. Opening the channel and the CONNACK
        /// together get the connect timeout: a channel not open by then gives an
        /// MqttConnectionException with a TimeoutException inside, a missing CONNACK an
        /// MqttTimeoutException.
        /// </summary>
        public byte Connect(string clientId, string username, string password, bool willRetain, byte willQosLevel, bool willFlag, string willTopic, string willMessage, bool cleanSession, TimeSpan keepAlivePeriod)
        {
            if (keepAlivePeriod < TimeSpan.Zero || keepAlivePeriod.TotalSeconds > ushort.MaxValue)
                throw new MqttClientException(MqttClientErrorCode.KeepAliveWrong);
            var connectBytes = new MqttMsgConnect(clientId, username, password, willRetain, willQosLevel, willFlag, willTopic, willMessage, cleanSession, (ushort)keepAlivePeriod.TotalSeconds).GetBytes();

            this.persistence.Open(this.brokerHostName, clientId);
            var channel = new MqttNetworkChannel(this.brokerHostName, this.brokerIpAddress, this.brokerPort, this.connectTimeout, this.secure, this.certificates.ToArray());
            this.channel = channel;

            var handshake = Task.Run(() =>
            {
                channel.Connect();
                this.Log("Sending CONNECT");
                this.Send(connectBytes);
                return this.ReceiveMessage();
            });
            MqttMsgBase reply;
            try
            {
                if (!handshake.Wait(this.connectTimeout))
                {
                    bool opened = channel.Connected;
                    // a connect still under way is closed as soon as it ends
                    handshake.ContinueWith(t => CloseChannel(channel));
                    CloseChannel(channel);
                    if (!opened)
                        throw new MqttConnectionException("Connection timeout", new TimeoutException("Connecting to " + this.brokerHostName + ":" + this.brokerPort + " took longer than " + this.connectTimeout));
                    throw new MqttTimeoutException("No CONNACK within " + this.connectTimeout);
                }
                reply = handshake.Result;
            }
            catch (AggregateException e)
            {
                CloseChannel(channel);
                var cause = e.InnerException;
                if (cause is MqttClientException)
                    throw cause;
                throw new MqttConnectionException(cause.Message, cause);
            }

            var connack = reply as MqttMsgConnack;
            if (connack == null)
            {
                CloseChannel(channel);
                if (reply == null)
                    throw new MqttConnectionException("Connection closed by the broker", new IOException("Connection closed by the broker"));
                throw new MqttClientException(MqttClientErrorCode.WrongBrokerMessage);
            }
            this.Log("Received CONNACK return code " + connack.ReturnCode);
            if (connack.ReturnCode != MqttMsgConnack.CONN_ACCEPTED)
            {
                CloseChannel(channel);
                return connack.ReturnCode;
            }

            // a clean session starts with nothing in flight either way
            if (cleanSession)
                this.persistence.Clear();

            this.keepAlivePeriod = (int)keepAlivePeriod.TotalMilliseconds;
            this.pingPending = false;
            this.sentMessageId = -1;
            this.subscribed = false;
            this.closed.Reset();
            this.isConnected = true;
            this.isRunning = true;

            this.eventQueue = new ActionQueue();
            this.eventQueue.Start();
            this.eventQueue.Run(() => this.eventThread = Thread.CurrentThread);
            // publishes the application had not handled when the last connection ended go first
            lock (this.inboundLock)
            {
                foreach (var transaction in this.persistence.GetUnprocessedInboundPublishes())
                {
                    this.DeliverInbound(transaction);
                }
            }

            this.receiveThread = new Thread(this.ReceiveThread) { IsBackground = true, Name = "MqttClient receive" };
            this.publishThread = new Thread(this.PublishThread) { IsBackground = true, Name = "MqttClient publish" };
            this.receiveThread.Start();
            this.publishThread.Start();
            return connack.ReturnCode;
        }

        /// <summary>
        /// Sends DISCONNECT, then closes the client.
        /// </summary>
        public void Disconnect()
        {
            this.Log("Sending DISCONNECT");
            this.Send(new MqttMsgDisconnect().GetBytes());
            this.Close();
        }

        /// <summary>
        /// Closes the channel and stops the threads; what is in flight stays in the persistence.
        /// Returns once the threads have stopped, also when another thread is closing the client
        /// already (e.g. the receive thread on a lost connection), so a new client may open the same
        /// persistence; only the client's own threads don't wait for that.
        /// </summary>
        public void Close()
        {
            var current = Thread.CurrentThread;
            bool closing;
            lock (this.closeLock)
            {
                closing = !this.isRunning;
                this.isRunning = false;
            }
            if (closing)
            {
                if (current != this.receiveThread && current != this.publishThread && current != this.eventThread)
                    this.closed.WaitOne();
                return;
            }
            this.publishEvent.Set();
            CloseChannel(this.channel);

            // Close may run on any of the client's threads: none waits for itself
            if (current != this.receiveThread)
                this.receiveThread.Join();
            if (current != this.publishThread)
                this.publishThread.Join();
            var queue = this.eventQueue;
            if (current != this.eventThread)
                queue.Stop();
            else
                ThreadPool.QueueUserWorkItem(_ => queue.Stop());
            this.isConnected = false;
            this.closed.Set();
            this.Log("Closed");
        }

        public bool AnyErrors
        {
            get
            {
                lock (this.errors)
                {
                    return this.errors.Count > 0 || this.persistence.AnyErrors;
                }
            }
        }

        /// <summary>
        /// Errors met on the client's threads (event handlers, persistence, broker messages) and
        /// those of the persistence.
        /// </summary>
        public IEnumerable<Exception> GetErrors()
        {
            lock (this.errors)
            {
                return this.errors.Concat(this.persistence.GetErrors()).ToList();
            }
        }

        /// <summary>
        /// Sends SUBSCRIBE and waits for the SUBACK: the granted QoS levels, or null when none came.
        /// </summary>
        public byte[] Subscribe(string[] topics, byte[] qosLevels)
        {
            var subscribe = new MqttMsgSubscribe(topics, qosLevels) { MessageId = this.persistence.NextMessageId() };
            this.Log("Sending SUBSCRIBE id " + subscribe.MessageId);
            this.Send(subscribe.GetBytes());
            var suback = this.WaitResponse(MqttMsgBase.MQTT_MSG_SUBACK_TYPE, subscribe.MessageId, ResponseTimeout) as MqttMsgSuback;
            if (suback == null)
                return null;
            this.subscribed = true;
            this.publishEvent.Set();
            return suback.GrantedQoSLevels;
        }

        /// <summary>
        /// Sends UNSUBSCRIBE and waits for the UNSUBACK: its message id, or 0 when none came.
        /// </summary>
        public ushort Unsubscribe(string[] topics)
        {
            var unsubscribe = new MqttMsgUnsubscribe(topics) { MessageId = this.persistence.NextMessageId() };
            this.Log("Sending UNSUBSCRIBE id " + unsubscribe.MessageId);
            this.Send(unsubscribe.GetBytes());
            var unsuback = this.WaitResponse(MqttMsgBase.MQTT_MSG_UNSUBACK_TYPE, unsubscribe.MessageId, ResponseTimeout);
            return (unsuback == null) ? (ushort)0 : unsuback.MessageId;
        }

        /// <summary>
        /// Returns a message id at once. QoS 0 is sent here and reported published; QoS 1 and 2
        /// are stored in the persistence and sent by the publish thread, which reports them
        /// published once acknowledged.
        /// </summary>
        public ushort PublishAsync(string topic, byte[] message, byte qosLevel, bool retain)
        {
            MqttMsgBase.CheckTopic(topic, false);
            MqttMsgBase.CheckQos(qosLevel);
            ushort messageId = this.persistence.NextMessageId();

            if (qosLevel == MqttMsgBase.QOS_LEVEL_AT_MOST_ONCE)
            {
                this.Log("Sending PUBLISH QoS 0 (id " + messageId + ")");
                this.Send(new MqttMsgPublish(topic, message, false, qosLevel, retain).GetBytes());
                this.RaiseEvent(() => this.OnMqttMsgPublished(messageId));
                return messageId;
            }

            OutboundPublishTransaction transaction;
            if (qosLevel == MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE)
                transaction = new QoS1OutboundPublishTransaction();
            else
                transaction = new QoS2OutboundPublishTransaction();
            transaction.MessageId = messageId;
            transaction.Topic = topic;
            transaction.Payload = message;
            transaction.Retain = retain;
            this.persistence.StoreOutboundPublishTransaction(transaction);
            this.publishEvent.Set();
            return messageId;
        }

        #region Publish thread

        /// <summary>
        /// Sends the stored publishes one by one, and keeps the connection alive.
        /// </summary>
        private void PublishThread()
        {
            try
            {
                while (this.isRunning)
                {
                    if (!this.PublishAfterSubscription || this.subscribed)
                        this.ProcessOutboundTransactions();
                    this.KeepAlive();
                    this.publishEvent.WaitOne(this.KeepAliveWait());
                }
            }
            catch (Exception e)
            {
                if (this.isRunning)
                {
                    this.Log("Publish thread: " + e);
                    if (!IsNetworkError(e))
                        this.AddError(e);
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Takes the current outbound transaction of the persistence until there is none: QoS 1
        /// waits for PUBACK; QoS 2 for PUBREC, then PUBREL is sent and PUBCOMP awaited. A PUBLISH
        /// or PUBREL is sent at once on a new connection and again when its answer is late (the
        /// transaction's timeouts); each step is stored, and the transaction is removed when done.
        /// </summary>
        private void ProcessOutboundTransactions()
        {
            OutboundPublishTransaction transaction;
            while (this.isRunning && (transaction = this.persistence.CurrentOutboundTransaction) != null)
            {
                var qos2 = transaction as QoS2OutboundPublishTransaction;
                bool firstOnConnection = (this.sentMessageId != transaction.MessageId);

                if (qos2 == null || !qos2.PubRecReceived)
                {
                    if (firstOnConnection || transaction.PublishResponseTimeoutElapsed(ResponseTimeout))
                    {
                        var publish = transaction.GetMessage();
                        this.Log("Sending PUBLISH QoS " + publish.QosLevel + " id " + publish.MessageId + (publish.DupFlag ? " (again)" : ""));
                        this.Send(publish.GetBytes());
                        this.sentMessageId = transaction.MessageId;
                        transaction.PublishSent = true;
                        transaction.LastPublished = DateTime.Now;
                        this.persistence.StoreOutboundPublishTransaction(transaction);
                    }
                    byte answer = (qos2 == null) ? MqttMsgBase.MQTT_MSG_PUBACK_TYPE : MqttMsgBase.MQTT_MSG_PUBREC_TYPE;
                    if (this.WaitResponse(answer, transaction.MessageId, ResponseTimeout - (DateTime.Now - transaction.LastPublished)) == null)
                        continue;
                    if (qos2 != null)
                    {
                        qos2.PubRecReceived = true;
                        this.persistence.StoreOutboundPublishTransaction(qos2);
                        firstOnConnection = true;
                    }
                }

                if (qos2 != null)
                {
                    if (firstOnConnection || qos2.PubrelResponseTimeoutElapsed(ResponseTimeout))
                    {
                        this.Log("Sending PUBREL id " + qos2.MessageId);
                        this.Send(qos2.GetPubRelMessage().GetBytes());
                        this.sentMessageId = qos2.MessageId;
                        qos2.PubRelSent = true;
                        qos2.LastPubrelSent = DateTime.Now;
                        this.persistence.StoreOutboundPublishTransaction(qos2);
                    }
                    if (this.WaitResponse(MqttMsgBase.MQTT_MSG_PUBCOMP_TYPE, qos2.MessageId, ResponseTimeout - (DateTime.Now - qos2.LastPubrelSent)) == null)
                        continue;
                }

                this.persistence.RemoveOutboundPublishTransaction(transaction);
                ushort messageId = transaction.MessageId;
                this.RaiseEvent(() => this.OnMqttMsgPublished(messageId));
            }
        }

        /// <summary>
        /// Sends PINGREQ once nothing was sent for a keep alive period, and closes the client when
        /// the PINGRESP has not come a keep alive period later.
        /// </summary>
        private void KeepAlive()
        {
            if (this.keepAlivePeriod == 0 || !this.isRunning)
                return;
            bool timedOut = false;
            bool idle = false;
            lock (this.keepAliveLock)
            {
                int now = Environment.TickCount;
                if (this.pingPending)
                {
                    timedOut = (now - this.pingSentTime >= this.keepAlivePeriod);
                }
                else if (now - this.lastSendTime >= this.keepAlivePeriod)
                {
                    this.Log("Sending PINGREQ");
                    this.Send(new MqttMsgPingReq().GetBytes());
                    this.pingPending = true;
                    this.pingSentTime = now;
                    idle = true;
                }
            }
            if (idle)
            {
                this.RaiseEvent(() =>
                {
                    var handler = this.Idle;
                    if (handler != null)
                        handler(this, EventArgs.Empty);
                });
            }
            if (timedOut)
            {
                this.Log("No PINGRESP: connection timeout");
                this.RaiseEvent(() =>
                {
                    var handler = this.MqttConnectionTimeout;
                    if (handler != null)
                        handler(this, EventArgs.Empty);
                });
                this.Close();
            }
        }

        /// <summary>
        /// ms until KeepAlive has something to do.
        /// </summary>
        private int KeepAliveWait()
        {
            if (this.keepAlivePeriod == 0)
                return Timeout.Infinite;
            lock (this.keepAliveLock)
            {
                int since = Environment.TickCount - (this.pingPending ? this.pingSentTime : this.lastSendTime);
                return Math.Max(this.keepAlivePeriod - since, 0);
            }
        }

        #endregion

        #region Receive thread

        /// <summary>
        /// Reads packets until the connection ends, then closes the client.
        /// </summary>
        private void ReceiveThread()
        {
            while (this.isRunning)
            {
                MqttMsgBase message;
                try
                {
                    message = this.ReceiveMessage();
                }
                catch (Exception e)
                {
                    // a read failing because of Close is the normal end of this thread
                    if (this.isRunning && !IsNetworkError(e))
                        this.AddError(e);
                    message = null;
                }
                if (message == null)
                    break;
                this.Log("Received " + message.GetType().Name + " id " + message.MessageId);

                try
                {
                    if (message.Type == MqttMsgBase.MQTT_MSG_PUBLISH_TYPE)
                    {
                        this.OnPublishReceived((MqttMsgPublish)message);
                    }
                    else if (message.Type == MqttMsgBase.MQTT_MSG_PUBREL_TYPE)
                    {
                        this.OnPubrelReceived(message.MessageId);
                    }
                    else if (message.Type == MqttMsgBase.MQTT_MSG_PINGRESP_TYPE)
                    {
                        lock (this.keepAliveLock)
                        {
                            this.pingPending = false;
                        }
                    }
                    else
                    {
                        this.KeepResponse(message);
                        this.receiveEvent.Set(message);
                    }
                }
                catch (Exception e)
                {
                    if (!IsNetworkError(e))
                        this.AddError(e);
                    break;
                }
            }
            if (this.isRunning)
                this.Log("Connection lost");
            this.Close();
        }

        /// <summary>
        /// QoS 1: stored, acknowledged, handed to the application. QoS 2: stored, PUBREC sent,
        /// handed to the application; one sent again (DUP) and still in the history is only
        /// acknowledged again. QoS 0 goes to the application alone.
        /// </summary>
        private void OnPublishReceived(MqttMsgPublish publish)
        {
            if (publish.QosLevel == MqttMsgBase.QOS_LEVEL_AT_MOST_ONCE)
            {
                var args = new MqttMsgPublishEventArgs(publish.MessageId, publish.Topic, publish.Message, publish.DupFlag, publish.QosLevel);
                this.RaiseEvent(() => this.OnMqttMsgPublishReceived(args));
                return;
            }

            if (publish.QosLevel == MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE)
            {
                var transaction = new QoS1InboundPublishTransaction(publish);
                lock (this.inboundLock)
                {
                    this.persistence.StoreInboundPublishTransaction(transaction);
                }
                this.Send(new MqttMsgPuback() { MessageId = publish.MessageId }.GetBytes());
                this.DeliverInbound(transaction);
                return;
            }

            QoS2InboundPublishTransaction received = null;
            lock (this.inboundLock)
            {
                if (!(publish.DupFlag && this.persistence.WasInboundPublishReceived(publish)))
                {
                    received = new QoS2InboundPublishTransaction(publish);
                    this.persistence.StoreInboundPublishTransaction(received);
                }
            }
            this.Send(new MqttMsgPubrec() { MessageId = publish.MessageId }.GetBytes());
            if (received != null)
            {
                received.PubRecSent = true;
                this.DeliverInbound(received);
            }
        }

        /// <summary>
        /// Ends a received QoS 2 delivery with PUBCOMP.
        /// </summary>
        private void OnPubrelReceived(ushort messageId)
        {
            QoS2InboundPublishTransaction transaction;
            lock (this.inboundLock)
            {
                transaction = this.persistence.RetrieveInboundPublishTransaction(messageId) as QoS2InboundPublishTransaction;
            }
            if (transaction != null)
                transaction.PubRelReceived = true;
            this.Send(new MqttMsgPubcomp() { MessageId = messageId }.GetBytes());
            if (transaction != null)
                transaction.PubCompSent = true;
        }

        /// <summary>
        /// Hands a stored publish to the application, and marks it handled once the handlers have
        /// returned without error.
        /// </summary>
        private void DeliverInbound(InboundPublishTransaction transaction)
        {
            var args = new MqttMsgPublishEventArgs(transaction.MessageId, transaction.Topic, transaction.Payload, transaction.DupFlag, transaction.QosLevel);
            this.RaiseEvent(() =>
            {
                this.OnMqttMsgPublishReceived(args);
                lock (this.inboundLock)
                {
                    this.persistence.InboundPublishProcessed(transaction);
                }
            });
        }

        /// <summary>
        /// Reads one packet; null when the broker has closed the connection.
        /// </summary>
        private MqttMsgBase ReceiveMessage()
        {
            var header = new byte[1];
            if (this.channel.Receive(header) < 1)
                return null;

            // remaining length: up to 4 bytes of 7 bits, least significant first
            var digit = new byte[1];
            int length = 0;
            int multiplier = 1;
            do
            {
                if (this.channel.Receive(digit) < 1)
                    return null;
                length += (digit[0] & 0x7F) * multiplier;
                multiplier *= 128;
            } while ((digit[0] & 0x80) != 0 && multiplier <= 128 * 128 * 128);

            var body = new byte[length];
            if (this.channel.Receive(body) < length)
                return null;

            switch ((byte)(header[0] >> 4))
            {
                case MqttMsgBase.MQTT_MSG_CONNACK_TYPE:
                    return MqttMsgConnack.Parse(body);
                case MqttMsgBase.MQTT_MSG_PUBLISH_TYPE:
                    return MqttMsgPublish.Parse(header[0], body);
                case MqttMsgBase.MQTT_MSG_PUBACK_TYPE:
                    return new MqttMsgPuback() { MessageId = MqttMsgBase.ReadMessageId(body, 0) };
                case MqttMsgBase.MQTT_MSG_PUBREC_TYPE:
                    return new MqttMsgPubrec() { MessageId = MqttMsgBase.ReadMessageId(body, 0) };
                case MqttMsgBase.MQTT_MSG_PUBREL_TYPE:
                    return new MqttMsgPubrel() { MessageId = MqttMsgBase.ReadMessageId(body, 0) };
                case MqttMsgBase.MQTT_MSG_PUBCOMP_TYPE:
                    return new MqttMsgPubcomp() { MessageId = MqttMsgBase.ReadMessageId(body, 0) };
                case MqttMsgBase.MQTT_MSG_SUBACK_TYPE:
                    return MqttMsgSuback.Parse(body);
                case MqttMsgBase.MQTT_MSG_UNSUBACK_TYPE:
                    return new MqttMsgUnsuback() { MessageId = MqttMsgBase.ReadMessageId(body, 0) };
                case MqttMsgBase.MQTT_MSG_PINGRESP_TYPE:
                    return new MqttMsgPingResp();
                default:
                    throw new MqttClientException(MqttClientErrorCode.WrongBrokerMessage);
            }
        }

        #endregion

        #region Replies

        private void KeepResponse(MqttMsgBase message)
        {
            lock (this.responses)
            {
                this.responses.Add(message);
                if (this.responses.Count > MaxKeptResponses)
                    this.responses.RemoveAt(0);
            }
        }

        private MqttMsgBase TakeResponse(byte type, ushort messageId)
        {
            lock (this.responses)
            {
                int i = this.responses.FindIndex(x => x.Type == type && x.MessageId == messageId);
                if (i < 0)
                    return null;
                var message = this.responses[i];
                this.responses.RemoveAt(i);
                return message;
            }
        }

        /// <summary>
        /// The broker's reply of that type and id, or null when none came within timeout or the
        /// client closed. MqttReceiveEvent only wakes a waiter already registered, and a broker
        /// nearby may answer before the waiter gets there; so every reply is also kept until
        /// taken, and the wait goes in short slices that look for it (and keep the connection
        /// alive).
        /// </summary>
        private MqttMsgBase WaitResponse(byte type, ushort messageId, TimeSpan timeout)
        {
            int start = Environment.TickCount;
            while (this.isRunning)
            {
                var response = this.TakeResponse(type, messageId);
                if (response != null)
                    return response;
                int left = (int)timeout.TotalMilliseconds - (Environment.TickCount - start);
                if (left <= 0)
                    return null;
                this.receiveEvent.WaitResponse(type, messageId, Math.Min(left, WaitSlice), false);
                this.KeepAlive();
            }
            return null;
        }

        #endregion

        #region Helpers

        private void Send(byte[] bytes)
        {
            lock (this.sendLock)
            {
                this.channel.Send(bytes);
                this.lastSendTime = Environment.TickCount;
            }
        }

        /// <summary>
        /// Runs an event on the event thread; an exception of a handler is kept in the errors.
        /// </summary>
        private void RaiseEvent(Action raise)
        {
            this.eventQueue.Run(() =>
            {
                try
                {
                    raise();
                }
                catch (Exception e)
                {
                    this.Log("Event handler error: " + e);
                    this.AddError(e);
                }
            });
        }

        private void OnMqttMsgPublishReceived(MqttMsgPublishEventArgs args)
        {
            var handler = this.MqttMsgPublishReceived;
            if (handler != null)
                handler(this, args);
        }

        private void OnMqttMsgPublished(ushort messageId)
        {
            var handler = this.MqttMsgPublished;
            if (handler != null)
                handler(this, new MqttMsgPublishedEventArgs(messageId));
        }

        private void AddError(Exception e)
        {
            lock (this.errors)
            {
                this.errors.Add(e);
            }
        }

        private void Log(string message)
        {
            var log = this.DebugLogMessage;
            if (log != null)
                log("MqttClient " + this.brokerHostName + ": " + message);
        }

        private static bool IsNetworkError(Exception e)
        {
            return e is IOException || e is SocketException || e is ObjectDisposedException;
        }

        private static void CloseChannel(MqttNetworkChannel channel)
        {
            try
            {
                channel.Close();
            }
            catch (Exception)
            {
                // closed already, or never opened
            }
        }

        #endregion
    }
}
