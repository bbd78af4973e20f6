using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Cyroto.MvxPlugins.IO.Core;

namespace Cyroto.MvxPlugins.IO.Droid
{
	/// <summary>
	/// File operations on native paths, straight on System.IO.
	/// </summary>
	public class FileWrapper : IFile
	{
		public long GetLength (string path)
		{
			return new FileInfo (path).Length;
		}

		/// <summary>
		/// Reads the source to its end, appending each block to the file as it arrives.
		/// </summary>
		public void AppendAllBytes (string path, Stream source, Action<int> progress)
		{
			var buffer = new byte[16 * 1024];
			using (var target = new FileStream (path, FileMode.Append, FileAccess.Write)) {
				int read;
				while ((read = source.Read (buffer, 0, buffer.Length)) > 0) {
					target.Write (buffer, 0, read);
					if (progress != null)
						progress (read);
				}
			}
		}

		/// <summary>
		/// Each file goes in under its own name; an existing archive at zipPath is replaced.
		/// </summary>
		public void CreateZipFile (List<string> files, string zipPath)
		{
			if (File.Exists (zipPath))
				File.Delete (zipPath);

			using (var archive = ZipFile.Open (zipPath, ZipArchiveMode.Create)) {
				foreach (var file in files) {
					archive.CreateEntryFromFile (file, Path.GetFileName (file));
				}
			}
		}

		public void DecompressGZip (string gzipPath, string outPath)
		{
			using (var source = File.OpenRead (gzipPath))
			using (var gzip = new GZipStream (source, CompressionMode.Decompress))
			using (var target = File.Create (outPath)) {
				gzip.CopyTo (target);
			}
		}

		public StreamReader GetStreamReader (string path)
		{
			return new StreamReader (path);
		}
	}
}
