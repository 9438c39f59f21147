// Stands in for Android: android.media (the app only imports this namespace; here the media scanner walks DCIM at each query).
namespace Android.Media
{
    public static class MediaScannerConnection
    {
    }
}
