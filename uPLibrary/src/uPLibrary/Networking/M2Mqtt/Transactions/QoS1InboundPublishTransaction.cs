/*
 * Inbound transaction for a QoS 1 publish; it adds nothing to the fields the base constructor
 * copies.
 */
using System;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt.Transactions
{
    [Serializable]
    public class QoS1InboundPublishTransaction : InboundPublishTransaction
    {
        public QoS1InboundPublishTransaction(MqttMsgPublish publish)
            : base(publish)
        {

        }
    }
}
