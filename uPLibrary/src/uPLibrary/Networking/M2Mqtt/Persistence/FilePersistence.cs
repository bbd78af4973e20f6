using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using uPLibrary.Networking.M2Mqtt.Transactions;
using System.IO;
using uPLibrary.Networking.M2Mqtt.Messages;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace uPLibrary.Networking.M2Mqtt.Persistence
{
    /// <summary>
    /// File based persistence
    /// </summary>
    public class FilePersistence : IPersistence
    {
        private const string LogTag = "[MqttFilePersistence] ";
        private const string MessageIdFileName = "current-message-id.ushort";
        private const string CurrentOutboundFileName = "current-outbound";
        private const string QoS1FileExtension = ".qos1trans";
        private const string QoS2FileExtension = ".qos2trans";

        /// <summary>
        /// Prefix for message ids on inbound messages to differentiate with outbound message ids when writing to disk.
        /// </summary>
        private const string InboundFilePerfix = "inpub-";

        /// <summary>
        /// Prefix for message ids on outbound messages to differentiate with inbound message ids when writing to disk.
        /// </summary>
        private const string OutboundFilePerfix = "outpub-";
        private List<Exception> errors;

        /// <summary>
        /// Are there any errors?
        /// </summary>
        public bool AnyErrors
        {
            get { return errors != null && errors.Count > 0; }
        }

        /// <summary>
        /// Return any errors which happened on load.
        /// </summary>
        public IEnumerable<Exception> GetErrors()
        {
            return errors ?? new List<Exception>();
        }

        /// <summary>
        /// Device data path.
        /// </summary>
        string BasePath;

        /// <summary>
        /// Session path.
        /// </summary>
        string SessionPath;


        private string brokerDirectoryName;
        private string clientDirectoryName;



        /// <summary>
        /// Current message id counter that is stored in memory.
        /// </summary>
        private ushort MessageIdCounter;

        /// <summary>
        /// Cached outbound transaction in memory.
        /// </summary>
        private OutboundPublishTransaction _currentOutboundTransaction;

        /// <summary>
        /// Return the cached outbound transaction; when none is cached, the first one in the queue
        /// is taken out of the queue, cached and returned.
        /// </summary>
        public OutboundPublishTransaction CurrentOutboundTransaction
        {
            get
            {
                // The queue is locked so two callers cannot both take the head; the returned field
                // is read after the lock is released.
                lock(OutboundTransactions)
                {
                    if (_currentOutboundTransaction == null 
                        && OutboundTransactions.Count > 0)
                    {
                        // The head is moved into the cache and written to the current-outbound
                        // file; from then on it is no longer in OutboundTransactions, so
                        // PendingPublishesCount no longer counts it.
                        _currentOutboundTransaction = OutboundTransactions.First();
                        OutboundTransactions.RemoveAt(0);
                        // The outpub- file of the taken transaction is left on disk, so after a
                        // restart it is loaded both as the cached transaction and back into the
                        // queue.
                        WriteCurrentOutboundFile(_currentOutboundTransaction);
                    }
                }

                return _currentOutboundTransaction;
            }
        }



        /// <summary>
        /// A Lock Object to only return one MessageId at a time from NextMessageId()
        /// </summary>
        private object messageIdLock = new object();

        /// <summary>
        /// Return the next message id we should be using to be safe when messages are stored on disk in case of a restart.
        /// </summary>
        public ushort NextMessageId()
        {
            lock (messageIdLock)
            {
                // check for overflow starting from one, a value of one will still follow the overflow.
                if (MessageIdCounter >= ushort.MaxValue)
                {
                    MessageIdCounter = 1;
                }
                else
                {
                    // do after the overflow check
                    MessageIdCounter++;
                }

                // The counter is written to disk before the id is returned, so after a restart the
                // next id continues from the last one handed out instead of reusing ids that may
                // still be in pending files.
                WriteFile(MessageIdFileName, MessageIdCounter);
                return MessageIdCounter;
            }
        }

        /// <summary>
        /// The number of inbound publish transactions that we will persist to speed up checking for existance when
        /// receiving new inbound publishes so as to prevent duplicates.
        /// </summary>
        private readonly int MaxInboundPublishHistoryItems = 3;

        /// <summary>
        /// All inbound publishes that were successful, and not being hadled by app callback yet, but the app
        /// will be checked for duplicate handling by looking for a record in a limited history.
        /// </summary>
        private List<InboundPublishTransaction> InboundPublishesHistory;

        /// <summary>
        /// All inbound publishes that have not yet been processed by the applications callback
        /// </summary>
        private List<InboundPublishTransaction> ProcessingInboundPublishes;

        /// <summary>
        /// Did we receive this publish before and do we have a comms record of it?
        /// QoS2
        ///    Fired by OnPublishReceived()
        ///    Registered to PIRCOMP\/PUBREL consumer nack
        ///    Registered to PIRCOMP\/PUBREL consumer ack
        /// </summary>
        public bool WasInboundPublishReceived(MqttMsgPublish message)
        {            
            lock (InboundPublishesHistory)
            {
                // A redelivery counts as a duplicate only if message id, topic and payload bytes
                // all match; the id alone is not enough because ids wrap around and are reused.
                return InboundPublishesHistory.Any(x => 
                                                           x.MessageId == message.MessageId 
                                                        && x.Topic == message.Topic
                                                        && x.Payload.SequenceEqual(message.Message));
            }

        }

        /// <summary>
        /// Store the successful inbound communications for persistence, we will add to our cache of known publishes so
        /// we can check for duplicates if we get a redelivery request, then add to our interrupted application
        /// data in case we don't complete the app side calling back with success, in which case we will store the
        /// successful comms for future checking for duplicates.
        /// QoS2
        ///    Registered to PIRCOMM\/PUBREL consumer success
        /// </summary>
        public void StoreInboundPublishTransaction(InboundPublishTransaction transaction)
        {
            lock (InboundPublishesHistory)
            {
                // InHistory is set before WriteFile so the stored file records that the entry
                // belongs to history when it is reloaded.
                transaction.InHistory = true;
                InboundPublishesHistory.Add(transaction);
                ProcessingInboundPublishes.Add(transaction);
                WriteFile(transaction);
                // Trimming runs after the new entry is written, so with three entries already
                // held, adding a fourth drops the oldest.
                RemoveOldInboundHistory();
            }
        }

        /// <summary>
        /// Obtain the details from our history so we don't have to resend the actual message for redelivery.
        /// QoS2
        ///    Fired by OnPublishReceived()
        /// </summary>
        public InboundPublishTransaction RetrieveInboundPublishTransaction(MqttMsgPublish message)
        {            
            lock (InboundPublishesHistory)
            {
                // First throws InvalidOperationException when no entry matches, so callers are
                // expected to check WasInboundPublishReceived first.
                return InboundPublishesHistory.First(x =>
                                                        x.MessageId == message.MessageId 
                                                        && x.Topic == message.Topic
                                                        && x.Payload.SequenceEqual(message.Message));
            }
        }

        /// <summary>
        /// Obtain the details from our history based on message id.
        /// </summary>
        public InboundPublishTransaction RetrieveInboundPublishTransaction(ushort messageId)
        {
            lock (InboundPublishesHistory)
            {
                // Unlike the overload above, this returns null when no history entry has the id.
                return InboundPublishesHistory.FirstOrDefault(x =>  x.MessageId == messageId);
            }
        }

        /// <summary>
        /// Remove inbound publish transaction(s) older than MaxInboundPublishHistoryItems
        /// </summary>
        private void RemoveOldInboundHistory()
        {
            // History is trimmed oldest first down to three entries; entries were added in arrival
            // order, so index 0 is the oldest.
            while (InboundPublishesHistory.Count > MaxInboundPublishHistoryItems)
            {
                var oldHistory = InboundPublishesHistory[0];
                InboundPublishesHistory.RemoveAt(0);
                // InHistory is cleared before the file check so that a later
                // InboundPublishProcessed sees it and deletes the file itself.
                oldHistory.InHistory = false;
                Cirrious.CrossCore.Mvx.Trace("FPIFRD - transaction {2}, history:{0} processed:{1} - removing from history", oldHistory.InHistory, oldHistory.ProcessedByApplication, oldHistory.MessageId);

                // A file is only deleted once the entry has both left history and been processed
                // by the app; an unprocessed entry keeps its file so it can be handed back to the
                // app after a restart.
                if (oldHistory.ProcessedByApplication)
                {
                    RemoveFile(oldHistory);
                }
            }
        }

        /// <summary>
        /// Get a list of unprocessed publishes so they can be re-handled by the apps callbacks
        /// QoS2
        ///   Registered to Connector.Connect()
        /// </summary>
        public List<InboundPublishTransaction> GetUnprocessedInboundPublishes()
        {
            return new List<InboundPublishTransaction>(ProcessingInboundPublishes);
        }

        /// <summary>
        /// Once fully handled on the recipients end (apps callbacks have been returned), we remove from unprocessed, 
        /// however we stay in history until the history limit forces us to remove
        /// </summary>
        /// <param name="transaction"></param>
        public void InboundPublishProcessed(InboundPublishTransaction transaction)
        {
            lock (InboundPublishesHistory)
            {
                
                transaction.ProcessedByApplication = true;
                Cirrious.CrossCore.Mvx.Trace("FPIFRD - transaction {2}, history:{0} processed:{1} - processed by app", transaction.InHistory, transaction.ProcessedByApplication, transaction.MessageId);
                ProcessingInboundPublishes.Remove(transaction);
                // The mirror of RemoveOldInboundHistory: if the entry already fell out of history,
                // nothing needs its file any more; otherwise the file is rewritten so
                // ProcessedByApplication=true survives a restart.
                if (!transaction.InHistory)
                {
                    RemoveFile(transaction);
                }
                else
                {
                    WriteFile(transaction);
                }
                
            }
        }

        /// <summary>
        /// Storage for outbound transactions that didn't complete comms protocol i.e we were disconnected 
        /// during QoS1 or QoS2 publishing, or received a QoS2 reply before sending complete to send to
        /// broker, or we needed to retain it because the consumer side failed or some other failure
        /// resulted in the need to redeliver at a later date.
        /// </summary>
        private List<OutboundPublishTransaction> OutboundTransactions;
        
        /// <summary>
        /// Returns the number of pending transactions.
        /// </summary>
        public int PendingPublishesCount
        {
            get 
            { 
                return OutboundTransactions.Count; 
            }
        }

        /// <summary>
        /// Store the outbound transaction for persistence incase of interruption or crash.
        /// </summary>
        public void StoreOutboundPublishTransaction(OutboundPublishTransaction transaction)
        {
            lock(OutboundTransactions)
            {

                // Add to in memory or replace
                if (!IsStored(transaction))
                {
                    OutboundTransactions.Add(transaction);
                }
                else
                {
                    var i = IndexOf(transaction);
                    OutboundTransactions[i] = transaction;
                }

                
                // store to persistent memory
                WriteFile(transaction);

                // check to see if the transaction in cahce should be replaced with the current one.
                if (_currentOutboundTransaction != null 
                    && _currentOutboundTransaction.MessageId == transaction.MessageId)
                {
                    WriteCurrentOutboundFile(transaction);
                }


            }
        }

        /// <summary>
        /// Is the transaction stored in our outbound storage?
        /// </summary>
        private bool IsStored(OutboundPublishTransaction transaction)
        {
            lock(OutboundTransactions)
            {
                return OutboundTransactions.Any(x => x.MessageId == transaction.MessageId);
            }
        }

        /// <summary>
        /// Remove the outbound transaction from the persistence store
        /// </summary>
        public void RemoveOutboundPublishTransaction(ushort messageId)
        {
            lock(OutboundTransactions)
            {
                var i = IndexOf(messageId);
                // An unknown id is ignored. A cached transaction that was already taken off the
                // queue is cleared here together with its files.
                if (i < 0
                    && _currentOutboundTransaction != null
                    && _currentOutboundTransaction.MessageId == messageId)
                {
                    RemoveFile(_currentOutboundTransaction);
                    RemoveCurrentOutboundFile(_currentOutboundTransaction);
                    _currentOutboundTransaction = null;
                }
                if (i >= 0)
                {
                     var transaction = OutboundTransactions[i];
                     OutboundTransactions.RemoveAt(i);

                    // remove from persistant memory
                    RemoveFile(transaction);

                    // cahced message processed so remove from cache
                    if ( _currentOutboundTransaction != null
                         && _currentOutboundTransaction.MessageId == transaction.MessageId)
                    {
                         // remove from persitant memory
                         RemoveCurrentOutboundFile(_currentOutboundTransaction);
                        _currentOutboundTransaction = null;
                    }
                    
                }
            }
        }

        /// <summary>
        /// Remove the outbound transaction from the persistence store
        /// </summary>
        public void RemoveOutboundPublishTransaction(OutboundPublishTransaction transaction)
        {
            lock(OutboundTransactions)
            {
                var i = IndexOf(transaction);
                if (i >= 0)
                {
                    OutboundTransactions.RemoveAt(i);

                    // remove from persistant memory
                    RemoveFile(transaction);

                    // cahced message processed so remove from cache
                    if ( _currentOutboundTransaction != null
                         && _currentOutboundTransaction.MessageId == transaction.MessageId)
                    {
                        // remove from persitant memory
                        RemoveCurrentOutboundFile(_currentOutboundTransaction);
                        _currentOutboundTransaction = null;
                    }
                }
            }
        }

        private void RemoveCurrentOutboundFile(OutboundPublishTransaction transaction)
        {
            if (transaction is QoS1OutboundPublishTransaction)
            {
                File.Delete(Path.Combine(SessionPath, CurrentOutboundFileName + QoS1FileExtension));
                return;
            }
            if (transaction is QoS2OutboundPublishTransaction)
            {
                File.Delete(Path.Combine(SessionPath, CurrentOutboundFileName + QoS2FileExtension));
                return;
            }

            // Only QoS1 and QoS2 transaction types have a file name; any other subtype throws.
            throw new ArgumentException();
        }

        private void RemoveFile(InboundPublishTransaction transaction)
        {
            if(transaction is QoS1InboundPublishTransaction)
            {
                File.Delete(Path.Combine(SessionPath, MakeFileName(transaction) + FilePersistence.QoS1FileExtension));
                return;
            }
            if (transaction is QoS2InboundPublishTransaction)
            {
                File.Delete(Path.Combine(SessionPath, MakeFileName(transaction) + FilePersistence.QoS2FileExtension));
                return;
            }

            throw new ArgumentException();
        }
        
        private void RemoveFile(OutboundPublishTransaction transaction)
        {
            if(transaction is QoS1OutboundPublishTransaction)
            {
                File.Delete(Path.Combine(SessionPath, OutboundFilePerfix + transaction.MessageId.ToString() + QoS1FileExtension));
                return;
            }
            if (transaction is QoS2OutboundPublishTransaction)
            {
                File.Delete(Path.Combine(SessionPath, OutboundFilePerfix + transaction.MessageId.ToString() + QoS2FileExtension));
                return;
            }

            throw new ArgumentException();
        }
        
        /// <summary>
        /// Return the current cached transaction and all qunued transactions in order of MessageId
        /// </summary>
        public List<OutboundPublishTransaction> GetOutboundTransactions()
        {
            var ret = new List<OutboundPublishTransaction>(OutboundTransactions);
            if (_currentOutboundTransaction != null)
            {
                // The cached transaction is put first unless the queue already starts with the
                // same MessageId, which happens after a restart reloads both its current-outbound
                // file and its outpub- file.
                if (ret.Count < 1 || _currentOutboundTransaction.MessageId != ret[0].MessageId)
                    ret.Insert(0, _currentOutboundTransaction);
            }
            return ret;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public FilePersistence(string basePath)
        {
            InboundPublishesHistory = new List<InboundPublishTransaction>();
            ProcessingInboundPublishes = new List<InboundPublishTransaction>();

            OutboundTransactions = new List<OutboundPublishTransaction>();
            _currentOutboundTransaction = null;

            // store the device data path for persistence use.
            BasePath = basePath;
        }

        /// <summary>
        /// Open storage
        /// </summary>
        public void Open(string brokerAddress, string clientId)
        {
            // Memory is reset before loading, so calling Open again, or with a different broker or
            // client, does not mix in transactions from the previous session.
            ClearMemory();

            var directory = SetupSessionDirectory(brokerAddress, clientId);
            foreach (var file in directory.GetFiles())
            {
                LoadFile(file);
            }

            // sort into order.
            SortOutboundTransactions();
        }

        private DirectoryInfo SetupSessionDirectory(string brokerAddress, string clientId)
        {
            // make directory
            brokerDirectoryName = formatPath(brokerAddress);
            clientDirectoryName = formatPath(clientId);

            // Each broker and client pair gets its own folder, so sessions for different clients
            // never share a message counter or transaction files.
            SessionPath = Path.Combine(BasePath, brokerDirectoryName, clientDirectoryName);

            if (!Directory.Exists(SessionPath))
            {
                Directory.CreateDirectory(SessionPath);
            }

            return new DirectoryInfo(SessionPath);
        }
        
        /// <summary>
        /// Remove invalid characters from the path
        /// </summary>
        private string formatPath(string text)
        {
            // we don't need invalid characters stopping us from functioning, and as persistence doesn't really
            // need to be so friendly and label things differently other than by machine id, just remove
            // any invalid characters from the name
            var ret = "";

            foreach (var t in text)
            {
                if ((t >= '0' && t <= '9')
                    || (t >= 'A' && t <= 'Z')
                    || (t >= 'a' && t <= 'z'))
                {
                    ret += t;
                }else
                {
                    ret += "-";
                }
            }

            return ret;
        }

        private void LoadFile(FileInfo file)
        {
            try
            {
                // The prefix decides the type: "inpub-", then "outpub-", then "current-outbound".
                // The message id file has no matching prefix and is matched by its full name.
                if (file.Name.StartsWith(InboundFilePerfix))
                {
                    LoadInboundPublishTransaction(file);
                    return;
                }

                if (file.Name.StartsWith(OutboundFilePerfix))
                {
                    LoadOutboundPublishTransaction(file);
                    return;
                }

                if (file.Name.StartsWith(CurrentOutboundFileName))
                {
                    LoadCurrentOutboundTransaction(file);
                    return;
                }

                if (file.Name == MessageIdFileName)
                {
                    LoadMessageIdCounter(file);
                    return;
                }

                Cirrious.CrossCore.Mvx.Warning(LogTag + "unknown file found: " + file.FullName);
            }
            catch (SerializationException)
            {
                Cirrious.CrossCore.Mvx.Error(LogTag + "File wasn't serialized correctly: " + file.FullName);
                file.Delete();
            }
            catch (Exception ex)
            {
                var Message = String.Format("Could not read file {0} - {1}", file.FullName, ex.ToString());

                Cirrious.CrossCore.Mvx.Error(LogTag + Message);
                // errors is always non-null here because ClearMemory at the start of Open creates
                // a fresh list.
                errors.Add(new Exception(Message, ex));
            }
        }

        private void LoadMessageIdCounter(FileInfo file)
        {
            try
            {
                // read stored message counter to maintain last used counter on restart.
                MessageIdCounter = (ushort)ReadIntFromFile(file.Name);
            }
            catch (FormatException ex)
            {
                Cirrious.CrossCore.Mvx.Warning(LogTag + "Could not read MessageId counter file, starting from zero");
                Cirrious.CrossCore.Mvx.Warning(LogTag + ex.ToString());
            }
        }

        private void LoadCurrentOutboundTransaction(FileInfo file)
        {
            if (file.Name.EndsWith(QoS1FileExtension))
            {
                _currentOutboundTransaction = ReadFile<QoS1OutboundPublishTransaction>(file.FullName);
                return;
            }
            if (file.Name.EndsWith(QoS2FileExtension))
            {
                _currentOutboundTransaction = ReadFile<QoS2OutboundPublishTransaction>(file.FullName);
                return;
            }

            throw new Exception("CurrentOutboundTransaction file has an invalid name.");
        }

        private void LoadInboundPublishTransaction(FileInfo file)
        {
            InboundPublishTransaction transaction;

            if (file.Name.EndsWith(QoS1FileExtension))
            {
                transaction = ReadFile<QoS1InboundPublishTransaction>(file.FullName);
            }
            else if (file.Name.EndsWith(QoS2FileExtension))
            {
                transaction = ReadFile<QoS2InboundPublishTransaction>(file.FullName);
            }
            else
            {
                throw new Exception("InboundPublishTransaction file has an invalid name.");
            }

            // One file can fill both lists: an entry still in history and not yet processed by the
            // app goes into both.
            if (transaction.InHistory)
            {
                InboundPublishesHistory.Add(transaction);
            }
            // Entries loaded here are later given back to the app by
            // GetUnprocessedInboundPublishes.
            if (!transaction.ProcessedByApplication)
            {
                ProcessingInboundPublishes.Add(transaction);
            }

        }

        private void LoadOutboundPublishTransaction(FileInfo file)
        {
            if (file.Name.EndsWith(QoS1FileExtension))
            {
                OutboundTransactions.Add(ReadFile<QoS1OutboundPublishTransaction>(file.FullName));
                return;
            }
            if (file.Name.EndsWith(QoS2FileExtension))
            {
                OutboundTransactions.Add(ReadFile<QoS2OutboundPublishTransaction>(file.FullName));
                return;
            }

            throw new Exception("OutboundPublishTransaction file has an invalid name.");
        }

        private void SortOutboundTransactions()
        {
            OutboundTransactions = OutboundTransactions.OrderBy(x => x.MessageId).ToList();
        }

        /// <summary>
        /// Clear storage
        /// </summary>
        public void Clear()
        {
            ClearMemory();
            ClearPersistenceFiles();
        }

        /// <summary>
        /// Clear the runtime memory so we can properly reset it to the stored files.
        /// </summary>
        private void ClearMemory()
        {
            MessageIdCounter = 0;
            _currentOutboundTransaction = null;
            OutboundTransactions.Clear();
            InboundPublishesHistory.Clear();
            ProcessingInboundPublishes.Clear();
            errors = new List<Exception>();
        }
        /// <summary>
        /// Delete all persistance storage files.
        /// </summary>
        private void ClearPersistenceFiles()
        {
            // With no SessionPath, which means Open was never called, only memory is cleared;
            // otherwise the folder is deleted and then recreated empty so later writes still have
            // somewhere to go.
            if (! string.IsNullOrEmpty(SessionPath))
            {
                if (Directory.Exists(SessionPath))
                {
                    Directory.Delete(SessionPath, true);
                }

                Directory.CreateDirectory(SessionPath);                
            }


        }

        private void WriteFile(string filename, int value)
        {
            // FileMode.Create truncates any earlier value, so the file always holds just the last
            // id written.
            var fs = new FileStream(Path.Combine(SessionPath, filename), FileMode.Create, FileAccess.Write, FileShare.None);
            try
            {
                var buf = Encoding.UTF8.GetBytes(value.ToString());
                fs.Write(buf, 0, buf.Length);
                // Flush(true) asks the OS to write through to disk, so the counter is not lost in
                // a crash right after an id is handed out.
                fs.Flush(true);
            }
            finally
            {
                fs.Close();
            }
        }

        private int ReadIntFromFile(string filename)
        {
            return Int32.Parse(File.ReadAllText(Path.Combine(SessionPath, filename)));
        }

        private void WriteCurrentOutboundFile(OutboundPublishTransaction transaction)
        {
            if (transaction is QoS1OutboundPublishTransaction)
            {
                WriteFile(transaction, CurrentOutboundFileName + FilePersistence.QoS1FileExtension);
                return;
            }
            if (transaction is QoS2OutboundPublishTransaction)
            {
                WriteFile(transaction, CurrentOutboundFileName + FilePersistence.QoS2FileExtension);
                return;
            }

            throw new ArgumentException();
        }

        private void WriteFile(InboundPublishTransaction transaction)
        {
            if(transaction is QoS1InboundPublishTransaction)
            {
                WriteFile(transaction, MakeFileName(transaction) + FilePersistence.QoS1FileExtension);
                return;
            }
            if (transaction is QoS2InboundPublishTransaction)
            {
                WriteFile(transaction, MakeFileName(transaction) + FilePersistence.QoS2FileExtension);
                return;
            }

            throw new ArgumentException();
        }

        private void WriteFile(OutboundPublishTransaction transaction)
        {
            if(transaction is QoS1OutboundPublishTransaction)
            {
                WriteFile(transaction, FilePersistence.OutboundFilePerfix + transaction.MessageId.ToString() + FilePersistence.QoS1FileExtension);
                return;
            }
            if (transaction is QoS2OutboundPublishTransaction)
            {
                WriteFile(transaction, OutboundFilePerfix + transaction.MessageId.ToString() + FilePersistence.QoS2FileExtension);
                return;
            }

            throw new ArgumentException();
        }

        private void WriteFile(object obj, string filename)
        {
            var binaryFormatter = new BinaryFormatter();
            // Every transaction file is rewritten whole with FileMode.Create; it is never appended
            // to.
            var fs = new FileStream(Path.Combine(SessionPath, filename), FileMode.Create, FileAccess.Write, FileShare.None);
            try
            {
                binaryFormatter.Serialize(fs, obj);
                fs.Flush(true);
            }
            finally
            {
                fs.Close();
                fs.Dispose();
            }
        }

        private T ReadFile<T>(string filename)
        {
            var path = Path.Combine(SessionPath, filename);
            Stream openFileStream = null;
            try
            {
                var binaryFormatter = new BinaryFormatter();
                openFileStream = File.OpenRead(path);
                return (T)binaryFormatter.Deserialize(openFileStream);
            }
            finally
            {
                if (openFileStream != null)
                    openFileStream.Close();
            }
        }

        private string MakeFileName(InboundPublishTransaction transaction)
        {
            // The received date and time, to ten-thousandths of a second, is part of the name, so
            // a reused message id does not overwrite an older inbound file. For example, id 7
            // received at 2014-03-05 10:20:30.1234 becomes "inpub-20140305-1020301234-7".
            return InboundFilePerfix + transaction.ReceivedDate.ToString("yyyyMMdd-HHmmssffff-") + transaction.MessageId.ToString();
        }

        /// <summary>
        /// Find the transaction index from the messageId
        /// </summary>
        private int IndexOf(ushort messageId)
        {
            var i = 0;
            foreach (var item in OutboundTransactions)
            {
                // Null entries are skipped rather than compared, so a null in the queue does not
                // throw here.
                if (item != null && item.MessageId == messageId) return i;
                i++;
            }
            return -1;
        }

        /// <summary>
        /// Find the transaction index from the transaction
        /// </summary>
        private int IndexOf(OutboundPublishTransaction transaction)
        {
            var i = 0;
            foreach (var item in OutboundTransactions)
            {
                if (item != null && item.MessageId == transaction.MessageId) return i;
                i++;
            }
            return -1;
        }
    }
}
