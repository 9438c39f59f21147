// Stand-in for FFImageLoading's ImageService (cache invalidation; its disk cache lives in the app's CacheDir as on Android).
using System.IO;
using System.Threading.Tasks;
using FFImageLoading.Cache;

namespace FFImageLoading.Cache
{
    public enum CacheType { Memory, Disk, All, None }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        static string DiskCachePath => Path.Combine(Android.App.Application.Context.CacheDir.AbsolutePath, "FFSimpleDiskCache");

        // Nothing decodes bitmaps here, so the memory cache is always empty; Disk/All empty the disk cache folder.
        public Task InvalidateCacheAsync(CacheType cacheType) => Task.Run(() =>
        {
            if ((cacheType == CacheType.Disk || cacheType == CacheType.All) && Directory.Exists(DiskCachePath))
                foreach (string f in Directory.GetFiles(DiskCachePath)) File.Delete(f);
        });
    }
}
