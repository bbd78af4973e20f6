using System;
using System.IO;

namespace Cyroto.MvxPlugins.Net.Core
{
    public interface IWebResponse : IDisposable
    {
        /// <summary>
        /// -1 when the server sent no length.
        /// </summary>
        long ContentLength { get; }

        Stream GetResponseStream();
    }
}
