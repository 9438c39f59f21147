/*
 * Android entry activity. It stores itself in a static Context, initialises Xamarin.Essentials and
 * Xamarin.Forms, registers the receiver for upload progress broadcasts, and then loads
 * BranovikApp.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.LocalBroadcastManager.Content;
using Xamarin.Forms.Platform.Android;

namespace ZalroDex.Droid
{
    /// <summary>
    /// The activity handles screen size and orientation changes itself, so it is not recreated on
    /// rotation.
    /// </summary>
    [Activity(Label = "ZalroDex", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static Context Context;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Context is set before LoadApplication, so code that runs while the app loads can
            // already use it.
            Context = this;
            Xamarin.Essentials.Platform.Init(this, bundle);
            Xamarin.Forms.Forms.Init(this, bundle);
            // UploadManager reports its progress with this broadcast.
            LocalBroadcastManager.GetInstance(this).RegisterReceiver(new UploadBroadcastReceiver(), new IntentFilter("message.upload.branovik.gg"));
            LoadApplication(new BranovikApp());
        }
    }
}
