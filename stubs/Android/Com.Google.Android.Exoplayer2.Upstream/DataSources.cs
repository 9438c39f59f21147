// Stands in for Android: ExoPlayer's upstream data source factories (HTTP with a user agent, local files) and bandwidth meter.
using Android.Content;

namespace Com.Google.Android.Exoplayer2.Upstream
{
    public interface IDataSourceFactory
    {
    }

    public interface ITransferListener
    {
    }

    public sealed class DefaultHttpDataSourceFactory : Java.Lang.Object, IDataSourceFactory
    {
        public DefaultHttpDataSourceFactory(string userAgent) : this(userAgent, null) { }
        public DefaultHttpDataSourceFactory(string userAgent, ITransferListener listener) { UserAgent = userAgent; }

        public string UserAgent { get; }
    }

    public sealed class FileDataSourceFactory : Java.Lang.Object, IDataSourceFactory
    {
    }

    public static class FileDataSource
    {
        public sealed class Factory : Java.Lang.Object, IDataSourceFactory
        {
        }
    }

    public sealed class DefaultBandwidthMeter : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }

            public DefaultBandwidthMeter Build() => new DefaultBandwidthMeter();
        }
    }
}

namespace Com.Google.Android.Exoplayer2.Upstream.Cache
{
    // The app only imports this namespace (media caching), which it never uses.
    public interface ICache { }
}
