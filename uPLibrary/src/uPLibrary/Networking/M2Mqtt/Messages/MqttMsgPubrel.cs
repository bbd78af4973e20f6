namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Class for PUBREL message, the answer to a PUBREC
    /// </summary>
    public class MqttMsgPubrel : MqttMsgBase, IIdentifiedMessage
    {
        public MqttMsgPubrel()
        {
            this.Type = MQTT_MSG_PUBREL_TYPE;
        }

        /// <summary>
        /// Whole packet as sent on the wire
        /// </summary>
        public byte[] GetBytes()
        {
            // MQTT 3.1.1 fixes the flags of PUBREL to 0010: DupFlag is not sent
            return GetIdentifierPacket(0x02);
        }
    }
}
