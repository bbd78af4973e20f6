using System;

namespace Cyroto.MvxPlugins.Net.Core
{
    public class UploadProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Bytes sent so far in this upload.
        /// </summary>
        public long TotalSent { get; private set; }

        public UploadProgressEventArgs(long totalSent)
        {
            TotalSent = totalSent;
        }
    }
}
