using System.IO;
using uPLibrary.Networking.M2Mqtt.Exceptions;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Class for SUBSCRIBE message from client to broker
    /// </summary>
    public class MqttMsgSubscribe : MqttMsgBase, IIdentifiedMessage
    {
        /// <summary>
        /// Topics to subscribe, wildcards allowed
        /// </summary>
        public string[] Topics { get; set; }

        /// <summary>
        /// QoS level asked for each topic, in the same order
        /// </summary>
        public byte[] QoSLevels { get; set; }

        public MqttMsgSubscribe(string[] topics, byte[] qosLevels)
        {
            this.Type = MQTT_MSG_SUBSCRIBE_TYPE;
            this.Topics = topics;
            this.QoSLevels = qosLevels;
        }

        /// <summary>
        /// Whole packet as sent on the wire
        /// </summary>
        public byte[] GetBytes()
        {
            if (this.Topics == null || this.Topics.Length == 0)
                throw new MqttClientException(MqttClientErrorCode.TopicsEmpty);
            if (this.QoSLevels == null || this.QoSLevels.Length == 0)
                throw new MqttClientException(MqttClientErrorCode.QosLevelsEmpty);
            if (this.Topics.Length != this.QoSLevels.Length)
                throw new MqttClientException(MqttClientErrorCode.TopicsQosLevelsNotMatch);

            var body = new MemoryStream();
            WriteMessageId(body, this.MessageId);
            for (int i = 0; i < this.Topics.Length; i++)
            {
                CheckTopic(this.Topics[i], true);
                CheckQos(this.QoSLevels[i]);
                WriteString(body, this.Topics[i]);
                body.WriteByte(this.QoSLevels[i]);
            }
            // MQTT 3.1.1 fixes the flags of SUBSCRIBE to 0010
            return MakePacket((byte)((MQTT_MSG_SUBSCRIBE_TYPE << 4) | 0x02), body.ToArray());
        }
    }
}
