/*
 * Lets one thread block until another thread delivers a matching message. WaitResponse registers
 * an item holding a message type, an id and an unsignaled ManualResetEvent in a shared, locked
 * list, then waits on that event. Set is called with an incoming message. It finds each registered
 * item whose type matches, and whose id also matches when the message carries an id, then stores
 * the message on the item, signals it and drops it from the list. The returned object tells
 * whether the wait ended by a signal or by the timeout, and it carries the message when signaled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    internal class MqttReceiveEvent
    {
        private List<MqttReceiveEventItem> waitingMessagesEvents;

        public MqttReceiveEvent()
        {
            this.waitingMessagesEvents = new List<MqttReceiveEventItem>();
        }

        /// <summary>
        /// The item is registered before WaitOne, so a Set that runs between registration and the
        /// wait still leaves the ManualResetEvent signaled, and WaitOne then returns true at once.
        /// </summary>
        public MqttReceiveEventReturn WaitResponse(byte awaitingMessageType, ushort awaitingMessageId, int timeout, bool exitContext)
        {
            MqttReceiveEventItem waitingMessageEvent = new MqttReceiveEventItem()
            {
                MessageId = awaitingMessageId,
                MessageType = awaitingMessageType,
                Event = new ManualResetEvent(false)
            };
            lock (this.waitingMessagesEvents)
            {
                this.waitingMessagesEvents.Add(waitingMessageEvent);
            }
            if (waitingMessageEvent.Event.WaitOne(timeout, exitContext))
            {
                return new MqttReceiveEventReturn()
                {
                    Signaled = true,
                    ReceivedMessage = waitingMessageEvent.ReceivedMessage
                };
            }
            else
            {
                return new MqttReceiveEventReturn() { Signaled = false };
            }
        }

        public void Set(MqttMsgBase message)
        {
            // A message without an id matches on type alone, so one such message releases every
            // waiter registered for that type.
            Predicate<MqttReceiveEventItem> waitingMessageFinder = x => x.MessageType == message.Type;
            if (message is IIdentifiedMessage)
            {
                ushort receivedMessageId = ((IIdentifiedMessage)message).MessageId;
                waitingMessageFinder = x => ((x.MessageId == receivedMessageId) && (x.MessageType == message.Type));
            }
            lock (this.waitingMessagesEvents)
            {
                // FindAll returns a new list, which is why items can be removed from
                // waitingMessagesEvents inside this loop.
                foreach (var waitingMessageEvent in this.waitingMessagesEvents.FindAll(waitingMessageFinder))
                {
                    waitingMessageEvent.ReceivedMessage = message;
                    waitingMessageEvent.Event.Set();
                    this.waitingMessagesEvents.Remove(waitingMessageEvent);
                }
            }
        }
    }

    internal class MqttReceiveEventItem
    {
        public ushort MessageId { get; set; }
        public byte MessageType { get; set; }
        public ManualResetEvent Event { get; set; }
        public MqttMsgBase ReceivedMessage { get; set; }
    }

    internal class MqttReceiveEventReturn
    {
        public bool Signaled { get; set; }
        public MqttMsgBase ReceivedMessage { get; set; }
    }
}
