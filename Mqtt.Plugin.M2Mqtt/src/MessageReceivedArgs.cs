namespace Mqtt.Plugin.M2Mqtt
{
    using System;
    using Cirrious.CrossCore;

    /// <summary>
    /// Event args for MQTT messages published by the subscribed topics.
    /// </summary>
    public class MessageReceivedArgs : EventArgs
    {
        /// <summary>
        /// Message Id
        /// </summary>
        public int MessageId;

        /// <summary>
        /// Topic
        /// </summary>
        public string Topic;

        /// <summary>
        /// Message
        /// </summary>
        public string Message;

        /// <summary>
        /// Whether the QoS level that has been sent on the Topic
        /// The lower the QOS larger the chance the message has not been delivered.
        /// </summary>
        public int QosLevel;

        /// <summary>
        /// Determines whether the message is a duplicate.
        /// duplicate only relevanent if QOS of 1 or 2
        /// </summary>
        public bool IsDuplicate { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="messageId">Messageid</param>
        /// <param name="topic">Topic</param>
        /// <param name="message">Message</param>
        /// <param name="qos">QOS</param>
        /// <param name="isDuplicate">
        /// Is duplicated.
        /// </param>
        public MessageReceivedArgs(int messageId, string topic, string message, int qos, bool isDuplicate)
        {
            // MessageId and QosLevel are int here while Publish and Subscribe use ushort and byte,
            // so values received widen into these fields.
            MessageId = messageId;
            Topic = topic;
            Message = message;
            QosLevel = qos;
            // IsDuplicate is only meaningful when QosLevel is 1 or 2.
            IsDuplicate = isDuplicate;
        }
    }
}
