namespace Mqtt.Plugin.M2Mqtt.Persistence
{
    /// <summary>
    /// File Persistence options
    /// </summary>
    public class FilePersistenceOptions : IMqttPersistenceOptions
    {
        /// <summary>
        /// Gets or sets where to store the persistence file
        /// </summary>
        public string StoragePath { get; set; }
    }
}
