/*
 * Launch screen that colors the status bar, shows an empty layout for one second, then starts
 * MainActivity and finishes.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Content;
using Android.Runtime;
using Android.Graphics;
using Android.Views;
using System;
using System.Threading.Tasks;
using Android.Util;

namespace ZalroDex.Droid.SplashScreen
{
    /// <summary>
    /// MainLauncher makes this the app's entry activity, and NoHistory keeps it off the back stack.
    /// </summary>
    [Activity(Theme = "@style/Theme.BranoVik.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            // SetStatusBarColor exists only from Lollipop on; it needs the
            // draws-system-bar-backgrounds flag with translucent status cleared.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
            {
                Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                Window.SetStatusBarColor(Color.ParseColor("#0A315F"));
            }
            base.OnCreate(bundle);
            AsyncHelper.execAsync(async (page) =>
            {
                await startActivity();
            });
        }
        private async Task startActivity()
        {
            SetContentView(new RelativeLayout(this));
            await Task.Delay(1000); // Simulate a bit of startup work.
            var intent = new Intent(this, typeof(MainActivity));

            // ClearTop with SingleTop reuses an existing MainActivity instead of stacking a new
            // one, and NoAnimation skips the transition.
            intent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.NewTask | ActivityFlags.ClearTop | ActivityFlags.ReorderToFront | ActivityFlags.NoAnimation | ActivityFlags.TaskOnHome);

            StartActivity(intent);
            Finish();
        }
    }
}
