/*
 * Routes each IMqttLogger level to the Android log call of matching priority, passing the message
 * through unchanged.
 */
using Android.Util;

namespace Mqtt.Plugin.M2Mqtt.Droid
{
    public class DroidMqttLogger : IMqttLogger
    {
        /// <summary>
        /// Every level logs under this single tag, so one filter on it shows all of this logger's
        /// output.
        /// </summary>
        readonly string LogTag = "MvxDroidMqttClient";

        public void Error(string message)
        {
            Log.Error(LogTag, message);
        }

        public void Warning(string message)
        {
            Log.Warn(LogTag, message);
        }

        public void Info(string message)
        {
            Log.Info(LogTag, message);
        }

        public void Debug(string message)
        {
            Log.Debug(LogTag, message);
        }

        public void Verbose(string message)
        {
            Log.Verbose(LogTag, message);
        }
    }
}
