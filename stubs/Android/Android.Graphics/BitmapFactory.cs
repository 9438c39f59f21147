// Stands in for Android: android.graphics.BitmapFactory; reads the size from a PNG, JPEG, GIF or BMP stream, null for anything else.
using System.IO;

namespace Android.Graphics
{
    public static class BitmapFactory
    {
        /// <summary>
        /// Reads only the header, so a valid signature and a positive size give a Bitmap even from
        /// a truncated file, and WebP gives null; Android decodes the pixels and supports WebP.
        /// </summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            byte[] d = ms.ToArray();
            int w, h;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G') { w = Be(d, 16, 4); h = Be(d, 20, 4); }
            else if (d.Length >= 10 && d[0] == 'G' && d[1] == 'I' && d[2] == 'F') { w = d[6] | d[7] << 8; h = d[8] | d[9] << 8; }
            else if (d.Length >= 26 && d[0] == 'B' && d[1] == 'M') { w = Le(d, 18); h = System.Math.Abs(Le(d, 22)); }
            else if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8) { if (!Jpeg(d, out w, out h)) return null; }
            else return null;
            return w > 0 && h > 0 ? new Bitmap(w, h, d) : null;
        }

        static int Be(byte[] d, int i, int n) { int v = 0; for (int k = 0; k < n; k++) v = v << 8 | d[i + k]; return v; }
        static int Le(byte[] d, int i) => d[i] | d[i + 1] << 8 | d[i + 2] << 16 | d[i + 3] << 24;

        // Walks the JPEG segments to the first start-of-frame marker.
        static bool Jpeg(byte[] d, out int w, out int h)
        {
            w = h = 0;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) return false;
                int marker = d[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = Be(d, i + 5, 2);
                    w = Be(d, i + 7, 2);
                    return true;
                }
                i += 2 + Be(d, i + 2, 2);
            }
            return false;
        }
    }
}
