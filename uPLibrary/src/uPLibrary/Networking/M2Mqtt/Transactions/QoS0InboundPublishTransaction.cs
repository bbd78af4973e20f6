/*
 * Inbound transaction for a QoS 0 publish; it adds nothing to the fields the base constructor
 * copies.
 */
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt.Transactions
{
    [System.Serializable]
    public class QoS0InboundPublishTransaction : InboundPublishTransaction
    {
        public QoS0InboundPublishTransaction(MqttMsgPublish publish)
            : base(publish)
        {
        }
    }
}
