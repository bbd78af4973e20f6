namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Class for PUBACK message, the acknowledgement of a QoS 1 PUBLISH
    /// </summary>
    public class MqttMsgPuback : MqttMsgBase, IIdentifiedMessage
    {
        public MqttMsgPuback()
        {
            this.Type = MQTT_MSG_PUBACK_TYPE;
        }

        /// <summary>
        /// Whole packet as sent on the wire
        /// </summary>
        public byte[] GetBytes()
        {
            return GetIdentifierPacket(0x00);
        }
    }
}
