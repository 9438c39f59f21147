// Stands in for Android: ExoPlayer's PlayerView and PlayerControlView (keep the player shown, listeners, artwork, controller visibility).
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Com.Google.Android.Exoplayer2.UI
{
    public interface IErrorMessageProvider
    {
        global::Android.Util.Pair GetErrorMessage(Java.Lang.Object throwable);
    }

    public class PlayerControlView : FrameLayout
    {
        public interface IVisibilityListener
        {
            void OnVisibilityChange(int visibility);
        }

        IVisibilityListener visibilityListener;

        /// <summary>
        /// No buttons or progress bar here, unlike ExoPlayer, which inflates them from its layout.
        /// </summary>
        public PlayerControlView(Context context) : base(context) { }

        public IPlayer Player { get; set; }

        internal void SetVisibilityListener(IVisibilityListener listener) => visibilityListener = listener;

        public void Show() => SetShown(ViewStates.Visible);
        public void Hide() => SetShown(ViewStates.Gone);

        void SetShown(ViewStates v)
        {
            if (Visibility == v) return;
            Visibility = v;
            visibilityListener?.OnVisibilityChange((int)v);
        }
    }

    public class PlayerView : FrameLayout
    {
        readonly PlayerControlView controller;

        public PlayerView(Context context) : base(context)
        {
            controller = new PlayerControlView(context);
            AddView(controller);
        }

        public IPlayer Player
        {
            get => controller.Player;
            // Only the controller gets the player here; ExoPlayer's PlayerView also binds it to
            // its video surface, subtitles and artwork.
            set => controller.Player = value;
        }

        public IErrorMessageProvider ErrorMessageProvider { get; private set; }
        public IPlaybackPreparer PlaybackPreparer { get; private set; }
        public Bitmap DefaultArtwork { get; private set; }

        public void SetControllerVisibilityListener(PlayerControlView.IVisibilityListener listener) => controller.SetVisibilityListener(listener);
        public void SetErrorMessageProvider(IErrorMessageProvider errorMessageProvider) => ErrorMessageProvider = errorMessageProvider;
        public void SetPlaybackPreparer(IPlaybackPreparer playbackPreparer) => PlaybackPreparer = playbackPreparer;
        public void SetDefaultArtwork(Bitmap defaultArtwork) => DefaultArtwork = defaultArtwork;
    }
}
