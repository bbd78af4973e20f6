namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Class for PINGRESP message, the broker's answer to a PINGREQ
    /// </summary>
    public class MqttMsgPingResp : MqttMsgBase
    {
        public MqttMsgPingResp()
        {
            this.Type = MQTT_MSG_PINGRESP_TYPE;
        }

        /// <summary>
        /// The fixed header alone, with a remaining length of 0
        /// </summary>
        public override byte[] GetBytes()
        {
            return MakePacket((byte)(MQTT_MSG_PINGRESP_TYPE << 4), new byte[0]);
        }
    }
}
