using System;
using System.Collections.Generic;
using System.IO;

namespace Cyroto.MvxPlugins.IO.Core
{
    /// <summary>
    /// File operations on native paths; the Android implementation is FileWrapper.
    /// </summary>
    public interface IFile
    {
        /// <summary>
        /// Size of the file in bytes.
        /// </summary>
        long GetLength(string path);

        /// <summary>
        /// Copies the source to the end of the file, creating it if needed, and reports the
        /// number of bytes written by each block.
        /// </summary>
        void AppendAllBytes(string path, Stream source, Action<int> progress);

        /// <summary>
        /// Writes a zip archive holding the given files at zipPath.
        /// </summary>
        void CreateZipFile(List<string> files, string zipPath);

        /// <summary>
        /// Writes the decompressed content of a gzip file to outPath.
        /// </summary>
        void DecompressGZip(string gzipPath, string outPath);

        StreamReader GetStreamReader(string path);
    }
}
