// Stands in for Android: android.content.pm.PackageManager, resolving the app's launcher activity.
using System;
using System.Linq;
using System.Reflection;
using Android.App;

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        internal static Type LauncherActivity => Device.AppTypes.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        // The intent the home screen sends: the activity marked MainLauncher = true.
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            Type launcher = LauncherActivity;
            if (launcher == null || packageName != Device.PackageName) return null;
            return new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetClass(Application.Context, launcher).SetFlags(ActivityFlags.NewTask);
        }
    }
}
