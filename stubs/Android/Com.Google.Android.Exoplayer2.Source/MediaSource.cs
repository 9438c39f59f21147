// Stands in for Android: ExoPlayer media sources (which URI, read through which data source factory).
using Com.Google.Android.Exoplayer2.Upstream;

namespace Com.Google.Android.Exoplayer2.Source
{
    public interface IMediaSource
    {
    }

    public sealed class ProgressiveMediaSource : Java.Lang.Object, IMediaSource
    {
        ProgressiveMediaSource(global::Android.Net.Uri uri, IDataSourceFactory dataSourceFactory) { Uri = uri; DataSourceFactory = dataSourceFactory; }

        public global::Android.Net.Uri Uri { get; }
        public IDataSourceFactory DataSourceFactory { get; }

        public sealed class Factory : Java.Lang.Object
        {
            readonly IDataSourceFactory dataSourceFactory;

            public Factory(IDataSourceFactory dataSourceFactory) { this.dataSourceFactory = dataSourceFactory; }

            public ProgressiveMediaSource CreateMediaSource(global::Android.Net.Uri uri) => new ProgressiveMediaSource(uri, dataSourceFactory);
        }
    }

    public sealed class ConcatenatingMediaSource : Java.Lang.Object, IMediaSource
    {
        public ConcatenatingMediaSource(params IMediaSource[] mediaSources) { MediaSources = mediaSources; }

        public IMediaSource[] MediaSources { get; }
    }

    public sealed class TrackGroupArray : Java.Lang.Object { }
}

namespace Com.Google.Android.Exoplayer2.Source.Ads
{
    // The app only imports this namespace (ad insertion), which it never uses.
    public interface IAdsLoader { }
}
