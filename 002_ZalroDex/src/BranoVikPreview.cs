/*
 * Data records describing a node's preview. It has lists of streams and images with MIME types and
 * sizes, and a list of subtitles. It also has cover variants, and single strings for the video
 * cover, icon, image, PDF and album art.
 */
using System.Collections.Generic;
using System.Timers;
using ZalroDex;
using Newtonsoft.Json;
using Xamarin.Forms;
using Translation;
using System.Net.NetworkInformation;

namespace ZalroDex
{
    public class BranoVikPreviewStream
    {
        public string mimeType { get; set; }
        /// <summary>
        /// size is a string here, while byteSize holds a numeric byte count and is nullable, so it
        /// can be null.
        /// </summary>
        public string size { get; set; }
        public long? byteSize { get; set; }
        public string url { get; set; }
    }

    public class BranoVikPreviewCover
    {
        public string poster { get; set; }
        public string square { get; set; }
        public string original { get; set; }
    }

    public class BranoVikPreviewImage
    {
        public string url { get; set; }
        public string mimeType { get; set; }
        /// <summary>
        /// Unlike the stream and PDF byte sizes, this byteSize is a non-nullable long, so a value
        /// that is never set reads as 0.
        /// </summary>
        public long byteSize { get; set; }
    }

    public class BranoVikPreview
    {
        public List<BranoVikPreviewStream> streams { get; set; }
        public List<BranoVikPreviewImage> images { get; set; }
        public List<object> subtitles { get; set; }
        public string videocover { get; set; }
        public string icon { get; set; }
        public string image { get; set; }
        public BranoVikPreviewCover cover { get; set; }
        public string type { get; set; }
        public string albumart { get; set; }
        public string pdf { get; set; }
        public long? pdfByteSize { get; set; }
        public long? imageByteSize { get; set; }
    }
}
