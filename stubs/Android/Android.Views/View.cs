// Stands in for Android: android.view.View (id, visibility, parent, focus, click and system-UI listeners).
using System;
using Android.Content;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnSystemUiVisibilityChangeListener
        {
            void OnSystemUiVisibilityChange(StatusBarVisibility visibility);
        }

        IOnClickListener clickListener;
        IOnSystemUiVisibilityChangeListener systemUiListener;
        StatusBarVisibility systemUiVisibility;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool IsFocused { get; private set; }
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public StatusBarVisibility SystemUiVisibility
        {
            get => systemUiVisibility;
            set
            {
                systemUiVisibility = value;
                systemUiListener?.OnSystemUiVisibilityChange(value);
            }
        }

        public void SetOnClickListener(IOnClickListener l) => clickListener = l;
        public void SetOnSystemUiVisibilityChangeListener(IOnSystemUiVisibilityChangeListener l) => systemUiListener = l;

        public bool PerformClick()
        {
            // A disabled view gives false here; Android's PerformClick calls the listener whatever
            // the enabled state.
            if (clickListener == null || !Enabled) return false;
            clickListener.OnClick(this);
            return true;
        }

        public bool RequestFocus()
        {
            // Only visibility is checked and focus is never moved off another view; Android also
            // needs the view focusable and enabled.
            if (Visibility != ViewStates.Visible) return false;
            IsFocused = true;
            return true;
        }

        public T FindViewById<T>(int id) where T : View => (T)FindViewTraversal(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public virtual bool DispatchKeyEvent(KeyEvent e) => false;
        public virtual bool DispatchTouchEvent(MotionEvent e) => false;
    }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum StatusBarVisibility { Visible = 0, Hidden = 1 }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LowProfile = 1,
        HideNavigation = 2,
        Fullscreen = 4,
        LayoutStable = 0x100,
        LayoutHideNavigation = 0x200,
        LayoutFullscreen = 0x400,
        Immersive = 0x800,
        ImmersiveSticky = 0x1000,
    }
}
