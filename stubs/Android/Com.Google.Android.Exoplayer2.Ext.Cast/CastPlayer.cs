// Stands in for Android: ExoPlayer's cast extension (CastPlayer, MediaItem, listeners); no Cast session ever exists here.
using Android.Gms.Cast;
using Android.Gms.Cast.Framework;

namespace Com.Google.Android.Exoplayer2.Ext.Cast
{
    public interface ISessionAvailabilityListener
    {
        void OnCastSessionAvailable();
        void OnCastSessionUnavailable();
    }

    public interface IMediaItemConverter
    {
        MediaItem ToMediaItem(MediaQueueItem mediaQueueItem);
        MediaQueueItem ToMediaQueueItem(MediaItem mediaItem);
    }

    public sealed class MediaItem : Java.Lang.Object
    {
        MediaItem(global::Android.Net.Uri uri) { Uri = uri; }

        public global::Android.Net.Uri Uri { get; }

        public sealed class Builder : Java.Lang.Object
        {
            global::Android.Net.Uri uri;

            public Builder SetUri(global::Android.Net.Uri uri) { this.uri = uri; return this; }
            public MediaItem Build() => new MediaItem(uri);
        }
    }

    public sealed class CastPlayer : BasePlayer
    {
        readonly CastContext castContext;

        public CastPlayer(CastContext castContext) { this.castContext = castContext; }

        public ISessionAvailabilityListener SessionAvailabilityListener { get; private set; }
        public bool IsCastSessionAvailable => castContext.SessionManager.CurrentCastSession != null;

        /// <summary>
        /// The listener is only stored and never called in this stub, while the real CastPlayer
        /// calls it when a Cast session starts or ends.
        /// </summary>
        public void SetSessionAvailabilityListener(ISessionAvailabilityListener listener) => SessionAvailabilityListener = listener;

        // As CastPlayer: without a cast session there is no remote media client, so nothing is loaded and null comes back.
        public Java.Lang.Object LoadItem(MediaQueueItem item, long positionMs) => LoadItems(new[] { item }, 0, positionMs, 0);

        public Java.Lang.Object LoadItems(MediaQueueItem[] items, int startWindowIndex, long positionMs, int repeatMode) =>
            IsCastSessionAvailable ? throw new Java.Lang.IllegalStateException("Cast sessions do not exist on this device") : null;
    }
}
