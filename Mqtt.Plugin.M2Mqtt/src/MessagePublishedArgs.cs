namespace Mqtt.Plugin.M2Mqtt
{
    using System;

    /// <summary>
    /// Event args for MQTT message published
    /// </summary>
    public class MessagePublishedArgs : EventArgs
    {
        /// <summary>
        /// Message identifier of the published message
        /// </summary>
        public ushort MessageId;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="messageId">
        /// Message id
        /// </param>
        public MessagePublishedArgs(ushort messageId)
        {
            // The id is the ushort that Publish returns, so a handler can match this event to a
            // specific Publish call.
            MessageId = messageId;
        }
    }
}
