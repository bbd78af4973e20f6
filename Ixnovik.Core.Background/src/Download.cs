/*
 * Downloads a file with HTTP GET by appending the response body to a local file, tracking the
 * expected and received byte counts. Start fetches from the beginning and records FileSize. Resume
 * continues from the current file length. Both end by updating Completed.
 */
using System;
using Cirrious.CrossCore;
using Cyroto.MvxPlugins.IO.Core;
using Cyroto.MvxPlugins.Net.Core;

namespace Ixnovik.Core.Background
{
	/// <summary>
	/// Class for downloading larger files in chunks.<br />
	/// Note: The actual download does not start unless the Start or Resume method is
	/// called. 
	/// </summary>
	public class Download
	{
		public bool Completed { get; private set;}
		public long FileSize { get; private set;}
		public long DownloadedSize { get; private set;}

		private string FileUrl;
		private string FilePath;

		public Download(string fileUrl, string filePath)
		{
			FileUrl = fileUrl;
			FilePath = filePath;
		}

		private IHttpWebRequest MakeRequest()
		{
			var request = Mvx.Resolve<IHttpWebRequest> ();
			request.SetAddress (FileUrl);
			request.Method = "GET";
			request.Accept = "text/plain; application/octet-stream";
			request.RequestTimeout = TimeSpan.FromSeconds (5);
			request.ReadWriteTimeout = TimeSpan.FromSeconds (10);

			return request;
		}

		public void Start()
		{
			var request = MakeRequest ();
			var fileStore = Mvx.Resolve<IFile> ();

			var res = request.GetResponse ();
			FileSize = res.ContentLength;

			using (var responseStream = res.GetResponseStream())
			{
				// Bytes are appended to whatever the file already holds, and each value
				// AppendAllBytes reports is added to DownloadedSize.
				fileStore.AppendAllBytes (FilePath, responseStream, x => {
					DownloadedSize += x;
				});
			}

			CheckDownloadComplete ();
		}

		public void Resume()
		{
			var request = MakeRequest ();
			var fileStore = Mvx.Resolve<IFile> ();

			// DownloadedSize restarts at the on-disk length. FileSize is not updated here, so
			// completion is judged against the size an earlier Start recorded; on a new instance
			// FileSize is 0.
			var rangeFrom = DownloadedSize = fileStore.GetLength (FilePath);
			request.ResumeFrom (rangeFrom);

			using (var responseStream = request.GetResponse ().GetResponseStream())
			{
				fileStore.AppendAllBytes (FilePath, responseStream, x => {
					DownloadedSize += x;
				});
			}

			CheckDownloadComplete ();
		}

		private void CheckDownloadComplete()
		{
			if (DownloadedSize > FileSize) {
				Mvx.Warning("Downloaded more than expected!");
			}

			// For example FileSize 1000 with DownloadedSize 600 leaves Completed false, while 1000
			// or more sets it true.
			Completed = FileSize == 0 || DownloadedSize >= FileSize;
		}
	}

}
