namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Class for UNSUBACK message from broker to client
    /// </summary>
    public class MqttMsgUnsuback : MqttMsgBase, IIdentifiedMessage
    {
        public MqttMsgUnsuback()
        {
            this.Type = MQTT_MSG_UNSUBACK_TYPE;
        }
    }
}
