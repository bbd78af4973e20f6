namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Class for PUBREC message, the first acknowledgement of a QoS 2 PUBLISH
    /// </summary>
    public class MqttMsgPubrec : MqttMsgBase, IIdentifiedMessage
    {
        public MqttMsgPubrec()
        {
            this.Type = MQTT_MSG_PUBREC_TYPE;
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
