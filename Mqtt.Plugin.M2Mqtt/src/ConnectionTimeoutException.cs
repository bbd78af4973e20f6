namespace Mqtt.Plugin.M2Mqtt
{
    using System;

    /// <summary>
    /// Exception for when connecting to the broker times out
    /// </summary>
    public class ConnectionTimeoutException : ConnectionException
    {
        public ConnectionTimeoutException(string message, Exception ex)
            : base(message, ex)
        {
        }
    }
}
