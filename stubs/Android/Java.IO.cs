// Stands in for Java.IO (Mono.Android): File, on System.IO.
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = Path.GetFullPath(path);
        }

        public File(File dir, string name) : this(Path.Combine(dir.AbsolutePath, name))
        {
        }

        public File(string dir, string name) : this(Path.Combine(dir, name))
        {
        }

        public string AbsolutePath { get; private set; }
        public string Name { get { return Path.GetFileName(AbsolutePath); } }
        public bool Exists() { return System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath); }
        public bool IsDirectory { get { return Directory.Exists(AbsolutePath); } }
        public bool Mkdirs() { Directory.CreateDirectory(AbsolutePath); return true; }

        public override string ToString()
        {
            return AbsolutePath;
        }
    }
}
