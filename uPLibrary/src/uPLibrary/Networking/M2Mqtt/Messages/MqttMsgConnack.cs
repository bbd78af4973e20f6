namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Class for CONNACK message from broker to client
    /// </summary>
    public class MqttMsgConnack : MqttMsgBase
    {
        /// <summary>
        /// Return code of an accepted connection; 1 to 5 tell why a connection was refused
        /// </summary>
        public const byte CONN_ACCEPTED = 0x00;

        /// <summary>
        /// Return code for CONNACK message
        /// </summary>
        public byte ReturnCode { get; set; }

        public MqttMsgConnack()
        {
            this.Type = MQTT_MSG_CONNACK_TYPE;
        }

        /// <summary>
        /// Body: acknowledge flags (bit 0 = session present), then the return code.
        /// </summary>
        internal static MqttMsgConnack Parse(byte[] body)
        {
            return new MqttMsgConnack() { ReturnCode = body[1] };
        }
    }
}
