// Stands in for Android: android.view.ContextThemeWrapper (a context with its own theme).
using Android.Content;

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }
        public ContextThemeWrapper(Context @base, int themeResId) : base(@base) { ThemeResId = themeResId; }

        public int ThemeResId { get; }
    }
}
