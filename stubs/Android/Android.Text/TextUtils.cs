// Stands in for Android: android.text.TextUtils (the app only imports this namespace).
namespace Android.Text
{
    public static class TextUtils
    {
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);
    }
}
