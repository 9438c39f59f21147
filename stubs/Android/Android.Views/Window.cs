// Stands in for Android: android.view.Window (flags, features, status bar colour, decor view holding the content).
using System;
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace Android.Views
{
    public class Window : Java.Lang.Object
    {
        WindowFeatures features;
        bool hasContent;

        public Window(Context context) { DecorView = new FrameLayout(context); }

        public View DecorView { get; }
        public WindowManagerFlags Flags { get; private set; }
        public Color StatusBarColor { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        /// <summary>
        /// Stores the colour whatever the flags; on Android it shows only with
        /// DrawsSystemBarBackgrounds set and TranslucentStatus clear.
        /// </summary>
        public void SetStatusBarColor(Color color) => StatusBarColor = color;

        public bool RequestFeature(WindowFeatures featureId)
        {
            if (hasContent) throw new Android.Util.AndroidRuntimeException("requestFeature() must be called before adding content");
            features |= featureId;
            return true;
        }

        public void SetContentView(View view)
        {
            var decor = (ViewGroup)DecorView;
            decor.RemoveAllViews();
            decor.AddView(view);
            hasContent = true;
        }
    }

    [Flags]
    public enum WindowFeatures { NoTitle = 2 }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400,
        TurnScreenOn = 0x200000,
        TranslucentStatus = 0x4000000,
        DrawsSystemBarBackgrounds = int.MinValue,
    }
}
