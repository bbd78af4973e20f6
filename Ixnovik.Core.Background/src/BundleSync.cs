/*
 * Loads a line-based bundle into the local database, one model at a time. A line starting with "@"
 * names the next remote model: the previous model's buffered rows are flushed, that model's local
 * table is emptied, and a new BatchConvertInsert is created for it. Every other line is a JSON row
 * that the current batch converts and buffers, writing them in transactions of up to 1001 rows.
 * Status text goes out through OnStatus, and CharsRead lets a caller estimate progress.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Ixnovik.Core.Background.Communication.RemoteModels;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Core.Background
{
    public class BundleSync
    {
        /// <summary>
        /// Invoked directly by DispatchModelChange and PartialProgress, so a handler must be
        /// attached before Process runs.
        /// </summary>
        public event Action<string> OnStatus;

        private string loadingMessage;
        private string countMessage;
        private CultureInfo currentCulture;
        private BatchConvertInsert batch;
        private IRemoteModel remoteModel;
        /// <summary>
        /// Earliest time the next row count may be reported: 5 s after a model header, then 1 s
        /// after each report.
        /// </summary>
        private DateTime nextTimeShowPartial;

        public BundleSync()
        {
            loadingMessage = Localization.LocalizeText("loading_bundle");
            countMessage = Localization.LocalizeText("loading_bundle_count");
            currentCulture = new CultureInfo(Localization.LocalizeText("culture_info_name"));
        }

        /// <summary>
        /// Set true only when the read loop ends and the final flush succeeds.
        /// </summary>
        public bool Completed { get; private set; }
        /// <summary>
        /// Sum of the lengths of non-empty lines; line breaks are not counted, so at the end the
        /// total falls somewhat short of the file length.
        /// </summary>
        public long CharsRead { get; private set; }

        public void Process(StreamReader reader)
        {
            while (!reader.EndOfStream)
            {
                string line = reader.ReadLine();
                if (String.IsNullOrEmpty(line))
                    continue;

                CharsRead += line.Length;

                // Row count before this line, so the catch can tell whether the failure came
                // before or after the row was accepted.
                int received = batch == null ? 0 : batch.TotalReceived;
                try
                {
                    if (line.StartsWith("@"))
                    {
                        // Replace removes every "@", so "@users" selects the model "users".
                        ChangeModel(line.Replace("@", ""));
                        if (remoteModel != null)
                            DispatchModelChange();

                        nextTimeShowPartial = DateTime.Now + TimeSpan.FromSeconds(5);
                    }
                    else
                    {
                        var obj = JObject.Parse(line);
                        // While no batch exists (before any header, or after an unknown model),
                        // this throws, and the catch drops the row because batch is null.
                        batch.Insert(obj);

                        if (DateTime.Now > nextTimeShowPartial)
                        {
                            PartialProgress(batch.TotalReceived);
                            nextTimeShowPartial = DateTime.Now + TimeSpan.FromSeconds(1);
                        }
                    }
                }
                catch (Exception)
                {
                    // Only a row that cannot be parsed or converted is dropped; a failed model change
                    // or flush stops the load.
                    if (line.StartsWith("@") || (batch != null && batch.TotalReceived != received))
                        throw;
                }
            }

            // Writes the rows still buffered for the last model; if this throws, Completed stays
            // false.
            if (batch != null)
                batch.Flush();
            Completed = true;
        }

        private void DispatchModelChange()
        {
            OnStatus(StatusMessage);
        }

        private void ChangeModel(string name)
        {
            // The previous model's buffered rows are written before its batch is dropped.
            if (batch != null)
                batch.Flush();

            batch = null;
            remoteModel = RemoteModelSet.Instance.GetByRemoteModelName(name);
            // Rows of a model not known locally are skipped, as the journal skips them.
            if (remoteModel == null)
                return;

            // The table is emptied before any row of this model is inserted, so the bundle
            // replaces its contents.
            DeleteTable(remoteModel);
            batch = new BatchConvertInsert(remoteModel, maxInMemoryItems: 1000);
        }

        private void PartialProgress(int itemsReceived)
        {
            // "#,0" adds the culture's group separators: 12345 becomes "12,345" when the separator
            // is a comma.
            string count = itemsReceived.ToString("#,0", currentCulture);
            OnStatus(string.Format(countMessage, LocalizedModelName, count));
        }

        private string StatusMessage
        {
            get { return string.Format(loadingMessage, LocalizedModelName); }
        }

        private string LocalizedModelName
        {
            get
            {
                // A model with the local name "Customer" is looked up under "model_customer".
                string key = "model_" + remoteModel.LocalModel.Name.ToLower();
                return Localization.LocalizeText(key);
            }
        }

        private void DeleteTable(IRemoteModel remoteModel)
        {
            using(var dbconn = IxnovikDatabase.GetConnection()) {
                dbconn.DeleteAll(remoteModel.LocalModel.Name);
            }
        }

        /// <summary>
        /// Turns JSON rows for one model into insert arguments and writes them in batches through
        /// one prepared INSERT statement.
        /// </summary>
        class BatchConvertInsert
        {
            int MaxInMemoryItems;
            List<object[]> Items;
            JsonToSqlDeserializer deserializer;
            string InsertStatement;

            public int TotalReceived { get; private set; }

            internal BatchConvertInsert(IRemoteModel remoteModel, int maxInMemoryItems = 1000)
            {
                this.MaxInMemoryItems = maxInMemoryItems;
                this.Items = new List<object[]>();

                this.deserializer = new JsonToSqlDeserializer(remoteModel);
                this.InsertStatement = deserializer.MakeInsertStatement();
                this.TotalReceived = 0;
            }

            internal void Insert(JObject item)
            {
                this.Items.Add(deserializer.GetInsertArguments(item));
                // Counted before any flush, so a failed flush shows up in Process's catch as a
                // changed TotalReceived and is rethrown.
                this.TotalReceived++;

                // The test is strictly greater, so with a limit of 1000 the flush happens when the
                // 1001st row is buffered.
                if (this.Items.Count > MaxInMemoryItems)
                {
                    this.Flush();
                }
            }

            internal void Flush()
            {
                if (this.Items.Count == 0)
                    return;

                using (var conn = IxnovikDatabase.GetConnection())
                {
                    using (var transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            this.InsertAll(conn);
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            Mvx.Error(ex.ToString());
                            throw;
                        }
                    }
                }

                // Cleared only after Commit; when an insert fails, the exception propagates and
                // the rows stay buffered.
                this.Items.Clear();
            }

            internal void InsertAll(IxnovikDatabase conn)
            {
                foreach (var args in this.Items)
                {
                    conn.Execute(InsertStatement, args);
                }
            }
        }
    }
}
