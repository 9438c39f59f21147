// Stands in for Android: android.view.KeyEvent and MotionEvent (the app only passes them on; nothing here produces input).
namespace Android.Views
{
    public class KeyEvent : Java.Lang.Object { }

    public class MotionEvent : Java.Lang.Object { }
}
