using System.IO;
using uPLibrary.Networking.M2Mqtt.Exceptions;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Class for UNSUBSCRIBE message from client to broker
    /// </summary>
    public class MqttMsgUnsubscribe : MqttMsgBase, IIdentifiedMessage
    {
        /// <summary>
        /// Topics to unsubscribe, as they were subscribed
        /// </summary>
        public string[] Topics { get; set; }

        public MqttMsgUnsubscribe(string[] topics)
        {
            this.Type = MQTT_MSG_UNSUBSCRIBE_TYPE;
            this.Topics = topics;
        }

        /// <summary>
        /// Whole packet as sent on the wire
        /// </summary>
        public byte[] GetBytes()
        {
            if (this.Topics == null || this.Topics.Length == 0)
                throw new MqttClientException(MqttClientErrorCode.TopicsEmpty);

            var body = new MemoryStream();
            WriteMessageId(body, this.MessageId);
            foreach (var topic in this.Topics)
            {
                CheckTopic(topic, true);
                WriteString(body, topic);
            }
            // MQTT 3.1.1 fixes the flags of UNSUBSCRIBE to 0010
            return MakePacket((byte)((MQTT_MSG_UNSUBSCRIBE_TYPE << 4) | 0x02), body.ToArray());
        }
    }
}
