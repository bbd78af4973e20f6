using System;

namespace uPLibrary.Networking.M2Mqtt.Exceptions
{
    /// <summary>
    /// The broker did not answer in time
    /// </summary>
    public class MqttTimeoutException : Exception
    {
        public MqttTimeoutException(string message)
            : base(message)
        {
        }
    }
}
