namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Class for PINGREQ message, sent to keep the connection alive
    /// </summary>
    public class MqttMsgPingReq : MqttMsgBase
    {
        public MqttMsgPingReq()
        {
            this.Type = MQTT_MSG_PINGREQ_TYPE;
        }

        /// <summary>
        /// The fixed header alone, with a remaining length of 0
        /// </summary>
        public byte[] GetBytes()
        {
            return MakePacket((byte)(MQTT_MSG_PINGREQ_TYPE << 4), new byte[0]);
        }
    }
}
