namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Class for DISCONNECT message, the last one a client sends before closing the connection
    /// </summary>
    public class MqttMsgDisconnect : MqttMsgBase
    {
        public MqttMsgDisconnect()
        {
            this.Type = MQTT_MSG_DISCONNECT_TYPE;
        }

        /// <summary>
        /// The fixed header alone, with a remaining length of 0
        /// </summary>
        public byte[] GetBytes()
        {
            return MakePacket((byte)(MQTT_MSG_DISCONNECT_TYPE << 4), new byte[0]);
        }
    }
}
