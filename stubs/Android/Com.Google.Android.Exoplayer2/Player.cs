// Stands in for Android: ExoPlayer's Player contract (IPlayer, Player states, C constants, listener, errors).
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Trackselection;

namespace Com.Google.Android.Exoplayer2
{
    public interface IPlayer
    {
        bool PlayWhenReady { get; set; }
        int PlaybackState { get; }
        long CurrentPosition { get; }
    }

    public static class Player
    {
        public const int StateIdle = 1;
        public const int StateReady = 3;
        public const int StateEnded = 4;
    }

    public static class C
    {
        public const int IndexUnset = -1;
        public const long TimeUnset = long.MinValue + 1;
    }

    public interface IPlayerEventListener
    {
        void OnPlayerStateChanged(bool playWhenReady, int playbackState);
        void OnIsPlayingChanged(bool isPlaying);
        void OnPositionDiscontinuity(int reason);
    }

    public interface IPlaybackPreparer
    {
        void PreparePlayback();
    }

    // Types the app's listener signatures name; nothing here produces them.
    public sealed class PlaybackParameters : Java.Lang.Object { }

    public abstract class Timeline : Java.Lang.Object { }

    public sealed class ExoPlaybackException : Java.Lang.Exception
    {
        public const int TypeRenderer = 1;

        ExoPlaybackException(int type, Java.Lang.Exception cause) : base(null, cause) { Type = type; }

        public int Type { get; }
        public Java.Lang.Exception RendererException => Type == TypeRenderer ? (Java.Lang.Exception)Cause : throw new Java.Lang.IllegalStateException("Not a renderer error");
    }
}

namespace Com.Google.Android.Exoplayer2.Trackselection
{
    public sealed class TrackSelectionArray : Java.Lang.Object { }

    // The player here has no tracks to select among; the factory is only created.
    public static class AdaptiveTrackSelection
    {
        public class Factory : Java.Lang.Object { }
    }
}
