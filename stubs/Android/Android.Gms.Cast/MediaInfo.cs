// Stands in for Android: Google Cast's media description (MediaMetadata, MediaInfo, MediaQueueItem).
using System.Collections.Generic;

namespace Android.Gms.Cast
{
    public class MediaMetadata : Java.Lang.Object
    {
        public const int MediaTypeMovie = 1;
        public const string KeyTitle = "com.google.android.gms.cast.metadata.TITLE";
        public const string KeyAlbumArtist = "com.google.android.gms.cast.metadata.ALBUM_ARTIST";

        readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public MediaMetadata(int mediaType) { MediaType = mediaType; }

        public int MediaType { get; }

        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out string v) ? v : null;
    }

    public sealed class MediaInfo : Java.Lang.Object
    {
        public const int StreamTypeBuffered = 1;

        MediaInfo(string contentId) { ContentId = contentId; }

        public string ContentId { get; }
        public int StreamType { get; private set; }
        public string ContentType { get; private set; }
        public MediaMetadata Metadata { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly MediaInfo info;

            /// <summary>
            /// A null or empty content ID is accepted here, whereas the Cast SDK's builder throws
            /// IllegalArgumentException for it.
            /// </summary>
            public Builder(string contentId) { info = new MediaInfo(contentId); }

            public Builder SetStreamType(int streamType) { info.StreamType = streamType; return this; }
            public Builder SetContentType(string contentType) { info.ContentType = contentType; return this; }
            public Builder SetMetadata(MediaMetadata metadata) { info.Metadata = metadata; return this; }
            public MediaInfo Build() => info;
        }
    }

    public sealed class MediaQueueItem : Java.Lang.Object
    {
        MediaQueueItem(MediaInfo media) { Media = media; }

        public MediaInfo Media { get; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly MediaInfo media;

            public Builder(MediaInfo media) { this.media = media; }

            public MediaQueueItem Build() => new MediaQueueItem(media);
        }
    }
}
