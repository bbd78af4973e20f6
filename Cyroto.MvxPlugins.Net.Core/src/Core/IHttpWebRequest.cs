using System;
using System.Collections.Generic;

namespace Cyroto.MvxPlugins.Net.Core
{
    /// <summary>
    /// One HTTP request, built by setting its members and sent by one Get* call; the Android
    /// implementation is HttpWebRequestWrapper.
    /// </summary>
    public interface IHttpWebRequest
    {
        TimeSpan RequestTimeout { get; set; }

        TimeSpan ReadWriteTimeout { get; set; }

        string Method { get; set; }

        string Accept { get; set; }

        HttpProtocolVersion ProtocolVersion { get; set; }

        void SetAddress(string address);

        /// <summary>
        /// Requests the resource from this byte position on.
        /// </summary>
        void ResumeFrom(long position);

        void AddHeader(string name, string value);

        /// <summary>
        /// POST body of url-encoded name=value pairs.
        /// </summary>
        void SetRequestData(Dictionary<string, string> parameters);

        /// <summary>
        /// POST body as a multipart form of the fields and the files (name to path).
        /// </summary>
        void SetUploadData(Dictionary<string, string> parameters, Dictionary<string, string> filesPaths);

        IWebResponse GetResponse();

        string GetStringResponse();
    }
}
