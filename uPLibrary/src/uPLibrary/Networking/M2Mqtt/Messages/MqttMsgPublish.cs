using System;
using System.IO;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Class for PUBLISH message, in both directions
    /// </summary>
    public class MqttMsgPublish : MqttMsgBase, IIdentifiedMessage
    {
        /// <summary>
        /// Message topic
        /// </summary>
        public string Topic { get; set; }

        /// <summary>
        /// Message data
        /// </summary>
        public byte[] Message { get; set; }

        private MqttMsgPublish()
        {
            this.Type = MQTT_MSG_PUBLISH_TYPE;
        }

        /// <summary>
        /// The message id is set apart, and only QoS 1 and 2 send it.
        /// </summary>
        public MqttMsgPublish(string topic, byte[] message, bool dupFlag, byte qosLevel, bool retain)
            : this()
        {
            this.Topic = topic;
            this.Message = message;
            this.DupFlag = dupFlag;
            this.QosLevel = qosLevel;
            this.Retain = retain;
        }

        /// <summary>
        /// Whole packet as sent on the wire
        /// </summary>
        public byte[] GetBytes()
        {
            CheckTopic(this.Topic, false);
            CheckQos(this.QosLevel);

            var body = new MemoryStream();
            WriteString(body, this.Topic);
            if (this.QosLevel > QOS_LEVEL_AT_MOST_ONCE)
                WriteMessageId(body, this.MessageId);
            if (this.Message != null)
                body.Write(this.Message, 0, this.Message.Length);

            // flags: DUP in bit 3, QoS in bits 2-1, RETAIN in bit 0
            byte first = (byte)((MQTT_MSG_PUBLISH_TYPE << 4) | (this.QosLevel << 1));
            first |= this.DupFlag ? (byte)0x08 : (byte)0;
            first |= this.Retain ? (byte)0x01 : (byte)0;
            return MakePacket(first, body.ToArray());
        }

        /// <summary>
        /// Reads a PUBLISH from its first byte and the rest of the packet: topic, message id if QoS
        /// is above 0, then the payload up to the end.
        /// </summary>
        internal static MqttMsgPublish Parse(byte firstByte, byte[] body)
        {
            var msg = new MqttMsgPublish()
            {
                DupFlag = (firstByte & 0x08) != 0,
                QosLevel = (byte)((firstByte >> 1) & 0x03),
                Retain = (firstByte & 0x01) != 0
            };
            int index = 0;
            msg.Topic = ReadString(body, ref index);
            if (msg.QosLevel > QOS_LEVEL_AT_MOST_ONCE)
            {
                msg.MessageId = ReadMessageId(body, index);
                index += 2;
            }
            msg.Message = new byte[body.Length - index];
            Array.Copy(body, index, msg.Message, 0, msg.Message.Length);
            return msg;
        }
    }
}
