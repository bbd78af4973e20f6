/*
 * Collects form parts as writers that run later and turns them, when asked, into one UTF-8
 * multipart body that ends with the closing boundary. ContentType carries the same boundary for
 * the request header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ixnovik.Core.Helper.Net
{
	/// <summary>
	/// Builds a multipart/form-data body (RFC 7578): text fields and files, in the order added.
	/// </summary>
	public class MultipartFormBuilder
	{
		/// <summary>
		/// Each part writes itself only when GetBytes runs, so a second GetBytes call builds the
		/// body again and reopens each file.
		/// </summary>
		readonly List<Action<Stream>> parts = new List<Action<Stream>>();

		public MultipartFormBuilder()
		{
			// The 32 hex digits of a new GUID give each builder its own boundary.
			Boundary = "----IxnovikFormBoundary" + Guid.NewGuid().ToString("N");
		}

		public string Boundary { get; private set; }

		public string ContentType
		{
			get { return "multipart/form-data; boundary=" + Boundary; }
		}

		public void AddField(string name, string value)
		{
			parts.Add(body => {
				Write(body, String.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n", Boundary, name));
				Write(body, value ?? String.Empty);
				Write(body, "\r\n");
			});
		}

		public void AddFile(string name, FileInfo file)
		{
			parts.Add(body => {
				Write(body, String.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: application/octet-stream\r\n\r\n", Boundary, name, file.Name));
				using (var content = file.OpenRead())
				{
					content.CopyTo(body);
				}
				Write(body, "\r\n");
			});
		}

		/// <summary>
		/// The body with every part added so far; files are read now.
		/// </summary>
		public byte[] GetBytes()
		{
			using (var body = new MemoryStream())
			{
				foreach (var part in parts)
				{
					part(body);
				}
				// AddField("a", "1") alone gives --B, the disposition line, a blank line, 1, then
				// --B-- as the final line.
				Write(body, String.Format("--{0}--\r\n", Boundary));
				return body.ToArray();
			}
		}

		static void Write(Stream body, string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			body.Write(bytes, 0, bytes.Length);
		}
	}
}
