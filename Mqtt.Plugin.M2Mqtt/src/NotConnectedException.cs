namespace Mqtt.Plugin.M2Mqtt
{
    using System;

    /// <summary>
    /// Exception for when a action was made without being connected first
    /// </summary>
    public class NotConnectedException : M2MqttClientException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NotConnectedException()
            : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">
        /// </param>
        public NotConnectedException(string message)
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
        public NotConnectedException(string message, Exception ex)
            : base(message, ex)
        {
        }
    }
}
