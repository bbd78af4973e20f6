using System.IO;
using uPLibrary.Networking.M2Mqtt.Exceptions;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Class for CONNECT message from client to broker (MQTT 3.1.1)
    /// </summary>
    public class MqttMsgConnect : MqttMsgBase
    {
        // protocol name and level of MQTT 3.1.1
        internal const string PROTOCOL_NAME = "MQTT";
        internal const byte PROTOCOL_LEVEL = 0x04;

        // connect flags
        private const byte USERNAME_FLAG = 0x80;
        private const byte PASSWORD_FLAG = 0x40;
        private const byte WILL_RETAIN_FLAG = 0x20;
        private const byte WILL_FLAG = 0x04;
        private const byte CLEAN_SESSION_FLAG = 0x02;

        public string ClientId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool WillRetain { get; set; }
        public byte WillQosLevel { get; set; }
        public bool WillFlag { get; set; }
        public string WillTopic { get; set; }
        public string WillMessage { get; set; }
        public bool CleanSession { get; set; }

        /// <summary>
        /// Keep alive period in seconds; 0 turns keep alive off
        /// </summary>
        public ushort KeepAlivePeriod { get; set; }

        public MqttMsgConnect(string clientId, string username, string password, bool willRetain, byte willQosLevel, bool willFlag, string willTopic, string willMessage, bool cleanSession, ushort keepAlivePeriod)
        {
            this.Type = MQTT_MSG_CONNECT_TYPE;
            this.ClientId = clientId;
            this.Username = username;
            this.Password = password;
            this.WillRetain = willRetain;
            this.WillQosLevel = willQosLevel;
            this.WillFlag = willFlag;
            this.WillTopic = willTopic;
            this.WillMessage = willMessage;
            this.CleanSession = cleanSession;
            this.KeepAlivePeriod = keepAlivePeriod;
        }

        /// <summary>
        /// Whole packet as sent on the wire
        /// </summary>
        public byte[] GetBytes()
        {
            // will topic and message go together with the will flag
            if (this.WillFlag && (string.IsNullOrEmpty(this.WillTopic) || this.WillMessage == null))
                throw new MqttClientException(MqttClientErrorCode.WillTopicWrong);
            if (this.WillFlag)
                CheckQos(this.WillQosLevel);

            var body = new MemoryStream();
            WriteString(body, PROTOCOL_NAME);
            body.WriteByte(PROTOCOL_LEVEL);

            // without the will flag, the will QoS and retain bits must stay 0
            byte flags = 0;
            flags |= (this.Username != null) ? USERNAME_FLAG : (byte)0;
            flags |= (this.Password != null) ? PASSWORD_FLAG : (byte)0;
            if (this.WillFlag)
            {
                flags |= this.WillRetain ? WILL_RETAIN_FLAG : (byte)0;
                flags |= (byte)(this.WillQosLevel << 3);
                flags |= WILL_FLAG;
            }
            flags |= this.CleanSession ? CLEAN_SESSION_FLAG : (byte)0;
            body.WriteByte(flags);
            WriteMessageId(body, this.KeepAlivePeriod);

            // payload: client id, will topic and message, user name, password, in this order
            WriteString(body, this.ClientId ?? string.Empty);
            if (this.WillFlag)
            {
                WriteString(body, this.WillTopic);
                WriteString(body, this.WillMessage);
            }
            if (this.Username != null)
                WriteString(body, this.Username);
            if (this.Password != null)
                WriteString(body, this.Password);

            return MakePacket((byte)(MQTT_MSG_CONNECT_TYPE << 4), body.ToArray());
        }
    }
}
