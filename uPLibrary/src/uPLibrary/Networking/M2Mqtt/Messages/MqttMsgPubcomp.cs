namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Class for PUBCOMP message, the answer to a PUBREL that ends a QoS 2 delivery
    /// </summary>
    public class MqttMsgPubcomp : MqttMsgBase, IIdentifiedMessage
    {
        public MqttMsgPubcomp()
        {
            this.Type = MQTT_MSG_PUBCOMP_TYPE;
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
