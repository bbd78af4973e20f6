/*
 * Inbound transaction for a QoS 2 publish. It adds three flags for the PUBREC, PUBREL and PUBCOMP
 * steps of the exactly-once exchange. The base constructor fills every other field, and the flags
 * start false.
 */
using System;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt.Transactions
{
    [Serializable]
    public class QoS2InboundPublishTransaction : InboundPublishTransaction
    {
        #region Instance Attributes

        public bool PubRecSent
        {
            get;
            set;
        }
        public bool PubRelReceived
        {
            get;
            set;
        }
        public bool PubCompSent
        {
            get;
            set;
        }
        #endregion Instance Attributes

        public QoS2InboundPublishTransaction(MqttMsgPublish publish)
            : base(publish)
        {

        }
    }
}
