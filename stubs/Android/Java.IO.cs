// Stands in for Java.IO (Mono.Android): File and FileInputStream on System.IO, the file descriptor and IOException.
using System;
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public File(File dir, string name) : this(System.IO.Path.Combine(dir.Path, name))
        {
        }

        public File(string dir, string name) : this(System.IO.Path.Combine(dir, name))
        {
        }

        public string Path { get; private set; }
        public string AbsolutePath { get { return System.IO.Path.GetFullPath(Path); } }
        public string Name { get { return System.IO.Path.GetFileName(Path); } }

        public bool Exists()
        {
            return System.IO.File.Exists(Path) || Directory.Exists(Path);
        }

        public long Length()
        {
            return System.IO.File.Exists(Path) ? new FileInfo(Path).Length : 0;
        }

        public bool Delete()
        {
            if (System.IO.File.Exists(Path))
            {
                System.IO.File.Delete(Path);
                return true;
            }
            if (Directory.Exists(Path) && Directory.GetFileSystemEntries(Path).Length == 0)
            {
                Directory.Delete(Path);
                return true;
            }
            return false;
        }

        public bool RenameTo(File dest)
        {
            try
            {
                System.IO.File.Move(Path, dest.Path, true);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public bool Mkdirs()
        {
            if (Directory.Exists(Path))
            {
                return false;
            }
            // A failed creation, or a path that is an existing file, throws here, where Java
            // returns false.
            Directory.CreateDirectory(Path);
            return true;
        }

        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            var dir = directory != null ? directory.Path : System.IO.Path.GetTempPath();
            Directory.CreateDirectory(dir);
            // The prefix is not checked, unlike Java, which throws IllegalArgumentException for
            // one shorter than three characters.
            var path = System.IO.Path.Combine(dir, prefix + Guid.NewGuid().ToString("N") + (suffix ?? ".tmp"));
            using (System.IO.File.Create(path))
            {
            }
            return new File(path);
        }

        public override string ToString()
        {
            return Path;
        }
    }

    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path)
        {
            Path = path;
        }

        /// <summary>The file this descriptor is open on.</summary>
        public string Path { get; private set; }
    }

    public abstract class InputStream : Java.Lang.Object
    {
    }

    public class FileInputStream : InputStream
    {
        public FileInputStream(File file)
        {
            if (!System.IO.File.Exists(file.Path))
            {
                throw new FileNotFoundException(file.Path);
            }
            // The file is only checked for existence and never opened, so Close has nothing to
            // release, unlike Java.
            FD = new FileDescriptor(file.Path);
        }

        public FileDescriptor FD { get; private set; }

        public virtual void Close()
        {
        }
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}
