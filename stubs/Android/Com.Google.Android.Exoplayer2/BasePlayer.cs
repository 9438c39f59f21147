// Stands in for Android: ExoPlayer's BasePlayer and SimpleExoPlayer (keeps media source, play/pause, state, position, listeners; decodes nothing).
using System.Collections.Generic;
using System.Diagnostics;
using Android.Content;
using Com.Google.Android.Exoplayer2.Source;

namespace Com.Google.Android.Exoplayer2
{
    public abstract class BasePlayer : Java.Lang.Object, IPlayer
    {
        readonly List<IPlayerEventListener> listeners = new List<IPlayerEventListener>();
        readonly Stopwatch playing = new Stopwatch();
        bool playWhenReady;
        int state = Player.StateIdle;
        long position;

        public int CurrentWindowIndex { get; private set; }
        /// <summary>
        /// The state never reaches StateEnded here, unlike ExoPlayer, which enters it at the end of
        /// the media.
        /// </summary>
        public int PlaybackState => state;
        public bool IsPlaying => playWhenReady && state == Player.StateReady;
        // Position advances with the clock while playing.
        public long CurrentPosition => position + playing.ElapsedMilliseconds;
        public long ContentPosition => CurrentPosition;

        public bool PlayWhenReady
        {
            get => playWhenReady;
            set
            {
                if (playWhenReady == value) return;
                bool wasPlaying = IsPlaying;
                playWhenReady = value;
                Changed(wasPlaying);
            }
        }

        public void AddListener(IPlayerEventListener listener) => listeners.Add(listener);

        public void SeekTo(long positionMs) => SeekTo(CurrentWindowIndex, positionMs);

        public void SeekTo(int windowIndex, long positionMs)
        {
            // Any window index is taken and an unset time becomes 0 here; ExoPlayer throws
            // IllegalSeekPositionException for an index outside the timeline and seeks an unset
            // time to the window's default position.
            position = positionMs == C.TimeUnset ? 0 : positionMs;
            CurrentWindowIndex = windowIndex;
            if (playing.IsRunning) playing.Restart();
            foreach (var l in listeners.ToArray()) l.OnPositionDiscontinuity(1);
        }

        public void Stop(bool reset)
        {
            if (reset) { CurrentWindowIndex = 0; position = 0; OnReset(); }
            SetState(Player.StateIdle);
        }

        public virtual void Release()
        {
            Stop(false);
            listeners.Clear();
        }

        protected virtual void OnReset() { }

        protected void SetState(int newState)
        {
            if (state == newState) return;
            bool wasPlaying = IsPlaying;
            state = newState;
            Changed(wasPlaying);
        }

        void Changed(bool wasPlaying)
        {
            if (wasPlaying && !IsPlaying) { position += playing.ElapsedMilliseconds; playing.Reset(); }
            if (!wasPlaying && IsPlaying) playing.Restart();
            foreach (var l in listeners.ToArray()) l.OnPlayerStateChanged(playWhenReady, state);
            if (wasPlaying != IsPlaying) foreach (var l in listeners.ToArray()) l.OnIsPlayingChanged(IsPlaying);
        }
    }

    public class SimpleExoPlayer : BasePlayer
    {
        public class Builder : Java.Lang.Object
        {
            readonly Context context;

            public Builder(Context context) { this.context = context; }

            public SimpleExoPlayer Build() => new SimpleExoPlayer(context);
        }

        SimpleExoPlayer(Context context) { Context = context; }

        public Context Context { get; }
        public IMediaSource MediaSource { get; private set; }

        // The source is taken as ready at once: nothing is buffered or decoded here.
        public void Prepare(IMediaSource mediaSource, bool resetPosition, bool resetState)
        {
            MediaSource = mediaSource;
            if (resetPosition) SeekTo(0, 0);
            SetState(Player.StateReady);
        }

        protected override void OnReset() => MediaSource = null;
    }
}
