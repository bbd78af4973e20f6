using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Class for SUBACK message from broker to client
    /// </summary>
    public class MqttMsgSuback : MqttMsgBase, IIdentifiedMessage
    {
        /// <summary>
        /// QoS level granted for each topic of the SUBSCRIBE, in its order; 0x80 marks a refused
        /// topic
        /// </summary>
        public byte[] GrantedQoSLevels { get; set; }

        public MqttMsgSuback()
        {
            this.Type = MQTT_MSG_SUBACK_TYPE;
        }

        /// <summary>
        /// Body: message id, then one return code per topic.
        /// </summary>
        internal static MqttMsgSuback Parse(byte[] body)
        {
            var msg = new MqttMsgSuback() { MessageId = ReadMessageId(body, 0) };
            msg.GrantedQoSLevels = new byte[body.Length - 2];
            Array.Copy(body, 2, msg.GrantedQoSLevels, 0, msg.GrantedQoSLevels.Length);
            return msg;
        }
    }
}
