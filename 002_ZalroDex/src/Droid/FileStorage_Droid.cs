using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Essentials;
using AndroidApp = Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(ZalroDex.Droid.FileStorage_Droid))]

namespace ZalroDex.Droid
{
    public class FileStorage_Droid : IFileStorage
    {
        /// <summary>
        /// Where downloaded files are kept: the app's folder on external storage, else its private files.
        /// </summary>
        public string GetStoragePath()
        {
            var dir = AndroidApp.Application.Context.GetExternalFilesDir(null) ?? AndroidApp.Application.Context.FilesDir;
            Directory.CreateDirectory(dir.AbsolutePath);
            return dir.AbsolutePath;
        }

        /// <summary>
        /// Where the offline library and download queue are saved: the app's private files.
        /// </summary>
        public string GetHomePath()
        {
            string path = AndroidApp.Application.Context.FilesDir.AbsolutePath;
            Directory.CreateDirectory(path);
            return path;
        }

        public List<string> GetFilesList()
        {
            return Directory.GetFiles(GetStoragePath()).ToList();
        }

        public ulong GetStorageFreeSpace()
        {
            return (ulong)new StatFs(GetStoragePath()).AvailableBytes;
        }

        /// <summary>
        /// Null when the file does not exist.
        /// </summary>
        public string ReadTextFile(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void WriteTextFile(string path, string contents)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, contents);
        }

        public Stream OpenReadBinaryFile(string path)
        {
            return File.OpenRead(path);
        }

        public Stream OpenWriteBinaryFile(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return File.Create(path);
        }

        public void DeleteFile(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// -1 when the file does not exist.
        /// </summary>
        public long GetFileSize(string path)
        {
            var info = new FileInfo(path);
            return info.Exists ? info.Length : -1;
        }

        /// <summary>
        /// Throws PermException unless storage read and write are granted.
        /// </summary>
        public async Task AskPermission()
        {
            if (await Permissions.RequestAsync<Permissions.StorageRead>() != PermissionStatus.Granted
                || await Permissions.RequestAsync<Permissions.StorageWrite>() != PermissionStatus.Granted)
                throw new PermException();
        }
    }
}
