using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Mqtt.Plugin.M2Mqtt.Persistence;
using uPLibrary.Networking.M2Mqtt.Messages;
using System.Net.Sockets;
using uPLibrary.Networking.M2Mqtt.Persistence;
using uPLibrary.Networking.M2Mqtt.Exceptions;
using Mqtt.Plugin.M2Mqtt.Converters;
using Android.App;
using System.IO;
using Uri = Android.Net.Uri;
using System.Security.Cryptography.X509Certificates;

namespace Mqtt.Plugin.M2Mqtt.Droid
{
    /// <summary>
    /// Wraps one M2Mqtt client, which exists only between a successful connect and Disconnect; a
    /// null client means disconnected and ready for a new Connect.
    /// </summary>
    public class MvxDroidMqttClient : IMqttClient
    {

        #region Private members

        
        private uPLibrary.Networking.M2Mqtt.MqttClient client;

        #endregion

        #region IMqttClient implementation

        /// <summary>
        /// general client options
        /// </summary>
        /// <value>The client options.</value>
        public MqttClientOptions ClientOptions { get; set; }
        /// <summary>
        /// connection options
        /// </summary>
        /// <value>The connect options.</value>
        public MqttConnectionOptions ConnectOptions { get; set; }
        /// <summary>
        /// logger to use for internal logging
        /// </summary>
        /// <value>The log.</value>
        public IMqttLogger Log { get; set; }

        public MvxDroidMqttClient()
        {
            // Defaults to the Android log and default client options, so ConnectOptions is the
            // only thing a caller must set before Connect.
            this.Log = new DroidMqttLogger();
            this.ClientOptions = MqttClientOptions.Default();
        }

        public bool IsConnected
        {
            get  { return (client != null && this.client.IsConnected); }
        }

        /// <summary>
        /// Called when a message is published to an exchange.
        /// </summary>
        public event EventHandler<MessagePublishedArgs> MessagePublished;

        /// <summary>
        /// Called when a message was received from a queue.
        /// </summary>
        public event EventHandler<MessageReceivedArgs> MessageReceived;

        /// <summary>
        /// Called when the connection to the broker times out.
        /// </summary>
        public event EventHandler ConnectionTimeout;

        /// <summary>
        /// Called when the underlying client becomes idle.
        /// </summary>
        public event EventHandler Idle;

        /// <summary>
        /// Connect to the server with the options
        /// </summary>
        /// <exception cref="ConnectionRefusedException">if the server refused the connection</exception>
        /// <exception cref="NotConnectedException">if the client is unable to connect to the broker</exception>
        /// <exception cref="M2MqttClientException">if something else went wrong</exception>
        public void Connect()
        {
            // A second Connect while connected is only logged, so callers may call it repeatedly
            // without checking IsConnected.
            if (this.client != null && this.client.IsConnected)
            {
                Log.Warning("Client is already connected");
                return;
            }

            if (this.ClientOptions == null || this.ConnectOptions == null)
            {
                throw new M2MqttClientException("Options not set");
            }

            // A client left non-null but not connected must be cleared with Disconnect first,
            // otherwise its events and persistence would stay attached.
            if (this.client != null)
            {
                throw new M2MqttClientException("Client wasn't disconnected correctly.");
            }

            _Connect();
        }

        /// <summary>
        /// Connection steps run in order: persistence, client construction, debug log,
        /// certificates, event binding, then the connect call. Certificates and handlers must be in
        /// place before Connect so the TLS handshake and early messages see them.
        /// </summary>
        private void _Connect()
        {
            Log.Debug("Getting persistence object");
            // Runs outside the try block, so a missing or unknown persistence option surfaces as
            // its own argument exception rather than being wrapped as a connection error.
            var persistenceObject = this.GetPersistenceObject();

            try
            {
                Log.Debug("Initializing client");
                this.client = new uPLibrary.Networking.M2Mqtt.MqttClient(
                    this.ConnectOptions.BrokerAddress,
                    this.ConnectOptions.BrokerPort,ClientOptions.ConnectTimeout,
                    this.ConnectOptions.Secure,
                    persistenceObject
                );
                this.client.PublishAfterSubscription = ClientOptions.PublishAfterSubscription;
                if (ClientOptions.DebugLogEnabled)
                {
                    Log.Debug("Enabling debug log");
                    this.client.DebugLogMessage = (message) => {
                        Log.Debug(message);
                    };
                }
                else
                {
                    // An empty delegate is assigned instead of leaving it unset, so the client
                    // always has a logger to call.
                    this.client.DebugLogMessage = (message) => {};
                }

                if (this.ConnectOptions.Secure)
                {
                    Log.Debug("Setting certificates");
                    SetCertificates();
                }
                
                BindEvents();

                Log.Debug("Connecting");
                // Will flag and QoS arguments are passed although the will topic and message are
                // null and the will flag is false, so no will message is registered.
                var retValue = client.Connect(
                    this.ConnectOptions.ClientId,
                    this.ConnectOptions.UserName ,
                    this.ConnectOptions.Password ,
                    this.ConnectOptions.Retain,
                    MqttMsgConnect.QOS_LEVEL_AT_LEAST_ONCE,
                    false,
                    null,
                    null,
                    this.ConnectOptions.CleanSession , this.ClientOptions.KeepAliveInterval);

                // Any return code other than accepted is turned into an exception, so a normal
                // return from this method means the broker accepted the session.
                if (retValue != MqttMsgConnack.CONN_ACCEPTED)
                {
                    throw new ConnectionRefusedException(retValue);
                }
                else
                {
                    Log.Debug("Connected");
                }
            }
            catch (Exception e)
            {
                // On failure the client is closed only if its threads are running; the field
                // itself stays set, so a later Connect throws until Disconnect is called.
                if (this.client != null && this.client.IsRunning)
                {
                    DisposeConnection();
                }
                // Failures are mapped to the plugin's own exceptions: timeouts, including a
                // timeout wrapped inside a connection exception, become
                // ConnectionTimeoutException, socket and connection errors become
                // ConnectionException, and a refusal is rethrown as is.
                if (e is TimeoutException || e is uPLibrary.Networking.M2Mqtt.Exceptions.MqttTimeoutException)
                {
                    throw new ConnectionTimeoutException("Connection timeout",e);
                }
                else if (e is SocketException)
                {
                    throw new ConnectionException(e.Message, e);
                }
                else if (e is uPLibrary.Networking.M2Mqtt.Exceptions.MqttConnectionException)
                {
                    if (e.InnerException is TimeoutException) {
                        throw new ConnectionTimeoutException("Connection timeout", e);
                    }
                    throw new ConnectionException(e.Message, e);
                }
                else if (e is ConnectionRefusedException)
                {
                    throw e;
                }

                throw new M2MqttClientException("Error connecting to broker: " + e.Message, e);
            }
        }

        // set certificates into client if it's needed
        private void SetCertificates()
        {
            foreach (var cert in ConnectOptions.Certificates)
            {
                // Each entry is a path inside the app's assets, not the file system.
                client.AddCertificate(new X509Certificate2(GetBytesFromFile(cert)));
            }
        }

        private byte[] GetBytesFromFile(string certificateFilePath)
        {
            var input = Application.Context.Assets.Open(certificateFilePath);
            var ms = new MemoryStream();
            input.CopyTo(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// A new persistence object is built on every call from the option type; only the in-memory
        /// and file option types are supported.
        /// </summary>
        private IPersistence GetPersistenceObject()
        {
            if (this.ClientOptions.Persistence == null)
            {
                throw new ArgumentNullException("Persistence option was not set.");
            }

            if (this.ClientOptions.Persistence is Persistence.InMemoryPersistenceOptions)
            {
                return new uPLibrary.Networking.M2Mqtt.Persistence.InMemoryPersistence();
            }
            else if (this.ClientOptions.Persistence is Persistence.FilePersistenceOptions)
            {
                return new uPLibrary.Networking.M2Mqtt.Persistence.FilePersistence(
                    (this.ClientOptions.Persistence as Persistence.FilePersistenceOptions).StoragePath
                    );
            }

            throw new ArgumentException("Unknown persistence type.");
        }

        /// <summary>
        /// Disconnect from the broker
        /// </summary>
        public void Disconnect()
        {
            // Each step is tried separately and failures are only logged, so the events are always
            // unbound and the client always cleared, even when the socket is already closed.
            Log.Debug("MvxDroidMqttClient.Disconnect");
            //some times the client is disconnected, but the client object is still not null
            //We can try to make a disconnect anyway, as the close will only be performed when the sockets are open. If we get an exception,
            //the connection must be already closed
            // disconnect it
            if (this.client == null) { 
                Log.Debug("MvxDroidMqttClient.Disconnect: there is no client");
                return; 
            }
            try
            {
                Log.Verbose("MvxDroidMqttClient.Disconnect: disconnecting client");
                this.client.Disconnect();
            }
            catch (Exception disconnectException)
            {
                Log.Debug("Could not disconnect mqtt client. " + disconnectException);
            }

            try {
                Log.Verbose("MvxDroidMqttClient.Disconnect: disposing connection");
                DisposeConnection();
            } catch(Exception closeException) {
                Log.Debug("Could not close mqtt client. " + closeException);
            }

            Log.Verbose("MvxDroidMqttClient.Disconnect: unbinding events");
            UnbindEvents();
            this.client = null;
            Log.Verbose("MvxDroidMqttClient.Disconnect: done.");
        }

        private void DisposeConnection()
        {
            client.Close();
        }

        private void BindEvents()
        {
            this.client.MqttMsgPublishReceived += OnMessageReceived;
            this.client.MqttMsgPublished += OnMessagePublished;
            this.client.MqttConnectionTimeout += OnConnectionTimeout;
            this.client.Idle += OnIdle;
        }

        private void UnbindEvents()
        {
            this.client.MqttMsgPublishReceived -= OnMessageReceived;
            this.client.MqttMsgPublished -= OnMessagePublished;
            this.client.MqttConnectionTimeout -= OnConnectionTimeout;
            this.client.Idle -= OnIdle;
        }

        public bool AnyErrors { 
            get { return client != null && client.AnyErrors; }
        }

        /// <summary>
        /// List the async errors encountered by the client.
        /// </summary>
        /// <returns>The errors.</returns>
        public IEnumerable<Exception> GetErrors()
        {
            // Unlike AnyErrors, this throws when no client exists.
            return this.client.GetErrors();
        }

        /// <summary>
        /// The number of messages waiting to be confirmed by a broker.
        /// </summary>
        public int PendingPublishesCount
        {
            get
            {
                if (client == null || !client.IsConnected)
                {
                    throw new NotConnectedException("client must be connected to access this property");
                }
                return client.PendingPublishesCount;
            }
        }

        public List<string> GetPendingPublishes()
        {
            // Opens a separate persistence instance keyed by broker address and client id, so with
            // file persistence this reads the stored unsent messages without a connection. With
            // in-memory persistence the new store starts empty.
            IPersistence persistence = this.GetPersistenceObject();
            persistence.Open(this.ConnectOptions.BrokerAddress, this.ConnectOptions.ClientId);
            return persistence.GetOutboundTransactions().Select(x => UTF8PayloadConverter.ConvertFromBytes(x.Payload)).ToList();

        }

        private void CheckClient()
        {
            // Async errors gathered by the client are reported on the next operation: each one is
            // logged, then a general exception is thrown.
            if (client == null || !client.IsConnected)
            {
                throw new NotConnectedException();
            }
            if (AnyErrors)
            {
                //if there were async errors, log them, and throw error
                foreach (var error in client.GetErrors())
                {
                    Log.Error("client async error: " + error);
                }
                throw new Exception("client had async errors");
            }
        }

        /// <summary>
        /// Subscribe to the specified topics with the qos.
        /// Will throw an exception if the client isn't connected
        /// Will throw an exception if there were async errors
        /// </summary>
        /// <param name="topics">Topics.</param>
        /// <param name="qos">Qos.</param>
        public void Subscribe(string[] topics, byte[] qos)
        {
            CheckClient();
            byte[] result;
            try
            {
                result = client.Subscribe(topics, qos);
            }
            catch (System.IO.IOException error)
            {
                // IO and disposed-object failures mean the connection was lost mid-call, so both
                // are reported as not connected.
                throw (new NotConnectedException("Subscription failed",error));
            }
            catch (ObjectDisposedException error)
            {
                throw (new NotConnectedException("Subscription failed",error));
            }


            // A null or empty grant list is treated as no SUBACK having arrived in time.
            if (result == null || result.Length < 1)
            {
                throw new System.TimeoutException("Timeout subscribing to topics.");
            }
        }

        /// <summary>
        /// Unsubscribe the specified topics.
        /// Will throw error if the client isn't connected.
        /// Will throw error if there were any async erorrs
        /// </summary>
        /// <param name="topics">Topics.</param>
        public void Unsubscribe(string[] topics)
        {
            CheckClient();
            ushort result;

            try
            {
                result = client.Unsubscribe(topics);
            }
            catch (System.IO.IOException error)
            {
                throw (new NotConnectedException("Unsubscribe failed", error));
            }
            catch (ObjectDisposedException error)
            {
                throw (new NotConnectedException("Unsubscribe failed", error));
            }

            // A zero message id is treated as no UNSUBACK having arrived in time.
            if (result == 0)
            {
                throw new System.TimeoutException("Timeout unsubscribing to topics.");
            }
        }

        /// <summary>
        /// Publish the specified topic, message and qos.
        /// Will throw an error if the client isn't connected
        /// Will throw error if there were any async errors
        /// </summary>
        /// <param name="topic">Topic.</param>
        /// <param name="message">Message.</param>
        /// <param name="qos">Qos.</param>
        public ushort Publish(string topic, string message, byte qos)
        {

            CheckClient();

            // Returns the message id without waiting for the broker; the confirmation arrives
            // later through MessagePublished. The retain flag is always false.
            return client.PublishAsync(topic, UTF8PayloadConverter.ConvertToBytes(message), qos, false);

        }

        #endregion

        #region Event handling

        void OnMessagePublished(object sender, MqttMsgPublishedEventArgs e)
        {
            if (MessagePublished != null)
            {
                MessagePublished(this, new MessagePublishedArgs(e.MessageId));
            }
        }

        void OnMessageReceived(object sender, MqttMsgPublishEventArgs e)
        {
            if (MessageReceived != null)
            {
                string messageAsString;

                // A null or empty payload is passed on as an empty string instead of going through
                // the converter.
                if (e.Message == null || e.Message.Length == 0)
                {
                    messageAsString = string.Empty;
                }
                else
                {
                    messageAsString  = UTF8PayloadConverter.ConvertFromBytes(e.Message);
                }

                MessageReceived(this, new MessageReceivedArgs(
                    e.MessageId,
                    e.Topic,
                    messageAsString,
                    e.QosLevel,
                    e.DupFlag
                ));
            }
        }

        void OnConnectionTimeout(object sender, EventArgs e)
        {
            if (ConnectionTimeout!= null)
            {
                ConnectionTimeout(this, new EventArgs());
            }
        }

        void OnIdle(object sender, EventArgs e)
        {
            if (Idle!= null)
            {
                Idle(this, new EventArgs());
            }
        }

        #endregion
    }
}
