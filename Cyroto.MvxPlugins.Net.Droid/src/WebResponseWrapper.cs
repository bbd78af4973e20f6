/*
 * Exposes a WebResponse through IWebResponse by forwarding the length, content type and stream to
 * it. Disposing the wrapper disposes the underlying response, so any stream taken from it should
 * be read first.
 */
using Cyroto.MvxPlugins.Net.Core;
using System.Net;
using System.IO;

namespace Cyroto.MvxPlugins.Net.Droid
{
	public class WebResponseWrapper : IWebResponse
	{
		WebResponse Response { get; set; }

		internal WebResponseWrapper (WebResponse response)
		{
			Response = response;
		}

		public long ContentLength {
			get {
				return Response.ContentLength;
			}
		}

		public string ContentType {
			get {
				return Response.ContentType;
			}
		}

		public Stream GetResponseStream() 
		{
			return Response.GetResponseStream ();
		}

		public void Dispose ()
		{
			Response.Dispose();
		}
	}
}
