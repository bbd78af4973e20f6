namespace Mqtt.Plugin.M2Mqtt
{
    /// <summary>
    /// Log that the client writes to, one method per level.
    /// </summary>
    public interface IMqttLogger
    {
        void Error(string message);
        void Warning(string message);
        void Info(string message);
        void Debug(string message);
        void Verbose(string message);
    }
}
