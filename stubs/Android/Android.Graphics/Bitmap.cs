// Stands in for Android: android.graphics.Bitmap (the decoded image: its size and bytes).

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height, byte[] data) { Width = width; Height = height; Data = data; }

        public int Width { get; }
        public int Height { get; }
        internal byte[] Data { get; }
    }
}
