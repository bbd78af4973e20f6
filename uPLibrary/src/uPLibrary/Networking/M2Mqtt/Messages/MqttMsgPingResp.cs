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
    }
}
