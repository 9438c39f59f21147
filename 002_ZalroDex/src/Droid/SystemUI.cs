/*
 * Android implementation of ISystemUI, registered with the Xamarin.Forms dependency service, that
 * shows or hides the current activity's status and navigation bars.
 */
using Android.Views;

[assembly: Xamarin.Forms.Dependency(typeof(ZalroDex.Droid.SystemUI))]

namespace ZalroDex.Droid
{
    public class SystemUI : ISystemUI
    {
        public void ShowSystemUI()
        {
            View decorView = Xamarin.Essentials.Platform.CurrentActivity?.Window?.DecorView;
            // Does nothing when no activity or window is current.
            if (decorView == null) return;
            // Replaces every flag, so any earlier hide flags are dropped.
            decorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LayoutStable | SystemUiFlags.LayoutFullscreen);
        }
        public void HideSystemUI()
        {
            View decorView = Xamarin.Essentials.Platform.CurrentActivity?.Window?.DecorView;
            if (decorView == null) return;
            // Adds the hide flags to the current ones; with ImmersiveSticky, a swipe brings the
            // bars back only for a moment.
            decorView.SystemUiVisibility = decorView.SystemUiVisibility | (StatusBarVisibility)(SystemUiFlags.LayoutStable | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutFullscreen | SystemUiFlags.HideNavigation | SystemUiFlags.Fullscreen | SystemUiFlags.ImmersiveSticky);
        }

    }
}
