namespace Mqtt.Plugin.M2Mqtt.Converters
{
    using System.Text;

    /// <summary>
    /// Message text to and from the UTF-8 bytes of an MQTT payload
    /// </summary>
    public static class UTF8PayloadConverter
    {
        public static byte[] ConvertToBytes(string message)
        {
            return Encoding.UTF8.GetBytes(message);
        }

        public static string ConvertFromBytes(byte[] payload)
        {
            return Encoding.UTF8.GetString(payload);
        }
    }
}
