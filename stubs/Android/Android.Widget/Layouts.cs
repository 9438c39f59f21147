// Stands in for Android: android.widget FrameLayout, LinearLayout, RelativeLayout, AbsoluteLayout.
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// These hold children only; nothing is measured or positioned, unlike Android's layouts.
    /// </summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }

        public LinearLayout(Context context) : base(context) { }
    }

    public class AbsoluteLayout : ViewGroup
    {
        public AbsoluteLayout(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
    }
}
