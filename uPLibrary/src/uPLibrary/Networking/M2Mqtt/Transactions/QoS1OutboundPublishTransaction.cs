/*
 * Each call builds a new at-least-once publish from the stored topic, payload, retain flag and
 * MessageId, with PublishSent passed alongside them.
 */
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt.Transactions
{
    [System.Serializable]
    public class QoS1OutboundPublishTransaction : OutboundPublishTransaction
    {
        #region OutboundPublishTransaction Members

        public override MqttMsgPublish GetMessage()
        {
            return new MqttMsgPublish(Topic, Payload, PublishSent, MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE, Retain) { MessageId = MessageId };
        }

        #endregion
    }
}
