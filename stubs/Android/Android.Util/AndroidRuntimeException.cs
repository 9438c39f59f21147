// Stands in for Android: android.util.AndroidRuntimeException.
namespace Android.Util
{
    public class AndroidRuntimeException : Java.Lang.RuntimeException
    {
        public AndroidRuntimeException(string message) : base(message) { }
    }
}
