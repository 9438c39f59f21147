// Stands in for Android: android.content.Context, the app's access to its device, storage and components.
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Java.IO;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public virtual Context ApplicationContext => Application.Context;
        public virtual string PackageName => Device.PackageName;
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public virtual Resources Resources => Resources.Instance;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual File FilesDir => Device.Dir("data/files");
        public virtual File CacheDir => Device.Dir("data/cache");

        public virtual File GetExternalFilesDir(string type) => Device.Dir(System.IO.Path.Combine("sdcard/Android/data", PackageName, "files", type ?? ""));

        /// <summary>
        /// The mode argument is ignored, so every call with the same name reaches the same shared
        /// instance.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        // This device grants the app every permission it asks for.
        public virtual Permission CheckSelfPermission(string permission) => Permission.Granted;

        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params object[] formatArgs) => Resources.GetString(resId, formatArgs);

        public virtual void StartActivity(Intent intent) => ActivityThread.StartActivity(intent);
        public virtual ComponentName StartService(Intent intent) => ActivityThread.StartService(intent);
    }

    public enum FileCreationMode
    {
        Private = 0,
    }
}
