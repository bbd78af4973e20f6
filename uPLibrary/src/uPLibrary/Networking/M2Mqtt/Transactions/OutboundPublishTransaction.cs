/*
 * Base record for an outbound publish. Each QoS subclass rebuilds the message from these fields in
 * GetMessage, and PublishResponseTimeoutElapsed tells whether a given time has passed since
 * LastPublished.
 */
using System;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt.Transactions
{
    [Serializable]
    public abstract class OutboundPublishTransaction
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
        public bool Retain
        {
            get;
            set;
        }
        public bool PublishSent
        {
            get;
            set;
        }
        public DateTime LastPublished
        {
            get;
            set;
        }

        public bool PublishResponseTimeoutElapsed(TimeSpan timeout)
        {
            // A LastPublished still at DateTime.MinValue counts as already timed out. Example:
            // with a 10 s timeout and LastPublished 12 s ago, it returns true.
            if (LastPublished > DateTime.MinValue)
            {
                return DateTime.Now.Subtract(LastPublished) > timeout;
            }
            return true;
        }
        public abstract MqttMsgPublish GetMessage();
    }
}
