namespace Mqtt.Plugin.M2Mqtt
{
    using System.Collections.Generic;

    /// <summary>
    /// Options for connecting to a broker
    /// </summary>
    public class MqttConnectionOptions
    {
        public MqttConnectionOptions()
        {
            Certificates = new List<string>();
        }

        public string BrokerAddress { get; set; }

        public int BrokerPort { get; set; }

        /// <summary>
        /// If the connection runs over TLS, with the certificates added to the client.
        /// </summary>
        public bool Secure { get; set; }

        /// <summary>
        /// Paths of the certificate files added to the client of a secure connection.
        /// </summary>
        public List<string> Certificates { get; set; }

        public string ClientId { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Passed as the connect's will-retain flag.
        /// </summary>
        public bool Retain { get; set; }

        public bool CleanSession { get; set; }
    }
}
