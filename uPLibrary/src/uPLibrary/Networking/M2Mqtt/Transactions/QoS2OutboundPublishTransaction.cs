/*
 * Outbound transaction for a QoS 2 publish. Besides rebuilding the publish, it tracks the PUBREC
 * and PUBREL steps and builds the PUBREL for the same MessageId.
 */
using System;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt.Transactions
{
    [Serializable]
    public class QoS2OutboundPublishTransaction : OutboundPublishTransaction
    {
        #region Instance Attributes
        public bool PubRecReceived
        {
            get;
            set;
        }
        public bool PubRelSent
        {
            get;
            set;
        }
        public DateTime LastPubrelSent
        {
            get;
            set;
        }
        #endregion Instance Attributes

        public bool PubrelResponseTimeoutElapsed(TimeSpan timeout)
        {
            // An unset LastPubrelSent at DateTime.MinValue makes this true at once; otherwise it
            // is true when more than timeout has passed since then.
            return (LastPubrelSent.Add(timeout) < DateTime.Now);
        }

        #region OutboundPublishTransaction Members

        public override MqttMsgPublish GetMessage()
        {
            return new MqttMsgPublish(Topic, Payload, PublishSent, MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE, Retain) { MessageId = MessageId };
        }
        #endregion

        public MqttMsgPubrel GetPubRelMessage()
        {
            // DupFlag follows PubRelSent, so the PUBREL is marked as a duplicate once an earlier
            // one has been recorded as sent.
            return new MqttMsgPubrel() { MessageId = MessageId, DupFlag = PubRelSent };
        }
    }
}
