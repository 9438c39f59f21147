/*
 * Full-screen media player that plays one local file or HTTP URI with ExoPlayer and can hand
 * playback over to a Google Cast receiver. The static startActivity builds the launching intent.
 * OnCreate wires the views and restores the saved window, position and autoplay flag.
 * InitializePlayer, reached from OnStart or OnResume, builds the local player, the media source,
 * the cast queue item and the cast player. SetCurrentPlayer and setCurrentItem carry the position
 * and play state between the two players when a cast session starts or ends. ReleasePlayer stores
 * the position in the start fields before dropping both players, so the next InitializePlayer
 * resumes from there.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Net;
using Android.Graphics;
using Android.Runtime;
using AndroidX.Fragment.App;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Source.Ads;
using Com.Google.Android.Exoplayer2.UI;
using Com.Google.Android.Exoplayer2.Upstream;
using Com.Google.Android.Exoplayer2.Util;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.Mediacodec;
using Android.Gms.Cast.Framework;
using Com.Google.Android.Exoplayer2.Ext.Cast;
using Com.Google.Android.Exoplayer2.Upstream.Cache;
using AndroidX.MediaRouter.App;
using Java.Net;
using Android.Util;
using Android.Gms.Cast;

namespace ZalroDex.Droid
{
    /// <summary>
    /// Because orientation, screen size, keyboard and navigation changes are declared here,
    /// rotating the device does not recreate the activity, and the players keep running through the
    /// change.
    /// </summary>
    [Activity(Label = "PlayerActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Navigation, Theme = "@style/Theme.AppCompat")]
    public class PlayerActivity : AndroidX.Fragment.App.FragmentActivity, View.IOnClickListener, PlayerControlView.IVisibilityListener, View.IOnSystemUiVisibilityChangeListener, IPlayerEventListener, ISessionAvailabilityListener, IMediaItemConverter, IPlaybackPreparer
    {
        /// <summary>
        /// Local video surface with its own controls; it is visible only while the local player is
        /// current.
        /// </summary>
        private PlayerView playerView;
        /// <summary>
        /// Control bar bound to castPlayer; it is shown while casting and hidden otherwise.
        /// </summary>
        private PlayerControlView castPlayerView;
        private AndroidX.MediaRouter.App.MediaRouteButton mediaRouteButton;
        /// <summary>
        /// Null until InitializePlayer runs and again after ReleasePlayer; InitializePlayer and
        /// OnResume use this null check to tell whether a player exists.
        /// </summary>
        private SimpleExoPlayer player;
        /// <summary>
        /// Stays null when the CastContext cannot be obtained, and ReleasePlayer resets it to null.
        /// </summary>
        private CastPlayer castPlayer;
        /// <summary>
        /// Whichever of player or castPlayer is in charge; null before the first SetCurrentPlayer
        /// and after ReleasePlayer.
        /// </summary>
        private BasePlayer currPlayer;
        /// <summary>
        /// HTTP data source factory built once in OnCreate; BuildMediaSource uses it for every URI
        /// that is not a file.
        /// </summary>
        private IDataSourceFactory mediaDataSourceFactory;
        /// <summary>
        /// Kept so setCurrentItem can prepare the local player again after Stop(true) reset it.
        /// </summary>
        private IMediaSource mediaSource;
        /// <summary>
        /// Cast form of the current item, always built from an HTTP URL, even for local files;
        /// setCurrentItem loads it into the cast player and ToMediaQueueItem returns it.
        /// </summary>
        private MediaQueueItem mediaQueueItem;
        private MediaItem mediaItem;
        /// <summary>
        /// Resume state: filled from the saved bundle or by UpdateStartPosition. ClearStartPosition
        /// resets it to autoplay with C.IndexUnset and C.TimeUnset, which InitializePlayer reads as
        /// having no saved position.
        /// </summary>
        private bool startAutoPlay;
        private int startWindow;
        private long startPosition;
        private CastContext castContext;
        /// <summary>
        /// Set by SetCurrentPlayer on a switch to cast and cleared by setCurrentItem once the queue
        /// item is loaded, so only that switch loads the item on the receiver.
        /// </summary>
        private bool castMediaQueueCreationPending;
        /// <summary>
        /// Read in OnCreate; when true the window never goes fullscreen, and both the served file
        /// URL and the cast item use audio/mpeg instead of video/mp4.
        /// </summary>
        private bool isAudio;

        /// <summary>
        /// InitializePlayer accepts only this intent action; any other action shows a toast and
        /// closes the activity. startActivity writes the extra keys below, and OnCreate,
        /// InitializePlayer and SetPoster read them back.
        /// </summary>
        public static string ACTION_VIEW = "gg.branovik.exoplayer.action.VIEW";
        public static string BACKGROUND_EXTRA = "gg.branovik.exoplayer.BACKGROUND";
        public static string ISAUDIO_EXTRA = "gg.branovik.exoplayer.ISAUDIO";
        public static string TITLE_EXTRA = "gg.branovik.exoplayer.TITLE";
        public static string ARTIST_EXTRA = "gg.branovik.exoplayer.ARTIST";

        /// <summary>
        /// Bundle keys under which OnSaveInstanceState stores the resume state that OnCreate reads
        /// back.
        /// </summary>
        private static string KEY_WINDOW = "window";
        private static string KEY_POSITION = "position";
        private static string KEY_AUTO_PLAY = "auto_play";

        private static DefaultBandwidthMeter BANDWIDTH_METER = new DefaultBandwidthMeter.Builder(global::Android.App.Application.Context).Build();
        /// <summary>
        /// One cookie manager shared by every instance; OnCreate installs it as the process-wide
        /// default CookieHandler, so java.net HTTP connections made afterwards share its cookies.
        /// </summary>
        private static CookieManager DEFAULT_COOKIE_MANAGER = new CookieManager();

        /// <summary>
        /// Supplies the text the player view shows on a playback error: a specific message for
        /// decoder initialization failures and the generic one for everything else.
        /// </summary>
        internal class PlayerErrorMessageProvider : Java.Lang.Object, IErrorMessageProvider
        {
            private Activity activity;
            public PlayerErrorMessageProvider(Activity activity)
            {
                this.activity = activity;
            }

            /// <summary>
            /// Only renderer errors caused by a DecoderInitializationException get a specific text:
            /// a failed decoder query, a missing secure decoder, or no decoder at all, where the
            /// last two name the MIME type. Every other error, including other renderer errors,
            /// keeps the generic string.
            /// </summary>
            public Pair GetErrorMessage(ExoPlaybackException e)
            {
                string errorString = this.activity.ApplicationContext.GetString(Resource.String.error_generic);
                if (e.Type == ExoPlaybackException.TypeRenderer)
                {
                    Java.Lang.Exception cause = e.RendererException;
                    if (cause is MediaCodecRenderer.DecoderInitializationException)
                    {
                        MediaCodecRenderer.DecoderInitializationException decoderInitializationException = (MediaCodecRenderer.DecoderInitializationException)cause;
                        if (decoderInitializationException.Cause is MediaCodecUtil.DecoderQueryException)
                        {
                            errorString = this.activity.ApplicationContext.GetString(Resource.String.error_querying_decoders);
                        }
                        else if (decoderInitializationException.SecureDecoderRequired)
                        {
                            errorString = this.activity.ApplicationContext.GetString(Resource.String.error_no_secure_decoder, decoderInitializationException.MimeType);
                        }
                        else
                        {
                            errorString = this.activity.ApplicationContext.GetString(Resource.String.error_no_decoder, decoderInitializationException.MimeType);
                        }
                    }
                }
                // The first element of the pair is 0 for every message.
                return Pair.Create(0, errorString);
            }

            /// <summary>
            /// Overload for errors passed as a plain Java object; it returns a fixed text without
            /// inspecting the argument.
            /// </summary>
            public Pair GetErrorMessage(Java.Lang.Object p0)
            {
                return Pair.Create(0, "Unknown error");
            }
        }

        /// <summary>
        /// Each new instance sets the policy on the shared static manager, so cookies are accepted
        /// only from the original server of a request.
        /// </summary>
        public PlayerActivity()
        {
            DEFAULT_COOKIE_MANAGER.SetCookiePolicy(CookiePolicy.AcceptOriginalServer);
        }

        /// <summary>
        /// The player view's controls call this through IPlaybackPreparer. Because InitializePlayer
        /// returns at once while a player exists, the call only has an effect after the player was
        /// released.
        /// </summary>
        public void PreparePlayback()
        {
            InitializePlayer();
        }

        /// <summary>
        /// Builds the VIEW intent carrying the URI, poster URL, audio flag, title and artist, and
        /// starts this activity for a result with request code 0. No code in this class sets a
        /// result.
        /// </summary>
        public static void startActivity(Activity activity, string videoUrl, string backgroundUrl, bool isAudio, string title, string artist)
        {
            Intent intent = new Intent(activity, typeof(PlayerActivity));
            if (videoUrl.StartsWith("/"))
            {
                string[] chunks = videoUrl.Split('/');
                string url = "";
                foreach (String urlChunk in chunks)
                {
                    url = url + "/" + System.Uri.EscapeDataString(urlChunk);
                }

                videoUrl = "file://" + url;
            }
            intent.SetData(Android.Net.Uri.Parse(videoUrl));
            intent.SetAction(ACTION_VIEW);
            intent.PutExtra(BACKGROUND_EXTRA, backgroundUrl);
            intent.PutExtra(ISAUDIO_EXTRA, isAudio);
            intent.PutExtra(TITLE_EXTRA, title);
            intent.PutExtra(ARTIST_EXTRA, artist);
            activity.StartActivityForResult(intent,0);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Looks in the saved state first and falls back to the intent extras. The flag must be
            // known before SetContentView because it decides whether the window goes fullscreen.
            isAudio = getExtraBool(savedInstanceState, Intent.Extras, ISAUDIO_EXTRA);
            // Window features must be requested before SetContentView, which is why this call
            // comes first.
            RequestWindowFeature(WindowFeatures.NoTitle);
            if (!isAudio)
            {
                OpenFullscreen();
                // The activity receives system UI visibility changes, but its handler does nothing
                // with them.
                Window.DecorView.SetOnSystemUiVisibilityChangeListener(this);
            }
            SetContentView(Resource.Layout.player_activity);
            base.OnCreate(savedInstanceState);
            // Built before any player exists, because BuildMediaSource needs it for HTTP URIs.
            mediaDataSourceFactory = BuildDataSourceFactory();
            // The default handler is replaced only when a different one is installed, so repeated
            // creations leave it unchanged.
            if (CookieHandler.Default != DEFAULT_COOKIE_MANAGER)
            {
                CookieHandler.Default = DEFAULT_COOKIE_MANAGER;
            }
            playerView = FindViewById<PlayerView>(Resource.Id.player_view);
            playerView.SetControllerVisibilityListener(this);
            playerView.SetErrorMessageProvider(new PlayerErrorMessageProvider(this));
            playerView.RequestFocus();

            castPlayerView = FindViewById<PlayerControlView>(Resource.Id.cast_control_view);
            castPlayerView.RequestFocus();

            ImageButton closeVideoButton = FindViewById<ImageButton>(Resource.Id.close_video_button);
            // The close button's clicks reach OnClick, which finishes the activity.
            closeVideoButton.SetOnClickListener(this);

            mediaRouteButton = FindViewById<AndroidX.MediaRouter.App.MediaRouteButton>(Resource.Id.media_route_button);
            // Binds the button to the Cast route chooser so the user can pick a receiver.
            CastButtonFactory.SetUpMediaRouteButton(global::Android.App.Application.Context, mediaRouteButton);

            // Restores the values written by OnSaveInstanceState. A fresh start clears them, so
            // playback begins at the default position with autoplay on.
            if (savedInstanceState != null)
            {
                startAutoPlay = savedInstanceState.GetBoolean(KEY_AUTO_PLAY);
                startWindow = savedInstanceState.GetInt(KEY_WINDOW);
                startPosition = savedInstanceState.GetLong(KEY_POSITION);
            }
            else
            {
                ClearStartPosition();
            }
        }

        /// <summary>
        /// Returns the string from defaultBundle when that bundle is non-null and holds a non-null
        /// value under id; otherwise it reads fallbackBundle, which must then be non-null. Every
        /// caller here passes the intent extras as both bundles.
        /// </summary>
        private string getExtra(Bundle defaultBundle, Bundle fallbackBundle, string id)
        {
            if (defaultBundle != null && defaultBundle.GetString(id) != null)
            {
                return defaultBundle.GetString(id);
            }
            return fallbackBundle.GetString(id);
        }

        /// <summary>
        /// Takes defaultBundle's boolean only when GetString for id returns non-null there.
        /// Otherwise it reads the fallback bundle, where a missing key yields false.
        /// </summary>
        private bool getExtraBool(Bundle defaultBundle, Bundle fallbackBundle, string id)
        {
            if (defaultBundle != null && defaultBundle.GetString(id) != null)
            {
                return defaultBundle.GetBoolean(id);
            }
            return fallbackBundle.GetBoolean(id);
        }


        /// <summary>
        /// Drops the running player and its saved position and swaps in the new intent. The next
        /// InitializePlayer, from OnResume because player is now null, then plays the new URI from
        /// the default position.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            ReleasePlayer();
            ClearStartPosition();
            Intent = intent;
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Above API 23 the player is created here, and at 23 and below OnResume creates it.
            // InitializePlayer returns early when a player exists, so running both paths never
            // creates a second one.
            if (global::Com.Google.Android.Exoplayer2.Util.Util.SdkInt > 23)
            {
                InitializePlayer();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // On newer levels this still runs whenever player is null, for example after
            // OnNewIntent released it or after OnStart stopped for a permission request.
            if ((global::Com.Google.Android.Exoplayer2.Util.Util.SdkInt <= 23 || player == null ))
            {
                InitializePlayer();
            }
        }

        /// <summary>
        /// Pausing and stopping leave the player running; only OnNewIntent and OnDestroy release
        /// it.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // ReleasePlayer saves the position into the start fields before it drops the players.
            ReleasePlayer();
        }

        /// <summary>
        /// Handles the storage permission request made by InitializePlayer. Only the first result
        /// is checked: granting retries InitializePlayer, and denial shows a toast and closes the
        /// activity.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            if (grantResults.Length == 0)
            {
                // Empty results are triggered if a permission is requested while another request was already
                // pending and can be safely ignored in this case.
                return;
            }
            if (grantResults[0] == global::Android.Content.PM.Permission.Granted)
            {
                InitializePlayer();
            }
            else
            {
                ShowToast(Resource.String.storage_permission_denied);
                Finish();
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Must run before the values are written, so the bundle holds the live player's
            // position and not an older stored one.
            UpdateStartPosition();
            base.OnSaveInstanceState(outState);
            outState.PutBoolean(KEY_AUTO_PLAY, startAutoPlay);
            outState.PutInt(KEY_WINDOW, startWindow);
            outState.PutLong(KEY_POSITION, startPosition);
        }

        // Activity input

        public override bool DispatchKeyEvent(Android.Views.KeyEvent @event)
        {
            // Key events go to the view of the current player, falling back to the activity's
            // default handling when that view does not consume them.
            if (currPlayer == castPlayer)
            {
                return castPlayerView.DispatchKeyEvent(@event) || base.DispatchKeyEvent(@event);
            }
            else
            {
                return playerView.DispatchKeyEvent(@event) || base.DispatchKeyEvent(@event);
            }
        }
        // OnClickListener methods

        public void OnClick(View view)
        {
            // The close-video button is the only view registered with this listener, so any click
            // closes the player.
            Finish();
        }

        // PlayerControlView.VisibilityListener implementation

        public void OnVisibilityChange(int visibility)
        {
        }

        // Internal methods

        private void InitializePlayer()
        {
            // Returns at once while a player exists, so the repeated calls from OnStart, OnResume,
            // PreparePlayback and the permission callback do no harm.
            if (player != null)
            {
                return;
            }
            Intent intent = Intent;
            String action = intent.Action;
            global::Android.Net.Uri[] uris;
            if (ACTION_VIEW.Equals(action))
            {
                uris = new global::Android.Net.Uri[] { intent.Data };
            }
            else
            {
                ShowToast(GetString(Resource.String.unexpected_intent_action, action));
                Finish();
                return;
            }
            // Returns true when it had to ask for read storage permission for one of the URIs;
            // setup then stops here.
            if (global::Com.Google.Android.Exoplayer2.Util.Util.MaybeRequestReadExternalStoragePermission(this, uris))
            {
                // The player will be reinitialized if the permission is granted.
                return;
            }

            // Create a player instance.
            player = new SimpleExoPlayer.Builder(this).Build();
            // The local player starts with the saved autoplay flag, which is true on a fresh
            // start.
            player.PlayWhenReady = startAutoPlay;
            playerView.Player = player;
            // Lets the view's play control call PreparePlayback.
            playerView.SetPlaybackPreparer(this);
            // Starts the poster download; SetPoster swallows any failure, so setup continues.
            SetPoster();

            // Prepare the player with the source.
            IMediaSource[] mediaSources = new IMediaSource[uris.Length];
            for (int i = 0; i < uris.Length; i++)
            {
                mediaSources[i] = BuildMediaSource(uris[i]);
            }
            // uris holds only the intent URI, so mediaSource is that single source.
            mediaSource = mediaSources.Length == 1 ? mediaSources[0] : new ConcatenatingMediaSource(mediaSources);

            // The title is stored even when null; the artist is stored only when non-empty, under
            // the album-artist key.
            MediaMetadata customMetadata = new MediaMetadata(MediaMetadata.MediaTypeMovie);
            string title = getExtra(Intent.Extras, Intent.Extras, TITLE_EXTRA);
            customMetadata.PutString(MediaMetadata.KeyTitle, title);
            string artist = getExtra(Intent.Extras, Intent.Extras, ARTIST_EXTRA);
            if (artist != null && artist != "")
            {
                customMetadata.PutString(MediaMetadata.KeyAlbumArtist, artist);
            }

            global::Android.Net.Uri assetUri = uris[0];
            if(assetUri.Scheme == "file")
            {
                string video_url = ZalroDex.MediaHttpServer.GetInstance().GetFileUrl(assetUri.ToString().Substring("file://".Length), isAudio ? "audio/mpeg" : "video/mp4");
                assetUri = global::Android.Net.Uri.Parse(video_url);
            }

            // Marked as a buffered stream whose content type is fixed by isAudio, not detected
            // from the file.
            MediaInfo customMediaInfo = new MediaInfo.Builder(assetUri.ToString())
                .SetStreamType(MediaInfo.StreamTypeBuffered)
                .SetContentType(isAudio ? "audio/mpeg" : "video/mp4")
                .SetMetadata(customMetadata)
                .Build();

            mediaQueueItem = new MediaQueueItem.Builder(customMediaInfo).Build();

            // Built from the same URI as the cast item; ToMediaItem hands it back.
            mediaItem = new global::Com.Google.Android.Exoplayer2.Ext.Cast.MediaItem.Builder().SetUri(assetUri).Build();

            // Create the player instance.
            try
            {
                // Any exception while getting the shared CastContext or wiring the cast views is
                // swallowed. If the failure comes before the CastPlayer is created, castPlayer
                // stays null and playback stays local.
                castContext = CastContext.GetSharedInstance(this);
                castPlayer = new CastPlayer(castContext);
                // This activity receives the cast player's events and session changes, and the
                // session callbacks switch between the players.
                castPlayer.AddListener(this);
                castPlayer.SetSessionAvailabilityListener(this);
                castPlayerView.Player = castPlayer;
                // Forced true here; setCurrentItem later applies the play state carried over from
                // the local player.
                castPlayer.PlayWhenReady = true;

                TextView castTitle = castPlayerView.FindViewById<TextView>(Resource.Id.cast_title);
                castTitle.SetText(" Cast: " + title, TextView.BufferType.Normal);

                ImageButton closeCastButton = castPlayerView.FindViewById<ImageButton>(Resource.Id.close_cast_media_button);
                // Ends the cast session and closes the activity, as CloseCastButtonListener does.
                closeCastButton.SetOnClickListener(new CloseCastButtonListener(castContext.SessionManager, this));

            AndroidX.MediaRouter.App.MediaRouteButton castMediaRouteButton = FindViewById<AndroidX.MediaRouter.App.MediaRouteButton>(Resource.Id.castMediaButton);
                CastButtonFactory.SetUpMediaRouteButton(global::Android.App.Application.Context, castMediaRouteButton);
            }
            catch (Exception) 
            { 
                // Do nothing. cast NOT available
            }

            // C.IndexUnset in startWindow means there is no saved position. With one, both players
            // seek first and Prepare is told not to reset the position, so a saved window 0 at
            // 42000 ms starts there. Without one, Prepare resets to the default position.
            bool haveStartPosition = startWindow != C.IndexUnset;
            if (haveStartPosition)
            {
                player.SeekTo(startWindow, startPosition);
                castPlayer?.SeekTo(startWindow, startPosition);

            }
            player.Prepare(mediaSource, !haveStartPosition, false);
            // When a cast session is already running, playback goes straight to the receiver.
            if (castPlayer != null && castPlayer.IsCastSessionAvailable)
            {
                SetCurrentPlayer(castPlayer);
            } 
            else
            {
                SetCurrentPlayer(player);
            }
        }

        /// <summary>
        /// Switches which player is in charge: it swaps the visible view and fullscreen state, then
        /// carries the position and play state from the old player to the new one.
        /// </summary>
        private void SetCurrentPlayer(BasePlayer currentPlayer)
        {
            // Passing the current player does nothing, so repeated session callbacks never reload
            // the item.
            if (currPlayer == currentPlayer)
            {
                return;
            }

            // View management.
            if (currentPlayer == player)
            {
                playerView.Visibility = ViewStates.Visible;
                castPlayerView.Hide();

                OpenFullscreen();
            }
            else
            { // currentPlayer == castPlayer
                CloseFullscreen();
                playerView.Visibility = ViewStates.Gone;
                castPlayerView.Show();
            }

            // Player state management. Before the first call the old player is the local one,
            // which InitializePlayer prepared at the saved position and autoplay; while it stays
            // the current player it is kept as it is.
            long playbackPositionMs = C.TimeUnset;
            bool playWhenReady = true;
            BasePlayer previousPlayer = currPlayer ?? player;
            if (previousPlayer == currentPlayer)
            {
                currPlayer = currentPlayer;
                return;
            }
            if (previousPlayer != null)
            {
                // An ended player passes no position, so the new player starts from C.TimeUnset,
                // the default position; otherwise its position and play state carry over.
                // Stop(true) then resets the old player so that only one of them plays.
                int playbackState = previousPlayer.PlaybackState;
                if (playbackState != Com.Google.Android.Exoplayer2.Player.StateEnded)
                {
                    playbackPositionMs = previousPlayer.CurrentPosition;
                    playWhenReady = previousPlayer.PlayWhenReady;
                }
                previousPlayer.Stop(true);
            }

            currPlayer = currentPlayer;
            // Only a switch to cast marks the queue item as pending, and that flag picks the
            // branch in setCurrentItem.
            castMediaQueueCreationPending = currentPlayer == castPlayer;
            setCurrentItem(playbackPositionMs, playWhenReady);
        }

        /// <summary>
        /// Starts the item on the player that just became current, at positionMs and with the given
        /// play state.
        /// </summary>
        private void setCurrentItem(long positionMs, bool playWhenReady)
        {
            if (castMediaQueueCreationPending)
            {
                // The receiver gets the prepared queue item at the carried-over position. The flag
                // is cleared, so later calls take the other branch.
                castPlayer.LoadItem(mediaQueueItem, positionMs);
                castMediaQueueCreationPending = false;
                castPlayer.PlayWhenReady = playWhenReady;
            }
            else
            {
                // On the way back to local, the player was reset by Stop(true), so it is prepared
                // again from the kept mediaSource with resetPosition false to keep the seek. For
                // example, leaving a cast session at 90000 ms seeks the local player to 90000 ms
                // before it is prepared.
                currPlayer.SeekTo(positionMs);
                if (currPlayer == player)
                {
                    player.Prepare(mediaSource, false, false);
                }
                currPlayer.PlayWhenReady = playWhenReady; 
            }
        }

        /// <summary>
        /// Both fullscreen helpers do nothing for audio. Closing clears the fullscreen,
        /// keep-screen-on and turn-screen-on flags and sets the system UI flags to 0, which shows
        /// the status and navigation bars again.
        /// </summary>
        private void CloseFullscreen()
        {
            if (isAudio)
            {
                return;
            }
            Window.ClearFlags(WindowManagerFlags.Fullscreen);
            Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
            Window.ClearFlags(WindowManagerFlags.TurnScreenOn);
            Window.DecorView.SystemUiVisibility = 0;
        }
        /// <summary>
        /// Hides the status and navigation bars in immersive mode and keeps the screen on while
        /// video plays locally.
        /// </summary>
        private void OpenFullscreen()
        {
            if (isAudio)
            {
                return;
            }
            Window.AddFlags(WindowManagerFlags.Fullscreen);
            Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            Window.AddFlags(WindowManagerFlags.TurnScreenOn);
            Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.Immersive | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutStable | SystemUiFlags.Fullscreen | SystemUiFlags.HideNavigation);
        }

        /// <summary>
        /// Loads the poster given by the background extra into the image view; a missing extra
        /// leaves the view unchanged, and any exception is ignored.
        /// </summary>
        private void SetPoster()
        {
            try
            {
                string backgroundUrl = getExtra(Intent.Extras, Intent.Extras, BACKGROUND_EXTRA);
                if (backgroundUrl != null)
                {
                    ImageView exo_video_background = FindViewById<ImageView>(Resource.Id.exo_video_background);
                    new DLImageTask(playerView, exo_video_background).Execute(backgroundUrl);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// File URIs are read through a file data source and every other scheme through the HTTP
        /// factory; both are played as progressive media.
        /// </summary>
        private IMediaSource BuildMediaSource(global::Android.Net.Uri uri)
        {
            if (uri.Scheme == "file")
            {
                var dataSourceFactory = new FileDataSourceFactory();
                return new ProgressiveMediaSource.Factory(dataSourceFactory).CreateMediaSource(uri);
            }
            return new ProgressiveMediaSource.Factory(mediaDataSourceFactory).CreateMediaSource(uri);
        }

        /// <summary>
        /// UpdateStartPosition runs first because it reads currPlayer, which is cleared at the end.
        /// With currPlayer null, the next SetCurrentPlayer treats the new local player as the
        /// previous one.
        /// </summary>
        private void ReleasePlayer()
        {
            UpdateStartPosition();
            if (player != null)
            {
                player.Release();
                playerView.Player = null;
                player = null;
                mediaSource = null;
            }
            if (castPlayer != null)
            {
                castPlayer.Release();
                castPlayer.SetSessionAvailabilityListener(null);
                castPlayer = null;
            }
            currPlayer = null;
        }

        /// <summary>
        /// Copies the current player's play flag, window index and content position, clamping a
        /// negative position to 0. With no current player the stored values stay as they are.
        /// </summary>
        private void UpdateStartPosition()
        {
            if (currPlayer != null)
            {
                startAutoPlay = currPlayer.PlayWhenReady;
                startWindow = currPlayer.CurrentWindowIndex;
                startPosition = Java.Lang.Math.Max(0, currPlayer.ContentPosition);
            }
        }

        /// <summary>
        /// Sets the unset markers that InitializePlayer reads as having no saved position, with
        /// autoplay on.
        /// </summary>
        private void ClearStartPosition()
        {
            startAutoPlay = true;
            startWindow = C.IndexUnset;
            startPosition = C.TimeUnset;
        }

        /// <summary>
        /// Downloads the poster bitmap on a background thread and shows it in the given image view.
        /// </summary>
        class DLImageTask : AsyncTask<string, int, Bitmap>
        {
            PlayerView playerView;
            ImageView imageView;
            public DLImageTask(PlayerView playerView, ImageView imageView)
            {
                this.playerView = playerView;
                this.imageView = imageView;
            }


            /// <summary>
            /// Decodes the image at urls[0]; when that yields no bitmap, a fixed fallback image URL
            /// is tried. Any exception leaves the result null.
            /// </summary>
            protected override Bitmap RunInBackground(params string[] urls)
            {
                string url = urls[0];
                Bitmap bmp = null;
                try
                {
                    System.IO.Stream imgStream = new Java.Net.URL(url).OpenStream();
                    bmp = BitmapFactory.DecodeStream(imgStream);
                    if (bmp == null)
                    {
                        imgStream = new Java.Net.URL("https://assets.example/public/assets/img/255/music.png").OpenStream();
                        bmp = BitmapFactory.DecodeStream(imgStream);
                    }
                }
                catch (Exception) { }
                return bmp;
            }
            /// <summary>
            /// Runs on the UI thread; a null bitmap clears the image, and any exception from the
            /// view is ignored.
            /// </summary>
            protected override void OnPostExecute(Bitmap result)
            {
                try
                {
                    imageView.SetImageBitmap(result);
                }
                catch (Exception) { }
            }
        }

        private IDataSourceFactory BuildDataSourceFactory()
        {
            // The agent string combines the app name with BranovikHttpClient.USER_AGENT and is
            // used for every HTTP media request.
            string userAgent = global::Com.Google.Android.Exoplayer2.Util.Util.GetUserAgent(this, BranovikHttpClient.USER_AGENT);
            return new DefaultHttpDataSourceFactory(userAgent);
        }


        /// <summary>
        /// Both overloads show a long toast on the application context; callers often call Finish
        /// right after.
        /// </summary>
        private void ShowToast(int messageId)
        {
            ShowToast(GetString(messageId));
        }

        private void ShowToast(String message)
        {
            Toast.MakeText(this.ApplicationContext, message, ToastLength.Long).Show();
        }

        public void OnSystemUiVisibilityChange([GeneratedEnum] StatusBarVisibility visibility)
        {
        }

        /// <summary>
        /// Click handler for the cast controls' close button: it ends the current session with
        /// stopCasting true, which also stops playback on the receiver, and finishes the player
        /// activity.
        /// </summary>
        public class CloseCastButtonListener : Java.Lang.Object, View.IOnClickListener
        {
            SessionManager sess;
            Activity playerActivity;
            public CloseCastButtonListener(SessionManager sess, Activity playerActivity)
            {
                this.sess = sess;
                this.playerActivity = playerActivity;
            }
            public void OnClick(View view)
            {
                this.sess.EndCurrentSession(true);
                playerActivity.Finish();
            }
        }

        /// <summary>
        /// Called by the cast player when a receiver session starts; playback moves to the
        /// receiver.
        /// </summary>
        public void OnCastSessionAvailable()
        {
            SetCurrentPlayer(castPlayer);
        }

        /// <summary>
        /// When the session ends, playback moves back to the local player, which setCurrentItem
        /// prepares again.
        /// </summary>
        public void OnCastSessionUnavailable()
        {
            SetCurrentPlayer(player);
        }

        // Player.EventListener implementation

        public void OnLoadingChanged(bool isLoading)
        {
            // Do nothing.
        }

        /// <summary>
        /// The cast player delivers its events here, but each of these callbacks is empty.
        /// </summary>
        public void OnPlaybackParametersChanged(PlaybackParameters p0)
        {
        }

        public void OnPlayerStateChanged(bool playWhenReady, int state)
        {
        }

        public void OnIsPlayingChanged(bool p)
        {
        }

        public void OnTimelineChanged(bool p)
        {
        }

        public void OnPositionDiscontinuity(int p0)
        {
        }

        public void OnRepeatModeChanged(int p0)
        {
        }

        public void OnSeekProcessed()
        {
        }

        public void OnShuffleModeEnabledChanged(bool p0)
        {
        }

        public void OnTimelineChanged(Timeline p0, Java.Lang.Object p1, int p2)
        {
        }

        public void OnTimelineChanged(Timeline p0, int p2)
        {
        }
        public void OnTracksChanged(Com.Google.Android.Exoplayer2.Source.TrackGroupArray p0, Com.Google.Android.Exoplayer2.Trackselection.TrackSelectionArray p1)
        {
        }

        /** Platform format implementation. */

        public MediaItem ToMediaItem(MediaQueueItem mediaQueueItem)
        {
            // Returns the single item built by InitializePlayer, whatever is passed in.
            return mediaItem;
        }

        public MediaQueueItem ToMediaQueueItem(MediaItem mi)
        {
            // Returns the single queue item built by InitializePlayer, whatever item is passed in.
            return mediaQueueItem;
        }
    }
}
