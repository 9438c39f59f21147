// Stands in for Android: android.content.ContextWrapper (here every Context already reaches the one device).
namespace Android.Content
{
    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(Context @base) { BaseContext = @base; }

        public Context BaseContext { get; }
    }
}
