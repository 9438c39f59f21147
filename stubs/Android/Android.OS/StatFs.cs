// Stands in for Android: android.os.StatFs (space of the file system holding a path).
using System.IO;
using System.Linq;

namespace Android.OS
{
    public class StatFs : Java.Lang.Object
    {
        readonly DriveInfo drive;

        // The mount point that holds the path (the longest matching root).
        public StatFs(string path)
        {
            string full = Path.GetFullPath(path);
            drive = DriveInfo.GetDrives().Where(d => full.StartsWith(d.RootDirectory.FullName)).OrderByDescending(d => d.RootDirectory.FullName.Length).First();
        }

        public long AvailableBytes => drive.AvailableFreeSpace;
    }
}
