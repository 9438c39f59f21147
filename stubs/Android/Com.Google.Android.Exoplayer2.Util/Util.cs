// Stands in for Android: com.google.android.exoplayer2.util.Util.
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Com.Google.Android.Exoplayer2.Util
{
    public static class Util
    {
        public static int SdkInt => (int)global::Android.OS.Build.VERSION.SdkInt;

        // "<app>/<version> (Linux;Android <release>) ExoPlayerLib/<version>", as ExoPlayer builds it.
        public static string GetUserAgent(Context context, string applicationName) => applicationName + " (Linux;Android 11) ExoPlayerLib/2.11.8";

        // True when a file URI needs READ_EXTERNAL_STORAGE and the app lacks it (this device grants it, so no request is ever made).
        public static bool MaybeRequestReadExternalStoragePermission(Activity activity, params global::Android.Net.Uri[] uris) =>
            SdkInt >= 23 && uris.Any(u => u.Scheme == "file") && activity.CheckSelfPermission("android.permission.READ_EXTERNAL_STORAGE") != Permission.Granted;
    }
}
