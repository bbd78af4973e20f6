/*
 * Builds a multipart/form-data body and the matching Content-Type header. A caller fills
 * FieldsToSend and StreamsToSend, sends GetContentType as the header, then passes the open request
 * stream to ProcessRequestStream, which writes every part in one pass. The header and the body
 * share this instance's boundary, so both must come from the same object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Cyroto.MvxPlugins.Net.Droid
{
	/// <summary>
	/// A multipart/form-data body: each field, then each stream as a file part, between boundaries.
	/// </summary>
	public class MultipartFormRequest
	{
		public interface IStreamForUpload
		{
			string FieldName { get; }
			string FileName { get; }
			string ContentType { get; }
			void WriteTo (Stream stream);
		}

		public class FileStreamForUpload : IStreamForUpload
		{
			public FileStreamForUpload (string fieldName, string fileName, string contentType, string path)
			{
				FieldName = fieldName;
				FileName = fileName;
				ContentType = contentType;
				Path = path;
			}

			public string FieldName { get; private set; }
			public string FileName { get; private set; }
			public string ContentType { get; private set; }
			public string Path { get; private set; }

			public void WriteTo (Stream stream)
			{
				using (var file = File.OpenRead (Path)) {
					file.CopyTo (stream);
				}
			}
		}

		/// <summary>
		/// A fresh GUID in N format (32 hex digits) per instance makes it unlikely that any sent
		/// content repeats the boundary line.
		/// </summary>
		readonly string boundary = "----------" + Guid.NewGuid ().ToString ("N");

		public MultipartFormRequest (Uri url, string verb, string accept, object tag)
		{
			Url = url;
			Verb = verb;
			Accept = accept;
			Tag = tag;
			FieldsToSend = new Dictionary<string, string> ();
			StreamsToSend = new List<IStreamForUpload> ();
		}

		public Uri Url { get; private set; }
		public string Verb { get; private set; }
		public string Accept { get; private set; }
		public object Tag { get; private set; }

		public Dictionary<string, string> FieldsToSend { get; set; }
		public List<IStreamForUpload> StreamsToSend { get; set; }

		public string GetContentType ()
		{
			return "multipart/form-data; boundary=" + boundary;
		}

		public void ProcessRequestStream (Stream stream)
		{
			// A null collection is skipped; with both null, the body holds only the closing
			// delimiter.
			if (FieldsToSend != null) {
				foreach (var field in FieldsToSend) {
					Write (stream, "--" + boundary + "\r\n" +
					       "Content-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" +
					       field.Value + "\r\n");
				}
			}

			if (StreamsToSend != null) {
				foreach (var upload in StreamsToSend) {
					Write (stream, "--" + boundary + "\r\n" +
					       "Content-Disposition: form-data; name=\"" + upload.FieldName + "\"; filename=\"" + upload.FileName + "\"\r\n" +
					       "Content-Type: " + upload.ContentType + "\r\n\r\n");
					// File bytes are copied unchanged after the part headers, and the CRLF that
					// follows ends the part before the next boundary.
					upload.WriteTo (stream);
					Write (stream, "\r\n");
				}
			}

			// The closing delimiter ends in -- and must come last.
			Write (stream, "--" + boundary + "--\r\n");
		}

		static void Write (Stream stream, string text)
		{
			var bytes = Encoding.UTF8.GetBytes (text);
			stream.Write (bytes, 0, bytes.Length);
		}
	}
}
