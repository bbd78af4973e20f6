/*
 * Keeps a JSON array of message payloads in a lost_messages file under the file store's tmp
 * folder, loaded once when the object is constructed. StorePendingMessages appends queued rows and
 * writes at once. InsertAtBeginning changes only memory until Save is called. ReplaceContent and
 * ClearContent write to the file straight away.
 */
using Cirrious.MvvmCross.Plugins.File;
using Ixnovik.Core.DataModel;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;

namespace Ixnovik.Core.Background.Communication.Backup
{
    public class MessageQueueBackup
    {
        private readonly string BackupFilePath;

        IMvxFileStore FileStore;
        /// <summary>
        /// Raw text read at construction; later writes do not update it.
        /// </summary>
        public string TextContent { get; private set; }
        JArray FileContent;

        public MessageQueueBackup()
        {
            this.FileStore = Mvx.Resolve<IMvxFileStore>();
            
            var backupFolder = FileStore.NativePath("tmp");

            FileStore.EnsureFolderExists(backupFolder);

            this.BackupFilePath = FileStore.PathCombine(backupFolder, "lost_messages");

            ReadContent();
        }

        private void ReadContent()
        {
            string content;
            FileStore.TryReadTextFile(BackupFilePath, out content);

            this.TextContent = content;
            // A missing or empty file gives an empty array; any other text must be a JSON array or
            // Parse throws.
            this.FileContent = string.IsNullOrEmpty(TextContent) ? new JArray() : JArray.Parse(TextContent);
        }

        public void StorePendingMessages()
        {
            List<PublishingMessagesQueue> pending;
            using (var db = IxnovikDatabase.GetConnection())
            {
                // Only queue rows with a negative MessageId are backed up, and the connection is
                // closed before the list is used.
                pending = db.Table<PublishingMessagesQueue>().Where(x => x.MessageId < 0).Evaluate();
            }

            // With nothing pending, the file is left as it is.
            if (pending.Count == 0) return;

            foreach (var item in pending)
            {
                FileContent.Add(item.ObjectState);
            }

            FileStore.WriteFile(BackupFilePath, FileContent.ToString());
        }

        public void InsertAtBeginning(string payload)
        {
            // Changes only the in-memory array; call Save to write it to the file.
            FileContent.Insert(0, payload);
        }

        public void Save()
        {
            FileStore.WriteFile(BackupFilePath, FileContent.ToString());
        }

        public void ReplaceContent(JArray content)
        {
            this.FileContent = content;

            FileStore.WriteFile(BackupFilePath, FileContent.ToString());
        }

        public void ClearContent()
        {
            // Only the file is emptied; FileContent keeps its items, so a later Save or
            // StorePendingMessages writes them back.
            FileStore.WriteFile(BackupFilePath, string.Empty);
        }
    }
}
