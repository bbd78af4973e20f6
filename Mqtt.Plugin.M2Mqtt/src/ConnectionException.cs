namespace Mqtt.Plugin.M2Mqtt
{
    using System;

    /// <summary>
    /// Exception for when the connection to the broker fails
    /// </summary>
    public class ConnectionException : M2MqttClientException
    {
        public ConnectionException(string message)
            : base(message)
        {
        }

        public ConnectionException(string message, Exception ex)
            : base(message, ex)
        {
        }
    }
}
