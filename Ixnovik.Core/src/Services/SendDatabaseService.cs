/*
 * Packs the local database file and the custom form JSON files into a single zip in the app's file
 * store. It then uploads that zip as a multipart POST with account and device fields. Send runs
 * the two steps in that order, while UploadData on its own sends whatever zip already exists at
 * DiagnosticsFilePath. Upload progress from WebClient is re-raised as OnUploadProgress carrying
 * the bytes sent so far.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using Ixnovik.Core.Helper;
using Cyroto.MvxPlugins.IO.Core;
using Cyroto.MvxPlugins.Net.Core;
using Cyroto.MvxPlugins.Extensions.Core;
using Cyroto.MvxPlugins.Location.Core;
using Ixnovik.Core.Helper.Net;
using Ixnovik.Core.Shared;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.CrossCore;

namespace Ixnovik.Core.Services
{
    public class SendDatabaseService
    {
        private const string ZIP_FILENAME = "diagnostics.zip";

        /// <summary>
        /// Carries only the byte count sent so far, not the total size.
        /// </summary>
        public event EventHandler<UploadProgressEventArgs> OnUploadProgress;

        IMvxFileStore FileStore;

        public SendDatabaseService()
        {
            this.FileStore = Cirrious.CrossCore.Mvx.Resolve<IMvxFileStore>();
        }

        internal void Send()
        {
            this.CreateZipFile();
            this.UploadData();
        }

        /// <summary>
        /// Blocks until the upload completes or throws. Exceptions are not caught here; the finally
        /// block only detaches the progress handler before the client is disposed.
        /// </summary>
        public void UploadData()
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    MultipartFormBuilder formBuilder = new MultipartFormBuilder();

                    formBuilder.AddField("username", IxnovikInfo.ApiUserName);
                    formBuilder.AddField("api_key", IxnovikInfo.ApiKey);
                    formBuilder.AddField("device_id", IxnovikInfo.DeviceId);
                    formBuilder.AddField("diagnostics", "bundle");
                    formBuilder.AddFile("file", new FileInfo(this.DiagnosticsFilePath));

                    client.UploadProgressChanged += Client_UploadProgressChanged;
                    client.UploadMultipart(
                        this.UploadUrl, 
                        "POST", 
                        formBuilder
                    );
                }
                finally
                {
                    client.UploadProgressChanged -= Client_UploadProgressChanged;
                }

            }
        }

        void Client_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            this.OnUploadProgress?.Invoke(this, new UploadProgressEventArgs(e.BytesSent));
        }

        /// <summary>
        /// Fixed upload endpoint; there is no setting to override it.
        /// </summary>
        string UploadUrl
        {
            get
            {
                return "https://tech.vendor.example/mobile/receive_database/";
            }
        }

        string DatabaseFilePath
        {
            get
            {
                return FileStore.NativePath("ixnovik.db");
            }
        }

        /// <summary>
        /// Keeps store files whose last path segment is only digits followed by ".json". For
        /// example, "forms/12.json" matches, while "12.json.bak" and "a12.json" do not. Matching
        /// paths are returned exactly as the store listed them.
        /// </summary>
        List<string> FindCustomFormsFiles()
        {
            Regex validExpr = new Regex("^\\d+\\.json$");

            List<string> fileList = new List<string>();
            foreach (var file in FileStore.GetFilesIn(""))
            {
                var splittedFile = file.Split('/');

                if (splittedFile.Length > 0)
                {
                    var filename = splittedFile.Last();

                    if (validExpr.IsMatch(filename))
                    {
                        fileList.Add(file);
                    }
                }
            }

            return fileList;
        }

        public string DiagnosticsFilePath
        {
            get
            {
                return FileStore.NativePath(ZIP_FILENAME);
            }
        }

        /// <summary>
        /// The database path always comes first, followed by any matching form files, and the zip
        /// is written to DiagnosticsFilePath.
        /// </summary>
        public void CreateZipFile()
        {
            List<string> list = new List<string>();
            list.Add(DatabaseFilePath);
            list.AddRange(FindCustomFormsFiles());

            Mvx.Resolve<IFile>().CreateZipFile(list, this.DiagnosticsFilePath);
        }
    }
}
