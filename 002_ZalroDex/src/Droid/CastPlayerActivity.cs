/*
 * Plays one media URI from a launching intent with ExoPlayer, full screen for video, and hands
 * playback to a Google Cast receiver once a cast session becomes available. The static
 * startActivity builds the intent. OnCreate sets up the window, views, cookie handler and cast
 * context. The lifecycle callbacks then build and release the local and cast players, at start and
 * stop on API levels above 23 and at resume and pause otherwise. Between releases, the window
 * index, position and play-when-ready flag are kept in fields and in the saved state, so a rebuilt
 * player resumes where the old one stopped. Nested classes supply the cast session listener, a
 * background artwork downloader and the error text the player view shows.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using AndroidX.Fragment.App;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.Source.Ads;
using Com.Google.Android.Exoplayer2.Trackselection;
using Com.Google.Android.Exoplayer2.UI;
using Com.Google.Android.Exoplayer2.Upstream;
using Com.Google.Android.Exoplayer2.Util;
using Java.Net;
using Com.Google.Android.Exoplayer2.Mediacodec;
using AndroidX.MediaRouter.App;
using Android.Graphics;
using Android.Gms.Cast.Framework;
using Android.Gms.Cast;
using Com.Google.Android.Exoplayer2.Ext.Cast;
using Android.Gms.Common;

namespace ZalroDex.Droid
{
    /// <summary>
    /// The listed configuration changes are handled by the activity itself, so rotating the device
    /// or changing the keyboard does not recreate it and the running player is kept.
    /// </summary>
    [Activity(Label = "PlayerActivity",
            ConfigurationChanges = global::Android.Content.PM.ConfigChanges.KeyboardHidden |
                                   global::Android.Content.PM.ConfigChanges.Navigation |
                                   global::Android.Content.PM.ConfigChanges.Orientation |
                                   global::Android.Content.PM.ConfigChanges.ScreenSize,
            Theme = "@style/Theme.AppCompat"
        )]
    public class CastPlayerActivity : FragmentActivity, View.IOnClickListener, IPlaybackPreparer, PlayerControlView.IVisibilityListener, View.IOnSystemUiVisibilityChangeListener
    {
        
		// Saved instance state keys.

		private static string KEY_WINDOW = "window";
        /// <summary>
        /// These keys must match between the writes in OnSaveInstanceState and the reads in
        /// OnCreate.
        /// </summary>
        private static string KEY_POSITION = "position";
        private static string KEY_AUTO_PLAY = "auto_play";
        private static DefaultBandwidthMeter BANDWIDTH_METER = new DefaultBandwidthMeter.Builder(Android.App.Application.Context).Build();
        /// <summary>
        /// One cookie manager is shared by every instance; each constructor sets its policy and
        /// OnCreate installs it as the process-wide default handler.
        /// </summary>
        private static CookieManager DEFAULT_COOKIE_MANAGER = new CookieManager();
        /// <summary>
        /// InitializePlayer accepts only this action; an intent with any other action shows a toast
        /// and finishes the activity.
        /// </summary>
        public static string ACTION_VIEW = "gg.branovik.exoplayer.action.VIEW";
        public static string BACKGROUND_EXTRA = "gg.branovik.exoplayer.BACKGROUND";
        public static string ISAUDIO_EXTRA = "gg.branovik.exoplayer.ISAUDIO";
        private PlayerView playerView;
        private IDataSourceFactory mediaDataSourceFactory;
        private SimpleExoPlayer player;
        private IMediaSource mediaSource;
        private AndroidX.MediaRouter.App.MediaRouteButton mediaRouteButton;

        /// <summary>
        /// The start fields say where the next player begins: ClearStartPosition resets them,
        /// UpdateStartPosition copies them from a live player, and InitializePlayer seeks to them
        /// only when startWindow is set.
        /// </summary>
        private bool startAutoPlay;
        private int startWindow;
        private long startPosition;

        public CastPlayerActivity()
        {
            DEFAULT_COOKIE_MANAGER.SetCookiePolicy(CookiePolicy.AcceptOriginalServer);
        }
        public static void startActivity(Activity activity, string videoUrl, string backgroundUrl, bool isAudio)
        {
            Intent intent = new Intent(activity, typeof(CastPlayerActivity));
            if (videoUrl.StartsWith("/")) { videoUrl = "file://" + videoUrl; }
            intent.SetData(Android.Net.Uri.Parse(videoUrl));
            intent.SetAction(ACTION_VIEW);
            intent.PutExtra(BACKGROUND_EXTRA, backgroundUrl);
            intent.PutExtra(ISAUDIO_EXTRA, isAudio);
            activity.StartActivityForResult(intent, 0);
        }

        /// <summary>
        /// castContext stays null when GetSharedInstance throws in OnCreate, and InitializePlayer
        /// checks it before making a CastPlayer; isCasting picks which player UpdateStartPosition
        /// reads from.
        /// </summary>
        CastContext castContext;
        CastPlayer castPlayer;
        bool isCasting = false;

        /// <summary>
        /// The one-item cast queue is cleared at the top of InitializePlayer and rebuilt whenever a
        /// new local player is built.
        /// </summary>
        MediaQueueItem[] mediaItems;
 
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The audio flag is read before the content view is set, because it decides the window
            // flags; the saved state is consulted first, then the intent extras.
            bool isAudio = getExtraBool(savedInstanceState, this.Intent!.Extras, ISAUDIO_EXTRA);
            
            // Window features must be requested before SetContentView, or Android throws.
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            if (!isAudio) {
                this.Window.AddFlags(global::Android.Views.WindowManagerFlags.Fullscreen);
                this.Window.AddFlags(global::Android.Views.WindowManagerFlags.KeepScreenOn);
                this.Window.AddFlags(WindowManagerFlags.TurnScreenOn);
                // The layout flags keep the content from shifting when the hidden system bars
                // appear again.
                this.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LayoutStable | SystemUiFlags.LayoutHideNavigation |
                                  SystemUiFlags.HideNavigation | SystemUiFlags.Fullscreen | SystemUiFlags.Immersive);
                this.Window.DecorView.SetOnSystemUiVisibilityChangeListener(this);
            }
            
            SetContentView(ZalroDex.Droid.Resource.Layout.exoplayer_activity);
            base.OnCreate(savedInstanceState);


            mediaDataSourceFactory = BuildDataSourceFactory();

            // Cookies set by the HTTP data source then go into the shared manager, whose policy
            // accepts only cookies from the server that sent them.
            if (CookieHandler.Default != DEFAULT_COOKIE_MANAGER)
            {
                CookieHandler.Default = DEFAULT_COOKIE_MANAGER;
            }

            playerView = FindViewById<Com.Google.Android.Exoplayer2.UI.PlayerView>(ZalroDex.Droid.Resource.Id.player_view);
            playerView.SetControllerVisibilityListener(this);
            playerView.SetErrorMessageProvider(new PlayerErrorMessageProvider(this));
            playerView.RequestFocus();
            FindViewById<ImageButton>(ZalroDex.Droid.Resource.Id.imgCloseFs).SetOnClickListener(this);
            mediaRouteButton = FindViewById<AndroidX.MediaRouter.App.MediaRouteButton>(ZalroDex.Droid.Resource.Id.media_route_button);
            CastButtonFactory.SetUpMediaRouteButton(Android.App.Application.Context, mediaRouteButton);
            // If the cast framework cannot be obtained, the exception is dropped and both cast
            // fields stay null, so playback stays local.
            try
            {
                castContext = CastContext.GetSharedInstance(this);
                castPlayer = new CastPlayer(castContext);
            }
            catch(System.Exception ex) { }
            

            // With saved state, playback resumes at the stored window and position; a fresh start
            // clears them so the player begins at the default position and autoplays.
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
        /// The first bundle wins only when it holds a non-null string under id; otherwise the
        /// fallback bundle is read, and a null fallback throws.
        /// </summary>
        private string getExtra(Bundle defaultBundle, Bundle fallbackBundle, string id)
        {
            if (defaultBundle != null && defaultBundle.GetString(id) != null)
            {
                return defaultBundle.GetString(id);

            }
            else
            {
                return fallbackBundle.GetString(id);
            }
        }
        /// <summary>
        /// The first bundle is used only when GetString on it returns non-null for id; otherwise
        /// the boolean comes from the fallback bundle, which callers pass as the intent extras.
        /// </summary>
        private bool getExtraBool(Bundle defaultBundle, Bundle fallbackBundle, string id)
        {
            if (defaultBundle != null && defaultBundle.GetString(id) != null)
            {
                return defaultBundle.GetBoolean(id);
            }
            else
            {
                return fallbackBundle.GetBoolean(id);
            }
        }

        /// <summary>
        /// Releasing and clearing here makes the next InitializePlayer, run from OnStart or
        /// OnResume, read the new intent's URI from the beginning.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            ReleasePlayer();
            ClearStartPosition();
            this.Intent = intent;
        }

        /// <summary>
        /// On API levels above 23 the player lives from start to stop, so it keeps playing while
        /// visible but unfocused, as in multi-window; on 23 and below it lives from resume to
        /// pause.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            if (Util.SdkInt > 23)
            {
                InitializePlayer();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Above level 23 this runs only when the start-time attempt left no player, for
            // instance while a storage permission request was pending.
            if (Util.SdkInt <= 23 || player == null)
            {
                InitializePlayer();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (Util.SdkInt <= 23)
            {
                ReleasePlayer();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (Util.SdkInt > 23)
            {
                ReleasePlayer();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        // OnClickListener methods

        public void OnClick(View view)
        {
            this.Finish();
        }

        // IPlaybackPreparer implementation

        public void PreparePlayback()
        {
            // The player view calls this for retry; with a player already built, InitializePlayer
            // only seeks and prepares again.
            InitializePlayer();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // An empty result means the request was cut short.
            if (grantResults.Length == 0)
            {
                // Empty results are triggered if a permission is requested while another request was already
                // pending and can be safely ignored in this case.
                return;
            }
            // Only the first result is checked, matching the single storage permission asked for
            // in InitializePlayer; a denial closes the activity.
            if (grantResults[0] == Permission.Granted)
            {
                InitializePlayer();
            }
            else
            {
                ShowToast(Resource.String.storage_permission_denied);
                this.Finish();
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // The position is copied from the live player first, so the saved values match the
            // current playback.
            UpdateStartPosition();
            base.OnSaveInstanceState(outState);
            outState.PutBoolean(KEY_AUTO_PLAY, startAutoPlay);
            outState.PutInt(KEY_WINDOW, startWindow);
            outState.PutLong(KEY_POSITION, startPosition);
        }

        // Activity input

        public override bool DispatchKeyEvent(global::Android.Views.KeyEvent @event)
        {
            // The player view gets each key first, so media keys control playback; keys it does
            // not handle go to the activity.
            return playerView.DispatchKeyEvent(@event) || base.DispatchKeyEvent(@event);
        }

        // PlayerControlView.IVisibilityListener implementation

        public void OnVisibilityChange(int visibility)
        {
        }

        // Internal methods

        private void InitializePlayer()
        {
            mediaItems = null;
            // When a player already exists, building is skipped and only the seek and prepare
            // below run.
            if (player == null)
            {
                Intent intent = this.Intent;
                string action = intent.Action;
                Android.Net.Uri[] uris;
                if (ACTION_VIEW.Equals(action))
                {
                    uris = new Android.Net.Uri[] { intent.Data };
                }
                else
                {
                    ShowToast(GetString(Resource.String.unexpected_intent_action, action));
                    this.Finish();
                    return;
                }

                // When a file URI needs the storage permission, a request is made and true comes
                // back; OnRequestPermissionsResult then calls InitializePlayer again.
                if (Util.MaybeRequestReadExternalStoragePermission(this, uris))
                {
                    // The player will be reinitialized if the permission is granted.
                    return;
                }

                AdaptiveTrackSelection.Factory trackSelectionFactory = new AdaptiveTrackSelection.Factory();

                SimpleExoPlayer.Builder playerBuilder = new SimpleExoPlayer.Builder(this);

                player = playerBuilder.Build();

                player.PlayWhenReady = startAutoPlay;

                playerView.Player = player;
                playerView.SetPlaybackPreparer(this);

                // Both arguments are the intent extras; a given URL is downloaded off the UI
                // thread and set as the view's default artwork, seen mainly for audio.
                string background_image = getExtra(Intent.Extras, Intent.Extras, BACKGROUND_EXTRA);
                
                if (background_image != null)
                {
                    try
                    {
                        new DLImageTask(playerView).Execute(background_image);
                    }catch (System.Exception ex) { }
                }

                IMediaSource[] mediaSources = new IMediaSource[uris.Length];
                for (int i = 0; i < uris.Length; i++)
                {
                    mediaSources[i] = BuildMediaSource(uris[i]);
                }
                // With one URI the source is used directly; more URIs would be joined into one
                // concatenated timeline.
                mediaSource = mediaSources.Length == 1 ? mediaSources[0] : new ConcatenatingMediaSource(mediaSources);



                MediaMetadata movieMetadata = new MediaMetadata(MediaMetadata.MediaTypeMovie);

                // The cast receiver shows these fixed title and album artist strings, not values
                // taken from the intent.
                movieMetadata.PutString(MediaMetadata.KeyTitle, "§§Title meta§§");
                movieMetadata.PutString(MediaMetadata.KeyAlbumArtist, "§§albumArtist meta§§");

                // The receiver is given the same URI string as the local player, as buffered
                // content of unspecified video type.
                MediaInfo mediaInfo =
     new MediaInfo.Builder(uris[0].ToString())
         .SetStreamType(MediaInfo.StreamTypeBuffered)
         .SetContentType("video/x-unknown")
         .SetMetadata(movieMetadata)
         .Build();

                mediaItems = new MediaQueueItem[] { new MediaQueueItem.Builder(mediaInfo).Build() };

                // The listener keeps the queue built just above, so a cast session started later
                // plays this same URI. A cast player released at stop is made again here.
                if (castPlayer == null && castContext != null)
                {
                    castPlayer = new CastPlayer(castContext);
                }
                // With no cast player, no listener is set and the activity plays only locally.
                castPlayer?.SetSessionAvailabilityListener(new CastPLayerSessionListener(castPlayer, mediaItems, playerView));


            }
            // C.IndexUnset means nothing to restore, so Prepare resets to the default position;
            // otherwise, say window 0 at 42000 ms, both players seek there and Prepare(source,
            // false, false) keeps that seek.
            bool haveStartPosition = startWindow != C.IndexUnset;
            if (haveStartPosition)
            {
                player.SeekTo(startWindow, startPosition);
                castPlayer?.SeekTo(startWindow, startPosition);
            }
            player.Prepare(mediaSource, !haveStartPosition, false);
        }


        /// <summary>
        /// On a new session the view switches to the cast player and the queue loads at index 0,
        /// position 0, with repeat mode 0, so casting starts from the beginning and not from the
        /// local position; losing the session changes nothing here.
        /// </summary>
        public class CastPLayerSessionListener : Java.Lang.Object, ISessionAvailabilityListener
        {
            private Com.Google.Android.Exoplayer2.Ext.Cast.CastPlayer castPlayer;

            PlayerView playerView;

            MediaQueueItem[] mediaItems;


            public CastPLayerSessionListener(CastPlayer castPlayer, MediaQueueItem[] mediaItems, PlayerView playerView)
            {
                this.castPlayer = castPlayer;
                this.mediaItems = mediaItems;
                this.playerView = playerView;
            }

            public void OnCastSessionAvailable()
            {
                playerView.Player = castPlayer;
                castPlayer.LoadItems(mediaItems, /* startIndex= */ 0, /* positionMs= */ 0, /* repeatMode= */ 0);
            }
            public void OnCastSessionUnavailable()
            {
            }
        }

        /// <summary>
        /// Only the file scheme reads from local storage; every other scheme goes through the HTTP
        /// data source factory built in OnCreate.
        /// </summary>
        private IMediaSource BuildMediaSource(Android.Net.Uri uri)
        {
            if (uri.Scheme == "file")
                return new ProgressiveMediaSource.Factory(new FileDataSource.Factory()).CreateMediaSource(uri);
            else
                return new ProgressiveMediaSource.Factory(mediaDataSourceFactory).CreateMediaSource(uri);
        }
        /// <summary>
        /// The position is captured before Release, and the fields are nulled so the next
        /// InitializePlayer builds a fresh player and media source.
        /// </summary>
        private void ReleasePlayer()
        {
            if (player != null)
            {
                UpdateStartPosition();
                player.Release();
                player = null;
                mediaSource = null;
            }
            if (castPlayer != null)
            {
                castPlayer.Release();
                // InitializePlayer makes a new one when the player is built again.
                castPlayer = null;
            }
        }


        /// <summary>
        /// Negative content positions are clamped, so a reading of -5 is stored as 0 and never used
        /// as a seek target.
        /// </summary>
        private void UpdateStartPosition()
        {
            if (player != null && !isCasting)
            {
                startAutoPlay = player.PlayWhenReady;
                startWindow = player.CurrentWindowIndex;
                startPosition = Java.Lang.Math.Max(0, player.ContentPosition);
            }
            if (castPlayer != null && isCasting)
            {
                startAutoPlay = castPlayer.PlayWhenReady;
                startWindow = castPlayer.CurrentWindowIndex;
                startPosition = Java.Lang.Math.Max(0, castPlayer.ContentPosition);
            }
        }

        private void ClearStartPosition()
        {
            // Autoplay is on and the unset window tells InitializePlayer not to seek.
            startAutoPlay = true;
            startWindow = C.IndexUnset;
            startPosition = C.TimeUnset;
        }
        private IDataSourceFactory BuildDataSourceFactory()
        {
            // The user agent is built from the app's name and the shared agent string; no transfer
            // listener is attached.
            return new DefaultHttpDataSourceFactory(Util.GetUserAgent(this, BranovikHttpClient.USER_AGENT), /* listener= */ null);
        }
        /// <summary>
        /// The image is downloaded and decoded on a background thread, and the result is applied to
        /// the player view on the UI thread in OnPostExecute.
        /// </summary>
        private class DLImageTask : AsyncTask<string, int, Bitmap>
        {
            PlayerView playerView;
            public DLImageTask(PlayerView playerView)
            {
                this.playerView = playerView;
            }
            // Decode image in background.
            protected override Bitmap RunInBackground(params string[] urls)
            {
                string url = urls[0];
                Bitmap myBitmap = null;
                try
                {
                    myBitmap = BitmapFactory.DecodeStream(new Java.Net.URL(url).OpenStream());
                    // A stream that does not decode falls back to a fixed default image; any
                    // exception ends with a null bitmap.
                    if (myBitmap == null)
                    {
                        myBitmap = BitmapFactory.DecodeStream(new Java.Net.URL("https://assets.example/public/assets/img/255/music.png").OpenStream());
                    }
                }
                catch (System.Exception ex) { }
                return myBitmap;
            }

            protected override void OnPostExecute(Bitmap result)
            {
                try
                {
                    // A null bitmap reaches here when both downloads fail.
                    playerView.SetDefaultArtwork(result);
                }catch(System.Exception ex) { }
            }
        }
        private void ShowToast(int messageId)
        {
            ShowToast(GetString(messageId));
        }

        private void ShowToast(string message)
        {
            // The application context keeps the toast apart from the activity, which callers
            // finish right after showing it.
            Toast.MakeText(ApplicationContext, message, ToastLength.Long).Show();
        }

        public void OnSystemUiVisibilityChange([GeneratedEnum] StatusBarVisibility visibility)
        {
            
        }

        /// <summary>
        /// Maps playback errors to the text the player view shows; the integer in each returned
        /// pair is always 0.
        /// </summary>
        internal class PlayerErrorMessageProvider : Java.Lang.Object, IErrorMessageProvider
        {
            private Activity activity;
            public PlayerErrorMessageProvider(Activity activity)
            {
                this.activity = activity;
            }
            public Pair GetErrorMessage(Java.Lang.Object p0)
            {
                // Errors of any other type get a fixed "Unknown error" text.
                return Pair.Create(0,(Java.Lang.Object) "Unknown error");
            }

            public Pair GetErrorMessage(ExoPlaybackException e)
            {
                var errorString = activity.ApplicationContext.GetString(Resource.String.error_generic);
                // Only renderer errors caused by decoder initialization get specific text: a
                // decoder query failure, a required secure decoder, or no decoder, the last two
                // naming the MIME type; every other error keeps the generic message.
                if (e.Type == ExoPlaybackException.TypeRenderer)
                {
                    var cause = e.RendererException;
                    if (cause is MediaCodecRenderer.DecoderInitializationException)
                    {
                        var decoderInitializationException =
                                (MediaCodecRenderer.DecoderInitializationException)cause;
                        if (decoderInitializationException.Cause is MediaCodecUtil.DecoderQueryException)
                        {
                            errorString = activity.ApplicationContext.GetString(Resource.String.error_querying_decoders);
                        }
                        else if (decoderInitializationException.SecureDecoderRequired)
                        {
                            errorString = activity.ApplicationContext.GetString(Resource.String.error_no_secure_decoder,
                                                    decoderInitializationException.MimeType);
                        }
                        else
                        {
                            errorString = activity.ApplicationContext.GetString(Resource.String.error_no_decoder,
                                                    decoderInitializationException.MimeType);
                        }
                    }
                }
                return Pair.Create(0, (Java.Lang.Object)errorString);

            }
        }        
    }
}
