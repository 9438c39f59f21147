// Stands in for Android: java.io.File over this machine's file system.
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }

        public string Path { get; }
        /// <summary>
        /// GetFullPath also removes ".." segments, which Java's getAbsolutePath keeps.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

        public override string ToString() => Path;
    }
}
