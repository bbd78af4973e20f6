namespace Mqtt.Plugin.M2Mqtt
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// MQTT Client
    /// </summary>
    public interface IMqttClient
    {
        /// <summary>
        /// Gets or sets the configuration for the client
        /// </summary>
        MqttClientOptions ClientOptions { get; set; }

        /// <summary>
        /// Gets or sets the configuration for connecting.
        /// </summary>
        MqttConnectionOptions ConnectOptions { get; set; }

        /// <summary>
        /// A log being provided to the client - default is plugins one.
        /// </summary>
        IMqttLogger Log { get; set; }

        /// <summary>
        /// If conneced to a broker.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// If the client has any exceptions
        /// </summary>
        bool AnyErrors { get; }

        /// <summary>
        /// Gets any errors that have occured
        /// </summary>
        /// <returns>Collection of exceptions</returns>
        IEnumerable<Exception> GetErrors();

        /// <summary>
        /// Gets the number of pending publish messages
        /// </summary>
        /// <returns>
        /// pending count
        /// </returns>
        int PendingPublishesCount { get; }

        /// <summary>
        /// Gets a list of topics that have failed to publish
        /// </summary>
        /// <returns>
        /// List of topics that are queued for publish
        /// </returns>
        List<string> GetPendingPublishes();

        /// <summary>
        /// Connects the MQTT Broker
        /// </summary>
        void Connect();

        /// <summary>
        /// Disconnects from the brokers
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Subscribes to a topics
        /// </summary>
        /// <param name="topics">Topics to appear in</param>
        /// <param name="qos">The Qos level to publish the topics with</param>
        void Subscribe(string[] topics, byte[] qos);

        /// <summary>
        /// Unsubscribes from recieving messages on the specified topic
        /// </summary>
        /// <param name="topics">Topics to unsubscribe from</param>
        void Unsubscribe(string[] topics);

        /// <summary>
        /// Publishes a message on the broker
        /// </summary>
        /// <param name="topic">Topic in broker to place message</param>
        /// <param name="message">The payload</param>
        /// <param name="qos">The QOS level of the publish. Millage varies based on broker.</param>
        /// <returns>Message id in which the publish will use</returns>
        ushort Publish(string topic, string message, byte qos);

        /// <summary>
        /// When a message has been publised to a topic
        /// </summary>
        event EventHandler<MessagePublishedArgs> MessagePublished;

        /// <summary>
        /// When the client recieves message at a given topic
        /// </summary>
        event EventHandler<MessageReceivedArgs> MessageReceived;

        /// <summary>
        /// When the client disconnects because the timeout interval has exceeded
        /// </summary>
        event EventHandler ConnectionTimeout;

        /// <summary>
        /// When the client is idling the connection
        /// Useful to let your app know.
        /// </summary>
        event EventHandler Idle;
    }
}
