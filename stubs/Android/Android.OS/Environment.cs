// Stands in for Android: android.os.Environment, the device's external storage (<device>/sdcard).
using Java.IO;

namespace Android.OS
{
    public static class Environment
    {
        public const string DirectoryDcim = "DCIM";

        public static File ExternalStorageDirectory => Android.Device.Dir("sdcard");

        public static File GetExternalStoragePublicDirectory(string type) => new File(ExternalStorageDirectory, type);

        // The app holds the all-files access right on this device.
        public static bool IsExternalStorageManager => true;
    }
}
