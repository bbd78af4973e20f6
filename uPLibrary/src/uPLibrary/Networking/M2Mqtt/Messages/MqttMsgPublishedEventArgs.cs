using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Event Args class for a PUBLISH delivered to the broker: sent at QoS 0, acknowledged at
    /// QoS 1 and 2
    /// </summary>
    public class MqttMsgPublishedEventArgs : EventArgs
    {
        /// <summary>
        /// Message identifier, as returned by PublishAsync
        /// </summary>
        public ushort MessageId { get; private set; }

        public MqttMsgPublishedEventArgs(ushort messageId)
        {
            this.MessageId = messageId;
        }
    }
}
