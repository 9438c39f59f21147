// Stands in for Android: android.os.Build; this device runs Android 11 (API 30).
namespace Android.OS
{
    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
            public static string Release => "11";
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        O = 26,
        R = 30,
    }
}
