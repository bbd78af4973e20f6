/*
 * Records one received MQTT publish. It copies the publish's id, topic, flags and QoS, keeps the
 * same payload array, and stamps the local arrival time. InHistory and ProcessedByApplication
 * flags are kept for later bookkeeping.
 */
using System;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt.Transactions
{
    [Serializable]
    public abstract class InboundPublishTransaction
    {
        public ushort MessageId
        {
            get;
            set;
        }
        public string Topic
        {
            get;
            set;
        }
        public byte[] Payload
        {
            get;
            set;
        }
        public bool DupFlag
        {
            get;
            set;
        }
        public byte QosLevel
        {
            get;
            set;
        }
        public bool Retain
        {
            get;
            set;
        }
        public DateTime ReceivedDate
        {
            get;
            set;
        }
        public bool InHistory
        {
            get;
            set;
        }
        /// <summary>
        /// Set to true by InMemoryPersistence.InboundPublishProcessed, which also takes the
        /// transaction out of the processing list.
        /// </summary>
        public bool ProcessedByApplication
        {
            get;
            set;
        }

        /// <summary>
        /// Sets only ReceivedDate, leaving MessageId at 0, Topic and Payload null, and every flag
        /// false.
        /// </summary>
        public InboundPublishTransaction()
        {
            ReceivedDate = DateTime.Now;
        }
        public InboundPublishTransaction(MqttMsgPublish publish)
        {
            this.MessageId = publish.MessageId;
            this.Topic = publish.Topic;
            this.Payload = publish.Message;
            this.DupFlag = publish.DupFlag;
            this.QosLevel = publish.QosLevel;
            this.Retain = publish.Retain;
            this.ReceivedDate = DateTime.Now;
        }
    }
}
