/*
 * Carries one received publish to the application's handlers; the client builds it from a parsed
 * packet or a stored inbound transaction, and sets every value once in the constructor.
 */
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Event Args class for PUBLISH message received from broker
    /// </summary>
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public ushort MessageId { get; private set; }
        public string Topic { get; private set; }
        public byte[] Message { get; private set; }
        public bool DupFlag { get; private set; }
        /// <summary>
        /// For QoS 1 and 2, the client marks the publish handled only after every handler has
        /// returned.
        /// </summary>
        public byte QosLevel { get; private set; }

        public MqttMsgPublishEventArgs(ushort messageId, string topic, byte[] message, bool dupFlag, byte qosLevel)
        {
            this.MessageId = messageId;
            this.Topic = topic;
            this.Message = message;
            this.DupFlag = dupFlag;
            this.QosLevel = qosLevel;
        }
    }
}
