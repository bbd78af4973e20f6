namespace Mqtt.Plugin.M2Mqtt.Persistence
{
    /// <summary>
    /// Where the client keeps its queued messages; the client builds the store from the options type.
    /// </summary>
    public interface IMqttPersistenceOptions
    {
    }
}
