namespace Mqtt.Plugin.M2Mqtt.Persistence
{
    /// <summary>
    /// Default in memory - message queue in ram
    /// </summary>
    public class InMemoryPersistenceOptions : IMqttPersistenceOptions
    {
    }
}
