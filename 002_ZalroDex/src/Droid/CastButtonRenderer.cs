/*
 * Android renderer that shows CastButton as a native MediaRouteButton. It subscribes to the shared
 * view's OnOpenSourceSelector, so PerformClick in shared code clicks the native button. When the
 * first element arrives, it builds a CastPlayer, a media source and a Cast queue item from
 * MediaUrl and Title, and gives the player and item to a session listener. Replacing the element
 * unsubscribes the old one.
 */
using System;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using ZalroDex;
using ZalroDex.Droid;
using Android.Content;
using AndroidX.MediaRouter.App;
using Android.Gms.Cast.Framework;

[assembly: ExportRenderer(typeof(ZalroDex.CastButton), typeof(ZalroDex.Droid.CastButtonRenderer))]

namespace ZalroDex.Droid {
    public class CastButtonRenderer : Xamarin.Forms.Platform.Android.ViewRenderer<Xamarin.Forms.View, MediaRouteButton> {
        public CastButtonRenderer(Context context)
            : base(context) {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.View> e) {
            base.OnElementChanged(e);
            // Each new element is hooked up, so its PerformClick reaches openSourceSelector.
            if (e.NewElement != null) {
                ((CastButton)e.NewElement).OnOpenSourceSelector += openSourceSelector;
            }
            // The native button is built only when there was no previous element. Later element
            // changes keep the existing control and only detach the old element's handler.
            if (e.OldElement == null) {
                // The button is created in a context wrapped with an AppCompat light theme rather
                // than in the renderer's own context.
                var ctx = new Android.Views.ContextThemeWrapper(Context, Resource.Style.Theme_AppCompat_Light_DarkActionBar);
                var button = new MediaRouteButton(ctx);
                // -1 is MATCH_PARENT for both dimensions, so the button fills the renderer's area.
                button.LayoutParameters = new Android.Widget.LinearLayout.LayoutParams(-1, -1);
                // Connects the button to the Cast framework through the application context, so it
                // can list and pick Cast routes.
                CastButtonFactory.SetUpMediaRouteButton(global::Android.App.Application.Context, button);

                // An exception while preparing the player or media is caught and ignored. The
                // button is still enabled and set as the native control below.
                try {
                    // URL to the video media file you want to cast
                    var mediaUrl = global::Android.Net.Uri.Parse(((CastButton)e.NewElement).MediaUrl);

                    var player = new global::Com.Google.Android.Exoplayer2.Ext.Cast.CastPlayer(CastContext.GetSharedInstance(Context));

                    var mediaSources = new global::Com.Google.Android.Exoplayer2.Source.IMediaSource[1];

                    // A file-scheme URI is read through a file data source. Any other scheme goes
                    // through an HTTP data source that uses the app's user agent.
                    if(mediaUrl.Scheme == "file") {
                        global::Com.Google.Android.Exoplayer2.Upstream.FileDataSource.Factory dataSourceFactory = new global::Com.Google.Android.Exoplayer2.Upstream.FileDataSource.Factory();
                        mediaSources[0] = new global::Com.Google.Android.Exoplayer2.Source.ProgressiveMediaSource.Factory(dataSourceFactory).CreateMediaSource(mediaUrl);
                    } else {
                        var httpFact=new global::Com.Google.Android.Exoplayer2.Upstream.DefaultHttpDataSourceFactory(global::Com.Google.Android.Exoplayer2.Util.Util.GetUserAgent(Context, BranovikHttpClient.USER_AGENT), null);
                        mediaSources[0] = new global::Com.Google.Android.Exoplayer2.Source.ProgressiveMediaSource.Factory(httpFact).CreateMediaSource(mediaUrl);
                    }

                    var mediaSource =
                        mediaSources.Length == 1 ? mediaSources[0] : new global::Com.Google.Android.Exoplayer2.Source.ConcatenatingMediaSource(mediaSources);

                    // The metadata marks the item as a movie titled with the CastButton's Title.
                    // MediaInfo uses the URL string as its content id, with a buffered stream type
                    // and a generic video content type.
                    global::Android.Gms.Cast.MediaMetadata mediaMetadata = new global::Android.Gms.Cast.MediaMetadata(global::Android.Gms.Cast.MediaMetadata.MediaTypeMovie);
                    mediaMetadata.PutString(global::Android.Gms.Cast.MediaMetadata.KeyTitle, ((CastButton)e.NewElement).Title);
                    
                    global::Android.Gms.Cast.MediaInfo mediaInfo = new global::Android.Gms.Cast.MediaInfo.Builder(mediaUrl.ToString())
                            .SetStreamType(global::Android.Gms.Cast.MediaInfo.StreamTypeBuffered)
                            .SetContentType("video/x-unknown")
                            .SetMetadata(mediaMetadata)
                            .Build();

                    global::Android.Gms.Cast.MediaQueueItem[] mediaItems = { new global::Android.Gms.Cast.MediaQueueItem.Builder(mediaInfo).Build() };

                    // The listener receives the player and the one-item queue built above.
                    player.SetSessionAvailabilityListener(new CastPLayerSessionListener(player, mediaItems));
                } catch(Exception) {

                }

                // Enabled must be true, or openSourceSelector will not forward clicks to this
                // control.
                button.Enabled = true;
                this.SetNativeControl(button);
            } else {
                ((CastButton)e.OldElement).OnOpenSourceSelector -= openSourceSelector;
            }
        }

        /// <summary>
        /// Passes a shared-code click on to the native button. It does nothing until a control
        /// exists and is enabled.
        /// </summary>
        private void openSourceSelector() {
            if (Control!=null && Control.Enabled) {
                Control?.PerformClick();
            }
        }

        /// <summary>
        /// Stores the cast player and queue items given at construction. Both session callbacks
        /// take no action.
        /// </summary>
        public class CastPLayerSessionListener : Java.Lang.Object, global::Com.Google.Android.Exoplayer2.Ext.Cast.ISessionAvailabilityListener {
            global::Com.Google.Android.Exoplayer2.Ext.Cast.CastPlayer castPlayer;
            global::Android.Gms.Cast.MediaQueueItem[] mediaItems;

            public CastPLayerSessionListener(global::Com.Google.Android.Exoplayer2.Ext.Cast.CastPlayer castPlayer, global::Android.Gms.Cast.MediaQueueItem[] mediaItems) {
                this.castPlayer = castPlayer;
                this.mediaItems = mediaItems;
            }

            public void OnCastSessionAvailable() {
            }

            public void OnCastSessionUnavailable() {

            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            base.OnElementPropertyChanged(sender, e);
        }
    }
}
