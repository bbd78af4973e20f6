/*
 * Keeps MQTT publish state in memory. Outbound transactions sit in a queue plus a single current
 * slot: StoreOutboundPublishTransaction fills the slot when it is empty, the
 * CurrentOutboundTransaction getter refills it from the head of the queue, and the Remove
 * overloads clear it when its id is removed. Each inbound publish goes into two lists. One is a
 * history capped at three entries, read by WasInboundPublishReceived and the Retrieve methods. The
 * other is a processing list that InboundPublishProcessed drains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using uPLibrary.Networking.M2Mqtt.Messages;
using uPLibrary.Networking.M2Mqtt.Transactions;

namespace uPLibrary.Networking.M2Mqtt.Persistence
{
    public class InMemoryPersistence : IPersistence
    {
        /// <summary>
        /// Static, so every instance draws ids from one counter, and Clear on any instance resets
        /// it to 0 for all of them.
        /// </summary>
        private static UInt16 MessageIdCounter;
        /// <summary>
        /// This may or may not also be in OutboundMessages: StoreOutboundPublishTransaction leaves
        /// it in the list, while the CurrentOutboundTransaction getter takes it out.
        /// </summary>
        private OutboundPublishTransaction _currentOutboundTransaction;
        private List<OutboundPublishTransaction> OutboundMessages;
        private List<InboundPublishTransaction> InboundPublishesHistory;
        private List<InboundPublishTransaction> ProcessingInboundPublishes;
        /// <summary>
        /// Entries beyond this count are dropped oldest first from InboundPublishesHistory, which
        /// limits how far back duplicate detection reaches.
        /// </summary>
        readonly int MaxInboundPublishHistoryItems = 3;

        public bool AnyErrors
        {
            get
            {
                return false;
            }
        }
        public IEnumerable<Exception> GetErrors()
        {
            return new List<Exception>();
        }
        public OutboundPublishTransaction CurrentOutboundTransaction
        {
            get
            {
                lock (OutboundMessages)
                {
                    // The slot is refilled only when empty, so the same transaction is returned
                    // until a Remove call with its id clears it. Example: storing A then B gives
                    // list [A, B] and current A; removing A leaves [B] with no current; the next
                    // get makes B current and leaves the list empty.
                    if (_currentOutboundTransaction == null && OutboundMessages.Count > 0)
                    {
                        _currentOutboundTransaction = OutboundMessages.First();
                        OutboundMessages.RemoveAt(0);
                    }
                    return _currentOutboundTransaction;
                }
            }
        }
        public InMemoryPersistence()
        {
            InboundPublishesHistory = new List<InboundPublishTransaction>();
            ProcessingInboundPublishes = new List<InboundPublishTransaction>();
            OutboundMessages = new List<OutboundPublishTransaction>();
            _currentOutboundTransaction = null;
        }
        /// <summary>
        /// Counts only the queued list, not a current transaction the getter has already taken out
        /// of it.
        /// </summary>
        public int PendingPublishesCount
        {
            get
            {
                return OutboundMessages.Count;
            }
        }

        public void Open(string brokerAddress, string clientId)
        {
            return;
        }

        public UInt16 NextMessageId()
        {
            // Wraps after 65535 to 1, then continues 2, 3, and so on; the first id after start or
            // Clear is 1.
            if (MessageIdCounter >= UInt16.MaxValue)
            {
                MessageIdCounter = 1;
            }
            else
            {
                MessageIdCounter += 1;
            }
            return MessageIdCounter;
        }

        public void StoreOutboundPublishTransaction(OutboundPublishTransaction transaction)
        {
            lock (OutboundMessages)
            {
                // A transaction whose MessageId is already queued replaces the queued one in its
                // position instead of being added a second time.
                if (!IsStored(transaction))
                {
                    OutboundMessages.Add(transaction);
                }
                else
                {
                    int index = IndexOf(transaction);
                    OutboundMessages[index] = transaction;
                }

                // A stored transaction becomes current only when none is current, so a later store
                // never replaces the current reference.
                if (_currentOutboundTransaction == null)
                {
                    _currentOutboundTransaction = transaction;
                }
            }
        }

        private bool IsStored(OutboundPublishTransaction transaction)
        {
            return OutboundMessages.Any(x => x.MessageId == transaction.MessageId);
        }

        public void RemoveOutboundPublishTransaction(UInt16 messageId)
        {
            OutboundPublishTransaction transactionToRemove = null;
            lock (OutboundMessages)
            {
                // The list is searched before the current slot. The removal itself is delegated to
                // the object overload after this lock is released; that overload locks again and
                // matches by MessageId.
                int index = IndexOf(messageId);
                if (index >= 0)
                {
                    transactionToRemove = OutboundMessages[index];
                }
                else if (_currentOutboundTransaction != null && _currentOutboundTransaction.MessageId == messageId)
                {
                    transactionToRemove = _currentOutboundTransaction;
                }
            }
            if (transactionToRemove != null)
            {
                RemoveOutboundPublishTransaction(transactionToRemove);
            }
        }

        public void RemoveOutboundPublishTransaction(OutboundPublishTransaction transaction)
        {
            lock (OutboundMessages)
            {
                int index = IndexOf(transaction);

                // Nothing in the list with this id means nothing is removed from the list; current
                // is still cleared when its id matches.
                if (index < 0)
                {
                    if (_currentOutboundTransaction != null && _currentOutboundTransaction.MessageId == transaction.MessageId)
                    {
                        _currentOutboundTransaction = null;
                    }
                    return;
                }

                OutboundMessages.RemoveAt(index);
                if (_currentOutboundTransaction != null && _currentOutboundTransaction.MessageId == transaction.MessageId)
                {
                    _currentOutboundTransaction = null;
                }
            }
        }
        /// <summary>
        /// Both IndexOf overloads return the position of the first entry with the given MessageId,
        /// skipping null entries, or -1 when there is none; every caller here holds the
        /// OutboundMessages lock.
        /// </summary>
        private int IndexOf(UInt16 messageId)
        {
            int n = 0;
            foreach (OutboundPublishTransaction msg in OutboundMessages)
            {
                if (msg != null && msg.MessageId == messageId)
                {
                    return n;
                }
                n++;
            }
            return -1;
        }

        private int IndexOf(OutboundPublishTransaction transaction)
        {
            int n = 0;
            foreach (OutboundPublishTransaction msg in OutboundMessages)
            {
                if (msg != null && msg.MessageId == transaction.MessageId)
                {
                    return n;
                }
                n++;
            }
            return -1;
        }
        /// <summary>
        /// A publish counts as already received only when id, topic and payload bytes all match a
        /// stored history entry; the same id with a different payload is treated as new.
        /// </summary>
        public bool WasInboundPublishReceived(MqttMsgPublish message)
        {
            return InboundPublishesHistory.Any(x => x.MessageId == message.MessageId && x.Topic == message.Topic && x.Payload.SequenceEqual(message.Message));
        }
        /// <summary>
        /// A transaction evicted from the history stays in the processing list. Example: after a
        /// fourth store, the first entry leaves the history but GetUnprocessedInboundPublishes
        /// still returns it until InboundPublishProcessed runs.
        /// </summary>
        public void StoreInboundPublishTransaction(InboundPublishTransaction transaction)
        {
            InboundPublishesHistory.Add(transaction);
            ProcessingInboundPublishes.Add(transaction);
            if (InboundPublishesHistory.Count > MaxInboundPublishHistoryItems)
            {
                InboundPublishesHistory.RemoveAt(0);
            }
        }

        public InboundPublishTransaction RetrieveInboundPublishTransaction(MqttMsgPublish message)
        {
            // Uses First, so it throws InvalidOperationException when no history entry matches.
            return InboundPublishesHistory.First(x => x.MessageId == message.MessageId && x.Topic == message.Topic && x.Payload.SequenceEqual(message.Message));
        }

        public InboundPublishTransaction RetrieveInboundPublishTransaction(UInt16 messageId)
        {
            // Returns null when no history entry has this id, and the oldest matching entry when
            // several do.
            return InboundPublishesHistory.FirstOrDefault(x => x.MessageId == messageId);
        }

        public List<InboundPublishTransaction> GetUnprocessedInboundPublishes()
        {
            return new List<InboundPublishTransaction>(ProcessingInboundPublishes);
        }

        public void InboundPublishProcessed(InboundPublishTransaction transaction)
        {
            transaction.ProcessedByApplication = true;
            ProcessingInboundPublishes.Remove(transaction);
        }
        public List<OutboundPublishTransaction> GetOutboundTransactions()
        {
            List<OutboundPublishTransaction> result = new List<OutboundPublishTransaction>(OutboundMessages);
            if (_currentOutboundTransaction != null)
            {
                // The current transaction is put at the front unless a transaction with its id
                // already heads the copied list.
                if (result.Count < 1 || _currentOutboundTransaction.MessageId != result[0].MessageId)
                {
                    result.Insert(0, _currentOutboundTransaction);
                }
            }

            return result;
        }
        /// <summary>
        /// Empties both outbound and inbound state and restarts ids, so the next NextMessageId call
        /// returns 1.
        /// </summary>
        public void Clear()
        {
            MessageIdCounter = 0;
            _currentOutboundTransaction = null;
            OutboundMessages.Clear();
            InboundPublishesHistory.Clear();
            ProcessingInboundPublishes.Clear();
        }
    }
}
