/*
 * Runs the app's first full synchronisation on the calling thread and reports it through OnStatus,
 * OnProgress and OnFinished. Sync runs fixed steps in order. It clears the completion flags and
 * temp files and waits for a clean MQTT session. It then downloads, decompresses and loads the
 * bundle through BundleSync, waits for the MQTT connection and queues a device data request.
 * Finally it downloads and applies the journal through JournalSync, couples dual keys and sets the
 * completion flags. Downloads and waits retry without limit, while a failure during loading
 * rethrows and ends the run. Every step shares one ProgressTask, resetting its Progress and
 * setting or clearing its ProgressFunc as the step starts.
 */
using System;
using System.Threading;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Ixnovik.Core.Background.Communication.RemoteModels;
using Ixnovik.Core.Background.Messages;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;
using Newtonsoft.Json.Linq;
using Cyroto.MvxPlugins.IO.Core;
using Cyroto.MvxPlugins.Net.Core;

namespace Ixnovik.Core.Background
{
    /// <summary>
    /// Handles the first synchronization, when the app is installed
    /// Downloads the database bundle and the journal file
    /// </summary>
    public class InitialSync
    {
        /// <summary>
        /// Length of one waiting round in WaitUntil before the user is asked to check the
        /// connection; a tenth of it, 2000 ms, is the poll interval.
        /// </summary>
        private static readonly TimeSpan MqttOperationTimeout = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Pause after the check-internet message, both between download attempts and between
        /// WaitUntil rounds.
        /// </summary>
        private static readonly TimeSpan CheckInternetMessageDelay = TimeSpan.FromSeconds(5);

        private ProgressTask progressTask;

        /// <summary>
        /// All three events are invoked without a null check, so handlers must be attached before
        /// Sync is called.
        /// </summary>
        public event Action<string> OnStatus;
        public event Action<float> OnProgress;
        public event Action<bool> OnFinished;

        /// <summary>
        /// Write-only setting; Sync clears it at the start and SyncBundle sets it true once the
        /// bundle has loaded.
        /// </summary>
        protected bool BundleSyncComplete
        {
            set
            {
                IxnovikInfo.SetSetting("bundle_sync_complete", value);
            }
        }

        protected bool InitialSyncComplete
        {
            get
            {
                return IxnovikInfo.GetSetting<bool>("initial_sync_complete");
            }
            set
            {
                IxnovikInfo.SetSetting("initial_sync_complete", value);

                // Completing the initial sync also sets database_reset_required to false.
                if (value) {
                    IxnovikInfo.SetSetting("database_reset_required", false);
                }
            }
        }

        public bool IsFirstSync
        {
            get
            {
                return IxnovikInfo.GetSetting<bool>("first_sync");
            }
            set
            {
                IxnovikInfo.SetSetting("first_sync", value);
            }
        }

        /// <summary>
        /// Only true has an effect: it stamps DeviceInfoLastSync with the current time and marks
        /// device info as updated; false is ignored.
        /// </summary>
        private bool DeviceInfoUpdateRequired
        {
            set
            {
                if (value)
                {
                    IxnovikInfo.DeviceInfoLastSync = DateTime.Now;
                    IxnovikInfo.DeviceInfoUpdated = true;
                }
            }
        }

        public InitialSync()
        {
            progressTask = new ProgressTask();
        }

        /// <summary>
        /// Runs the whole first sync and blocks until it succeeds or a step fails; downloads and
        /// connection waits retry forever. The "complete" flags are cleared first so an interrupted
        /// run is not taken as finished.
        /// </summary>
        public void Sync()
        {
            progressTask.Start(OnProgress);
            try
            {
                BundleSyncComplete = false;
                InitialSyncComplete = false;

                // Removes files left by an interrupted earlier run before new downloads are
                // written to the same paths.
                DeleteTempFiles();

                CleanMqttSession();

                SyncBundle();

                DeviceInfoUpdateRequired = true;

                // Blocks until the stored connection status reads Connected, so the device data
                // request is queued only after that.
                ConnectMqttClient();
                SendDeviceSpecificDataRequest();

                SyncJournal();

                // Runs after the journal, so couplings cover rows from both the bundle and the
                // journal.
                ReconstructRelations();

                InitialSyncComplete = true;
                IsFirstSync = false;
                IxnovikInfo.ReloadCurrentUser();

                FireFinishedEvents();

                // The downloaded, decompressed and journal files are deleted once their data is in
                // the database.
                DeleteTempFiles();
            }
            finally
            {
                // A failed step rethrows; the progress thread must not go on reporting to the
                // abandoned run's screen.
                progressTask.Stop();
            }
        }

        private void DeleteTempFiles()
        {
            var fileStore = Mvx.Resolve<IMvxFileStore>();

            if (fileStore.Exists(BundleFilePath))
                fileStore.DeleteFile(BundleFilePath);

            if (fileStore.Exists(DecompressedBundleFilePath))
                fileStore.DeleteFile(DecompressedBundleFilePath);

            if (fileStore.Exists(JournalFilePath))
                fileStore.DeleteFile(JournalFilePath);
        }

        private void SyncBundle()
        {
            string downloadBundleMessage = Localization.LocalizeText("downloading_bundle");

            Download(BundleAddress, BundleFilePath, downloadBundleMessage);
            Decompress(BundleFilePath, DecompressedBundleFilePath);

            using (var reader = GetStreamReader(DecompressedBundleFilePath))
            {
                ProcessBundle(reader, GetFileSize(DecompressedBundleFilePath));
            }

            // Reached only when ProcessBundle completed, since it rethrows failures.
            BundleSyncComplete = true;
        }

        private void ProcessBundle(System.IO.StreamReader reader, long fileSize)
        {
            // Rejects an empty file before BundleSync runs, which also keeps the progress division
            // below from using a zero length.
            if (fileSize < 1)
                throw new ArgumentException("file can't be 0 bytes long.");

            var sync = new BundleSync();

            var FileSize = (float)fileSize;
            progressTask.Progress = 0;
            // Progress is characters read over the decompressed file's length: 5,000,000 of
            // 20,000,000 gives 0.25.
            progressTask.ProgressFunc = () => sync.CharsRead / FileSize;

            try
            {
                // Subscribed inside try so the finally always removes it, even when Process
                // throws.
                sync.OnStatus += ForwardStatus;

                sync.Process(reader);
            }
            catch (Exception ex)
            {
                Mvx.Error("Failure downloading bundle: " + ex.ToString());
                throw;
            }
            finally
            {
                sync.OnStatus -= ForwardStatus;
            }

            // Reached only on success, since the catch above rethrows.
            progressTask.Progress = 1;
            progressTask.ProgressFunc = null;
        }

        private string BundleAddress
        {
            get
            {
                return "https://tech.sync-host.example/mobile/download/bundle/?" + Credentials;
            }
        }

        private string _bundleFilePath;

        /// <summary>
        /// Computed once and cached; the first call also makes sure the tmp folder exists.
        /// </summary>
        private string BundleFilePath
        {
            get
            {
                if (String.IsNullOrEmpty(_bundleFilePath))
                {
                    var fileStore = Mvx.Resolve<IMvxFileStore>();
                    string tmpDirectoryPath = fileStore.NativePath("tmp");
                    fileStore.EnsureFolderExists(tmpDirectoryPath);
                    _bundleFilePath = fileStore.PathCombine(tmpDirectoryPath, "sync.bundle.gz");
                }

                return _bundleFilePath;
            }
        }

        /// <summary>
        /// Unlike the other two paths, this one is recomputed and the folder checked again on every
        /// call.
        /// </summary>
        private string DecompressedBundleFilePath
        {
            get
            {
                var fileStore = Mvx.Resolve<IMvxFileStore>();
                string tmpDirectoryPath = fileStore.NativePath("tmp");
                fileStore.EnsureFolderExists(tmpDirectoryPath);
                return fileStore.PathCombine(tmpDirectoryPath, "sync.bundle");

            }
        }

        private void SyncJournal()
        {
            string downloadJournalMessage = Localization.LocalizeText("loading_journal");

            Download(JournalAddress, JournalFilePath, downloadJournalMessage);

            using (var reader = GetStreamReader(JournalFilePath))
            {
                ProcessJournal(reader);
            }
        }

        /// <summary>
        /// Journal failures are logged and rethrown, so the sync stops before relation
        /// rebuilding.
        /// </summary>
        private void ProcessJournal(System.IO.StreamReader reader)
        {
            var syncJournal = new JournalSync();

            progressTask.Progress = 0;
            // JournalSync reports lines handled over total lines.
            progressTask.ProgressFunc = () => syncJournal.Progress;

            try
            {
                syncJournal.Process(reader);
            }
            catch (Exception ex)
            {
                Mvx.Error("Failure processing journal: " + ex);
                throw;
            }

            progressTask.Progress = 1;
            progressTask.ProgressFunc = null;
        }

        private string JournalAddress
        {
            get
            {
                return "https://tech.sync-host.example/mobile/download/journal/?" + Credentials;
            }
        }

        private string _journalFilePath;
        private string JournalFilePath
        {
            get
            {
                if (String.IsNullOrEmpty(_journalFilePath))
                {
                    var fileStore = Mvx.Resolve<IMvxFileStore>();
                    string tmpDirectoryPath = fileStore.NativePath("tmp");
                    fileStore.EnsureFolderExists(tmpDirectoryPath);
                    _journalFilePath = fileStore.PathCombine(tmpDirectoryPath, "sync.journal");
                }

                return _journalFilePath;
            }
        }

        private IHttpWebRequest Request(string address)
        {
            var request = Mvx.Resolve<IHttpWebRequest>();

            request.SetAddress(address);
            request.Method = "GET";
            request.Accept = "text/plain";
            request.RequestTimeout = TimeSpan.FromSeconds(5);
            request.ReadWriteTimeout = TimeSpan.FromSeconds(10);

            return request;
        }

        private void Download(string fileUrl, string filePath, string message)
        {
            var download = new Download(fileUrl, filePath);

            progressTask.Progress = 0;
            // Progress is bytes received over file size: 2,500,000 of 10,000,000 gives 0.25. It
            // reports 0 while the size is still 0 and 1 once complete.
            progressTask.ProgressFunc = () =>
            {
                if (download.Completed)
                    return 1;

                // can't divide by zero
                if (download.FileSize == 0)
                    return 0;

                return (float)download.DownloadedSize / download.FileSize;
            };

            // Retries until the download completes, with no attempt limit; each failure is logged,
            // the user is told to check the connection, and the loop pauses 5 s.
            while (!download.Completed)
            {
                OnStatus(message);

                try
                {
                    // Nothing received yet means a fresh start; otherwise Resume continues from
                    // what was already received.
                    if (download.DownloadedSize == 0)
                    {
                        download.Start();
                    }
                    else
                    {
                        download.Resume();
                    }
                }
                catch (Exception ex)
                {
                    Mvx.Warning("Failed downloading: " + ex.ToString());
                    Mvx.Warning("Trying again...");

                    OnStatus(Localization.LocalizeText("check_internet"));
                    Wait(CheckInternetMessageDelay);
                }
            }

            progressTask.ProgressFunc = null;
            progressTask.Progress = 1;
        }

        private void Decompress(string gzipFilePath, string outFilePath)
        {
            var file = Mvx.Resolve<IFile>();
            file.DecompressGZip(gzipFilePath, outFilePath);
        }

        private System.IO.StreamReader GetStreamReader(string filePath)
        {
            var file = Mvx.Resolve<IFile>();
            return file.GetStreamReader(filePath);
        }

        private long GetFileSize(string filePath)
        {
            var file = Mvx.Resolve<IFile>();
            return file.GetLength(filePath);
        }

        /// <summary>
        /// Query string for both download addresses, built from the stored username and apikey
        /// settings.
        /// </summary>
        private string Credentials
        {
            get
            {
                var username = IxnovikInfo.GetSetting<string>("username");
                var apikey = IxnovikInfo.GetSetting<string>("apikey");

                return "username=" + username + "&api_key=" + apikey;
            }
        }

        /// <summary>
        /// For each registered remote model, DualKeyHelper couples the local foreign keys that
        /// refer to it, and the returned row count is traced.
        /// </summary>
        private void ReconstructRelations()
        {
            progressTask.Progress = 1;
            OnStatus(Localization.LocalizeText("fixing_dual_primary_keys"));

            using (var conn = IxnovikDatabase.GetConnection())
            {
                foreach (var remoteModel in RemoteModelSet.Instance.GetModels())
                {
                    int count = DualKeyHelper.CoupleAllLocalForeignKeysReferencingTo(remoteModel.LocalModel);
                    Mvx.Trace("MqttReceive.ReconstructRelations: reconstructed " + count + " rows.");
                }
            }
        }

        private void FireFinishedEvents()
        {
            progressTask.Progress = 1;
            // OnFinished fires before the final status message and before the temp files are
            // deleted.
            OnFinished(true);
            OnStatus(Localization.LocalizeText("database_download"));
        }

        /// <summary>
        /// Never signalled in this class, so WaitOne only blocks for the given time and works as a
        /// sleep.
        /// </summary>
        private static readonly ManualResetEvent _wait = new ManualResetEvent(false);

        private bool SessionIsClean
        {
            get
            {
                return IxnovikInfo.GetSetting<bool>("session_is_clean");
            }
        }

        private void CleanMqttSession()
        {
            var message = Localization.LocalizeText("cleaning_mqtt_session");

            // Marked not clean first, so a stale true from an earlier run cannot end the wait at
            // once; while the setting stays false, each poll starts the clean service again.
            MqttSessionCleanService.SetNotClean();
            MqttSessionCleanService.RunAsync();

            WaitUntil(() =>
            {
                bool isClean = SessionIsClean;

                if (!isClean)
                {
                    MqttSessionCleanService.RunAsync();
                }

                return isClean;
            }, message);
        }

        private void ConnectMqttClient()
        {
            var message = Localization.LocalizeText("connecting_mqtt_client");

            // Waits for the connection_status setting to equal MqttConnectionStatus.Connected.
            WaitUntil(() => IxnovikInfo.GetSetting<int>("connection_status") == (int)MqttConnectionStatus.Connected, message);
        }

        private void SendDeviceSpecificDataRequest()
        {
            ArbitraryMessage message = ArbitraryMessage.FromJson(new JObject()
            {
                { "message_type", "DEVICE_SPECIFIC_DATA_REQUEST" }
            });

            Db.Save(message);
            PublishingMessagesQueue.Add(message, true);
        }

        /// <summary>
        /// Blocks until the MQTT client reports itself both connected and idle. The flags are set
        /// by the messenger callback. It is subscribed before the status request is published, so a
        /// reply is not missed. The subscription is disposed even if the wait throws.
        /// </summary>
        public void WaitMqttSync()
        {
            bool MqttClientIsIdle = false;
            bool MqttClientIsConnected = false;

            var messenger = Mvx.Resolve<IMvxMessenger>();
            var subscription = messenger.Subscribe<MqttConnectionStatusMessage>(m =>
            {
                if (m == null)
                    return;

                MqttClientIsIdle = m.IsIdle;
                MqttClientIsConnected = (m.Status == MqttConnectionStatus.Connected);

                Mvx.Trace("InitialSync.WaitMqttSync: status received - connected:{0} idle:{1}", MqttClientIsConnected, MqttClientIsIdle);
            });

            messenger.Publish(new MqttConnectionStatusRequestMessage(this));

            try
            {
                var message = Localization.LocalizeText("synchronizing_pending_data");

                WaitUntil(() => (MqttClientIsIdle && MqttClientIsConnected), message);
            }
            finally
            {
                subscription.Dispose();
            }
        }

        /// <summary>
        /// Polls predicate every 2000 ms, raising progress by 0.09 each time and repeating the
        /// status message. After more than 20 s, about ten polls with progress near 0.9, it shows
        /// the check-internet message, resets progress to 0, pauses 5 s and starts a new round.
        /// There is no limit on rounds.
        /// </summary>
        private void WaitUntil(Func<bool> predicate, string message)
        {
            progressTask.Progress = 0;
            progressTask.ProgressFunc = null;

            OnStatus(message);
            var now = DateTime.Now;
            float progress = 0;

            while (!predicate())
            {
                OnStatus(message);
                // The cast applies to TotalMilliseconds before the division: 20000 / 10 gives 2000
                // ms.
                Wait((int)MqttOperationTimeout.TotalMilliseconds / 10);

                progress += 0.09f;
                progressTask.Progress = progress;

                // after max operation timeout the user is asked to check the internet
                // and this method then wait again for the timeout
                if (DateTime.Now - now > MqttOperationTimeout)
                {
                    progress = 0;

                    OnStatus(Localization.LocalizeText("check_internet"));
                    progressTask.Progress = 0;
                    Wait(CheckInternetMessageDelay);

                    now = DateTime.Now;
                }
            }

            progressTask.Progress = 1;
        }

        private void Wait(TimeSpan delay)
        {
            _wait.WaitOne(delay);
        }

        private void Wait(int milli)
        {
            _wait.WaitOne(milli);
        }

        private void ForwardStatus(string obj)
        {
            // A named method rather than a lambda, so ProcessBundle can unsubscribe it from
            // BundleSync.OnStatus.
            OnStatus(obj);
        }
    }
}
