// Stands in for Android: android.widget.ImageView and ImageButton.
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Widget
{
    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public Bitmap ImageBitmap { get; private set; }

        public void SetImageBitmap(Bitmap bm) => ImageBitmap = bm;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }
}
