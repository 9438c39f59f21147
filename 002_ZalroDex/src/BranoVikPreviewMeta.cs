/*
 * Data records for a node preview. BranoVikNodePreview groups a url, the preview, this metadata
 * and an authorized flag. The metadata holds the duration, codecs, a width and height, the
 * language, and tag strings such as artist, album, track and genre.
 */
using System.Timers;
using ZalroDex;
using Newtonsoft.Json;
using Xamarin.Forms;
using Translation;
using System.Net.NetworkInformation;

namespace ZalroDex
{
    public class BranoVikPreviewSize
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class BranoVikPreviewTags
    {
        /// <summary>
        /// The property names are snake_case, so Json.NET's default name mapping binds them to
        /// snake_case keys without attributes.
        /// </summary>
        public string major_brand { get; set; }
        public string minor_version { get; set; }
        public string compatible_brands { get; set; }
        public string encoder { get; set; }
        public string artist { get; set; }
        public string album_artist { get; set; }
        public string album { get; set; }
        public string track { get; set; }
        public string title { get; set; }
        public string genre { get; set; }
        public string date { get; set; }
    }

    public class BranoVikPreviewMeta
    {
        public int duration { get; set; }
        public string codec { get; set; }
        public string audioCodec { get; set; }
        public string videoCodec { get; set; }
        public BranoVikPreviewSize size { get; set; }
        public string lang { get; set; }
        public BranoVikPreviewTags tags { get; set; }
    }

    public class BranoVikNodePreview
    {
        public string url { get; set; }
        public BranoVikPreview preview { get; set; }
        public BranoVikPreviewMeta meta { get; set; }
        /// <summary>
        /// authorized is a non-nullable bool, so it reads as false when never set.
        /// </summary>
        public bool authorized { get; set; }
    }
}
