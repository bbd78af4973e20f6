namespace Mqtt.Plugin.M2Mqtt
{
    using System;

    /// <summary>
    /// Client exception.
    /// </summary>
    public class M2MqttClientException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public M2MqttClientException()
            : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">
        /// </param>
        public M2MqttClientException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">
        /// </param>
        /// <param name="ex">
        /// </param>
        public M2MqttClientException(string message, Exception ex)
            : base(message, ex)
        {
        }
    }
}
