/*
 * Builds and sends one HTTP request through HttpWebRequest, configured by setters before any send
 * call. Callers set the address, method, headers and a body (raw bytes, UTF-8 text, a URL-encoded
 * form or a multipart upload), then call GetResponse, GetStringResponse or GetResponseAsync. Each
 * of these first runs CreateRequest and then WriteRequestData, which blocks until the request
 * stream has been written or RequestTimeout has passed. The underlying request is created once, so
 * a second send on the same object throws. Multipart bodies are built in memory and then copied
 * out in 4 KB chunks, raising OnUploadProgress after each chunk.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cyroto.MvxPlugins.Net.Core;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Cirrious.MvvmCross.Plugins.Network.Rest;

namespace Cyroto.MvxPlugins.Net.Droid
{
	public class HttpWebRequestWrapper : IHttpWebRequest
	{
		public event EventHandler<UploadProgressEventArgs> OnUploadProgress;
		/// <summary>
		/// The constructor applies these defaults, and callers may override RequestTimeout and
		/// ReadWriteTimeout before sending.
		/// </summary>
		public static readonly TimeSpan DefaultRequestTimeout = TimeSpan.FromSeconds(60);
		public static readonly TimeSpan DefaultReadWriteTimeout = TimeSpan.FromSeconds(120);

		private Uri address;
		/// <summary>
		/// Only CreateRequest sets this field; once it is non-null, reuse is blocked and Abort
		/// works.
		/// </summary>
		private HttpWebRequest request;

		public TimeSpan RequestTimeout { get; set; }

		public TimeSpan ReadWriteTimeout { get; set; }

		public string Method { get; set; }

		public string Accept { get; set; }

		public bool GZipDecompression { get; set; }

		public HttpProtocolVersion ProtocolVersion { get; set; }

		private Dictionary<string, string> Headers { get; set; }

		/// <summary>
		/// A value above zero adds a Range header from that byte to the end, for example 1024 gives
		/// bytes=1024-.
		/// </summary>
		private long RangeFrom { get; set; }

		private byte[] RequestData { get; set; }

		/// <summary>
		/// When set, this form wins over RequestData in WriteRequestData and supplies the
		/// Content-Type.
		/// </summary>
		private MultipartFormRequest MultipartForm { get; set; }

		public HttpWebRequestWrapper ()
		{
			RequestTimeout = DefaultRequestTimeout;
			ReadWriteTimeout = DefaultReadWriteTimeout;
			Headers = new Dictionary<string, string> ();
		}

		public void SetAddress (string address)
		{
			this.address = new Uri (address);
		}

		public void SetAddress (Uri address)
		{
			this.address = address;
		}

		/// <summary>
		/// RangeFrom - resume position in file beginning
		/// </summary>
		public void ResumeFrom (long position)
		{
			RangeFrom = position;
		}

		public void AddHeader (string name, string value)
		{
			// Indexer assignment means a repeated name replaces the earlier value instead of
			// adding a second header.
			Headers [name] = value;
		}

		private void CreateRequest ()
		{
			// One object sends one request, so the second call to any send method throws here.
			if (request != null) {
				throw new InvalidOperationException ("Cannot reuse this object.");
			}

			request = (HttpWebRequest)WebRequest.Create (address);
			SetProtocolVersion ();
			SetContentType ();
			SetHeaders ();

			request.Method = Method;
			request.Accept = Accept;

			request.AutomaticDecompression = AutomaticDecompression;
			// Timeouts are cut to whole milliseconds, so the default 60 seconds becomes 60000.
			request.Timeout = (int)RequestTimeout.TotalMilliseconds;
			request.ReadWriteTimeout = (int)ReadWriteTimeout.TotalMilliseconds;

			if (RangeFrom > 0)
				request.AddRange ("bytes", RangeFrom);
		}

		private void SetProtocolVersion ()
		{
			// Any other ProtocolVersion value leaves the framework default in place.
			if (ProtocolVersion == HttpProtocolVersion.Http10)
				request.ProtocolVersion = HttpVersion.Version10;
			else if (ProtocolVersion == HttpProtocolVersion.Http11)
				request.ProtocolVersion = HttpVersion.Version11;
		}

		private void SetContentType ()
		{
			if (MultipartForm != null)
				request.ContentType = MultipartForm.GetContentType ();
		}

		private void SetHeaders ()
		{
			if (Headers.Count > 0) {
				foreach (var pair in Headers) {
					request.Headers.Add (pair.Key, pair.Value);
				}
			}
		}

		public void SetRequestData (byte[] bytes)
		{
			RequestData = bytes;
		}

		public void SetRequestData (string data)
		{
			RequestData = Encoding.UTF8.GetBytes (data);
		}

		public void SetRequestData (Dictionary<string, string> parameters)
		{
			var requestParams = new string [parameters.Count];

			var count = 0;
			foreach (var parameter in parameters) {
				// Only values are escaped and keys go in as given, so {"q":"a b"} becomes
				// "q=a%20b"; pairs follow the dictionary's enumeration order.
				requestParams [count] = parameter.Key + "=" + Uri.EscapeDataString (parameter.Value);
				count += 1;
			}

			SetRequestData (string.Join ("&", requestParams));
		}

		public void SetUploadData (Dictionary<string, string> parameters, Dictionary<string, string> filesPaths)
		{
			// The address is read at this point, so SetAddress must be called before this method
			// for the form to get it.
			var multipartForm = new MultipartFormRequest (address, "POST", "application/json", null);
			var filesToUpload = new List<MultipartFormRequest.IStreamForUpload> ();

			foreach (var fileName in filesPaths.Keys) {
				var filePath = filesPaths [fileName];
				// Each key becomes the uploaded file name and its value the local path, and every
				// part uses the field name "file".
				filesToUpload.Add (new MultipartFormRequest.FileStreamForUpload ("file", fileName, "file", filePath));
			}

			multipartForm.FieldsToSend = parameters;
			multipartForm.StreamsToSend = filesToUpload;

			MultipartForm = multipartForm;
		}

		private void WriteRequestData ()
		{
			// Only POST sends a body, so data set for any other method is ignored.
			if (Method != "POST")
				return;

			if (MultipartForm != null) {
				// Chunked sending with write buffering off lets the multipart body go out without
				// a Content-Length known in advance.
				request.SendChunked = true;
				request.AllowWriteStreamBuffering = false;
			}

			// The callback runs on another thread, and this event and the captured error carry its
			// outcome back to this blocking call.
			AutoResetEvent asyncOpsAreDone = new AutoResetEvent (false);
			Exception error = null;
			request.BeginGetRequestStream ((token) => {
				try {
					using (var requestStream = request.EndGetRequestStream (token)) {
						if (MultipartForm != null) {
							WriteMultipartFormData (requestStream);
						} else if (RequestData != null && RequestData.Length > 0) {
							requestStream.Write (RequestData, 0, RequestData.Length);
						}
						requestStream.Flush ();
					}
				} catch (Exception ex) {
					error = ex;
				} finally {
					asyncOpsAreDone.Set ();
				}
			}, request);

			// wait until async op is completed
			if (!asyncOpsAreDone.WaitOne (RequestTimeout)) {
				// Aborting stops the pending stream operation, and the caller gets a generic
				// timeout exception.
				request.Abort ();
				throw new Exception ("Request timeout.");
			}

			// A failure inside the callback is rethrown here, wrapped, with the original kept as
			// the inner exception.
			if (error != null)
				throw new Exception ("Error writing request stream", error);
		}

		private void WriteMultipartFormData (Stream requestStream)
		{
			using (var source = new MemoryStream ()) {
				MultipartForm.ProcessRequestStream (source);
				source.Seek (0, SeekOrigin.Begin);

				var buffer = new byte[4 * 1024];
				long uploaded = 0;
				int read;
				while ((read = source.Read (buffer, 0, buffer.Length)) > 0) {
					requestStream.Write (buffer, 0, read);
					// The count is cumulative, so a 10000-byte body raises events at 4096, 8192
					// and 10000.
					uploaded += read;

					if (OnUploadProgress != null)
						OnUploadProgress (this, new UploadProgressEventArgs (uploaded));
				}
			}
		}

		public IWebResponse GetResponse ()
		{
			CreateRequest ();
			WriteRequestData ();

			// The caller owns the returned wrapper and disposes the response through it.
			return new WebResponseWrapper(request.GetResponse ());
		}

		public string GetStringResponse ()
		{
			CreateRequest ();
			WriteRequestData ();

			AutoResetEvent asyncOpsAreDone = new AutoResetEvent (false);
			string result = "";
			Exception error = null;
			request.BeginGetResponse ((token) => {
				try {
					using (var response = request.EndGetResponse (token))
					using (var responseStream = response.GetResponseStream()) {
						var stream = new StreamReader(responseStream);

						result = stream.ReadToEnd ();
					}
				} catch (Exception ex) {
					error = ex;
				} finally {
					asyncOpsAreDone.Set ();
				}
			}, null);

			// wait until async op is completed
			if (!asyncOpsAreDone.WaitOne (RequestTimeout)) {
				// This wait is separate from the one in WriteRequestData, so the full time allowed
				// can reach about twice RequestTimeout.
				error = new Exception ("Request timeout.");
				request.Abort ();
			}

			// Unlike WriteRequestData, this rethrows callback errors unwrapped.
			if (error != null)
				throw error;

			return result;
		}
	
		public void GetResponseAsync (Action<StreamReader> callback)
		{
			CreateRequest ();
			WriteRequestData ();

			// This event is set as soon as the response callback starts, so the timeout covers
			// only the wait for the response and not the time spent inside the callback.
			AutoResetEvent getResponseStarted = new AutoResetEvent (false);

			Task errorOnTimeout = new Task (() => {
				if (!getResponseStarted.WaitOne (RequestTimeout)) {
					request.Abort ();
					errorCallback(new Exception ("Request timeout."));
				}
			});

			request.BeginGetResponse ((token) => {
				getResponseStarted.Set ();
				try {
					using (var response = request.EndGetResponse (token))
					using (var responseStream = response.GetResponseStream()) {
						var stream = new StreamReader(responseStream);

						// The reader works only inside the callback, because the response and its
						// stream are disposed as soon as the callback returns.
						callback(stream);
					}
				} catch (Exception ex) {
					// With no error callback set, the exception is swallowed and the caller gets
					// no signal.
					if (errorCallback != null) {
						errorCallback (ex);
						return;
					} else
						return;
				}
			}, null);

			// The timeout task starts only after BeginGetResponse has been issued.
			errorOnTimeout.Start ();
		}

		/// <summary>
		/// Only GZip is turned on, so Deflate-encoded responses are not decompressed.
		/// </summary>
		private DecompressionMethods AutomaticDecompression {
			get {
				if (GZipDecompression)
					return DecompressionMethods.GZip;
				return DecompressionMethods.None;
			}
		}

		/// <summary>
		/// GetResponseAsync uses this for both timeouts and response failures, so it must be set
		/// before that call.
		/// </summary>
		Action<Exception> errorCallback;

		public void SetErrorCallback (Action<Exception> callback)
		{
			errorCallback = callback;
		}

		public void Abort ()
		{
			// Calling Abort before any send throws instead of doing nothing.
			if (request == null)
				throw new InvalidOperationException ("Request not started yet");
			
			request.Abort ();
		}
	}
}
