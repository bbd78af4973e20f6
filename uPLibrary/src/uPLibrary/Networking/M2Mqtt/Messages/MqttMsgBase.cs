using System;
using System.IO;
using System.Text;
using uPLibrary.Networking.M2Mqtt.Exceptions;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Base class for all MQTT 3.1.1 control packets: the fixed header fields and the encoding
    /// shared by the packets.
    /// </summary>
    public abstract class MqttMsgBase
    {
        #region Constants...

        // message types, as in bits 7-4 of the fixed header
        internal const byte MQTT_MSG_CONNECT_TYPE = 0x01;
        internal const byte MQTT_MSG_CONNACK_TYPE = 0x02;
        internal const byte MQTT_MSG_PUBLISH_TYPE = 0x03;
        internal const byte MQTT_MSG_PUBACK_TYPE = 0x04;
        internal const byte MQTT_MSG_PUBREC_TYPE = 0x05;
        internal const byte MQTT_MSG_PUBREL_TYPE = 0x06;
        internal const byte MQTT_MSG_PUBCOMP_TYPE = 0x07;
        internal const byte MQTT_MSG_SUBSCRIBE_TYPE = 0x08;
        internal const byte MQTT_MSG_SUBACK_TYPE = 0x09;
        internal const byte MQTT_MSG_UNSUBSCRIBE_TYPE = 0x0A;
        internal const byte MQTT_MSG_UNSUBACK_TYPE = 0x0B;
        internal const byte MQTT_MSG_PINGREQ_TYPE = 0x0C;
        internal const byte MQTT_MSG_PINGRESP_TYPE = 0x0D;
        internal const byte MQTT_MSG_DISCONNECT_TYPE = 0x0E;

        /// <summary>
        /// QoS levels
        /// </summary>
        public const byte QOS_LEVEL_AT_MOST_ONCE = 0x00;
        public const byte QOS_LEVEL_AT_LEAST_ONCE = 0x01;
        public const byte QOS_LEVEL_EXACTLY_ONCE = 0x02;

        // the remaining length takes at most 4 bytes of 7 bits each
        internal const int MAX_REMAINING_LENGTH = 268435455;

        #endregion

        /// <summary>
        /// Message type
        /// </summary>
        public byte Type { get; set; }

        /// <summary>
        /// Duplicate message flag
        /// </summary>
        public bool DupFlag { get; set; }

        /// <summary>
        /// Quality of Service level
        /// </summary>
        public byte QosLevel { get; set; }

        /// <summary>
        /// Retain message flag
        /// </summary>
        public bool Retain { get; set; }

        /// <summary>
        /// Message identifier; 0 for packets that carry none
        /// </summary>
        public ushort MessageId { get; set; }

        /// <summary>
        /// Puts the fixed header (first byte and remaining length) before the variable header and
        /// payload.
        /// </summary>
        protected static byte[] MakePacket(byte firstByte, byte[] rest)
        {
            if (rest.Length > MAX_REMAINING_LENGTH)
                throw new ArgumentException("Packet too long: " + rest.Length + " bytes");

            var packet = new MemoryStream(rest.Length + 5);
            packet.WriteByte(firstByte);
            // 7 bits per byte, least significant first; the high bit says another byte follows
            int length = rest.Length;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                if (length > 0)
                    digit |= 0x80;
                packet.WriteByte(digit);
            } while (length > 0);
            packet.Write(rest, 0, rest.Length);
            return packet.ToArray();
        }

        /// <summary>
        /// Packet made of the fixed header and the message identifier only (PUBACK, PUBREC,
        /// PUBREL, PUBCOMP).
        /// </summary>
        protected byte[] GetIdentifierPacket(byte flags)
        {
            return MakePacket((byte)((this.Type << 4) | flags), new byte[] { (byte)(this.MessageId >> 8), (byte)(this.MessageId & 0xFF) });
        }

        /// <summary>
        /// Writes a UTF-8 string prefixed by its length in two bytes, most significant first.
        /// </summary>
        internal static void WriteString(Stream stream, string text)
        {
            WriteBinary(stream, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Writes binary data prefixed by its length in two bytes, most significant first.
        /// </summary>
        internal static void WriteBinary(Stream stream, byte[] data)
        {
            if (data.Length > ushort.MaxValue)
                throw new ArgumentException("Field too long: " + data.Length + " bytes");
            stream.WriteByte((byte)(data.Length >> 8));
            stream.WriteByte((byte)(data.Length & 0xFF));
            stream.Write(data, 0, data.Length);
        }

        internal static void WriteMessageId(Stream stream, ushort messageId)
        {
            stream.WriteByte((byte)(messageId >> 8));
            stream.WriteByte((byte)(messageId & 0xFF));
        }

        internal static ushort ReadMessageId(byte[] body, int index)
        {
            return (ushort)((body[index] << 8) | body[index + 1]);
        }

        /// <summary>
        /// Reads a length-prefixed UTF-8 string at index and moves index past it.
        /// </summary>
        internal static string ReadString(byte[] body, ref int index)
        {
            int length = ReadMessageId(body, index);
            string text = Encoding.UTF8.GetString(body, index + 2, length);
            index += 2 + length;
            return text;
        }

        /// <summary>
        /// A topic to publish on, or to subscribe to when wildcards are allowed: not empty and at
        /// most 65535 bytes.
        /// </summary>
        internal static void CheckTopic(string topic, bool wildcardsAllowed)
        {
            if (string.IsNullOrEmpty(topic) || Encoding.UTF8.GetByteCount(topic) > ushort.MaxValue)
                throw new MqttClientException(MqttClientErrorCode.TopicLength);
            if (!wildcardsAllowed && (topic.IndexOf('#') >= 0 || topic.IndexOf('+') >= 0))
                throw new MqttClientException(MqttClientErrorCode.TopicWildcard);
        }

        internal static void CheckQos(byte qosLevel)
        {
            if (qosLevel > QOS_LEVEL_EXACTLY_ONCE)
                throw new MqttClientException(MqttClientErrorCode.QosNotAllowed);
        }
    }
}
