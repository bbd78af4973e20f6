/*
 * Implements IMqttLogger by adding a fixed tag to each message and handing it to the Mvx tracer.
 */
namespace Mqtt.Plugin.M2Mqtt
{
    using Cirrious.CrossCore;

    /// <summary>
    /// Default logger that takes MVX tracer to put out logs.
    /// </summary>
    public class DefaultMqttLogger : IMqttLogger
    {
        private readonly string LogTag = "M2MqttPlugin - ";

        public void Error(string message)
        {
            Mvx.Error(LogTag + message);
        }

        public void Warning(string message)
        {
            Mvx.Warning(LogTag + message);
        }

        public void Info(string message)
        {
            Mvx.Trace(LogTag + message);
        }

        /// <summary>
        /// Info, Debug and Verbose all go to Mvx.Trace, so their output looks the same.
        /// </summary>
        public void Debug(string message)
        {
            Mvx.Trace(LogTag + message);
        }

        public void Verbose(string message)
        {
            Mvx.Trace(LogTag + message);
        }
    }
}
