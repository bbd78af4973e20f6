namespace Mqtt.Plugin.M2Mqtt
{
    using System;
    using Mqtt.Plugin.M2Mqtt.Persistence;

    /// <summary>
    /// Options for instantiating a new MQ Telemetry Transport clientt
    /// </summary>
    public class MqttClientOptions
    {
        /// <summary>
        /// A time to wait before timing out on Connect
        /// </summary>
        public TimeSpan ConnectTimeout { get; set; }

        /// <summary>
        /// Keep alive interval for the client
        /// </summary>
        public TimeSpan KeepAliveInterval { get; set; }

        /// <summary>
        /// Where outgoing messages are stored
        /// </summary>
        public IMqttPersistenceOptions Persistence { get; set; }

        /// <summary>
        /// If the subscription should be done right after a connect
        /// </summary>
        public bool PublishAfterSubscription { get; set; }

        /// <summary>
        /// If debug logging should be enabled.
        /// </summary>
        public bool DebugLogEnabled { get; set; }

        /// <summary>
        /// The default client options.
        /// </summary>
        /// <returns>
        /// The default client options.
        /// </returns>
        public static MqttClientOptions Default()
        {
            // Defaults are a 10 second connect timeout, a 30 second keep-alive and queued messages
            // held in memory. PublishAfterSubscription and DebugLogEnabled stay false.
            return new MqttClientOptions
                       {
                           ConnectTimeout = TimeSpan.FromSeconds(10),
                           KeepAliveInterval = TimeSpan.FromSeconds(30),
                           Persistence =
                               new InMemoryPersistenceOptions()
                                    {
                                    },
                       };
        }
    }
}
