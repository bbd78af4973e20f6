using System.Net;

namespace Ixnovik.Core.Helper.Net
{
	public static class WebClientExtensions
	{
		/// <summary>
		/// Sends the form as a multipart/form-data request and gives back the reply. The upload runs
		/// as an async one so the client raises UploadProgressChanged; the call waits for it.
		/// </summary>
		public static byte[] UploadMultipart(this WebClient client, string url, string method, MultipartFormBuilder form)
		{
			client.Headers[HttpRequestHeader.ContentType] = form.ContentType;
			return client.UploadDataTaskAsync(url, method, form.GetBytes()).GetAwaiter().GetResult();
		}
	}
}
