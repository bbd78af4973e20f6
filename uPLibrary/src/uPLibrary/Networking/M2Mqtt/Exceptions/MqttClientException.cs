using System;

namespace uPLibrary.Networking.M2Mqtt.Exceptions
{
    /// <summary>
    /// Client-side validation error or unexpected broker message, told by its code
    /// </summary>
    public class MqttClientException : Exception
    {
        public MqttClientErrorCode ErrorCode { get; private set; }

        public MqttClientException(MqttClientErrorCode errorCode)
            : base("MQTT client error: " + errorCode)
        {
            this.ErrorCode = errorCode;
        }
    }
}
