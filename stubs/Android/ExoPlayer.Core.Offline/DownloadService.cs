// Stands in for Android: ExoPlayer's offline downloads (the app only imports this namespace).
namespace ExoPlayer.Core.Offline
{
    public abstract class DownloadService : Android.App.Service
    {
    }
}
