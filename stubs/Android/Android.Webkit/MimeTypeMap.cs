// Stands in for Android: android.webkit.MimeTypeMap (extension <-> MIME type, Android's table for common types).
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Android.Webkit
{
    public sealed class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// A small table: extensions missing from it give null, where Android's fuller table knows
        /// many more.
        /// </summary>
        static readonly Dictionary<string, string> types = new Dictionary<string, string>
        {
            ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif", ["bmp"] = "image/bmp",
            ["webp"] = "image/webp", ["heic"] = "image/heic", ["heif"] = "image/heif", ["dng"] = "image/x-adobe-dng",
            ["mp4"] = "video/mp4", ["m4v"] = "video/mp4", ["3gp"] = "video/3gpp", ["3g2"] = "video/3gpp2", ["webm"] = "video/webm",
            ["mkv"] = "video/x-matroska", ["mov"] = "video/quicktime", ["avi"] = "video/avi", ["mpeg"] = "video/mpeg", ["mpg"] = "video/mpeg", ["ts"] = "video/mp2ts",
            ["mp3"] = "audio/mpeg", ["m4a"] = "audio/mpeg", ["aac"] = "audio/aac", ["wav"] = "audio/x-wav", ["ogg"] = "audio/ogg", ["flac"] = "audio/flac", ["amr"] = "audio/amr",
            ["pdf"] = "application/pdf", ["txt"] = "text/plain", ["html"] = "text/html", ["htm"] = "text/html", ["csv"] = "text/comma-separated-values",
            ["xml"] = "text/xml", ["json"] = "application/json", ["zip"] = "application/zip", ["apk"] = "application/vnd.android.package-archive",
            ["doc"] = "application/msword", ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xls"] = "application/vnd.ms-excel", ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            ["ppt"] = "application/vnd.ms-powerpoint", ["pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation",
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        MimeTypeMap() { }

        public string GetMimeTypeFromExtension(string extension) => extension != null && types.TryGetValue(extension, out string t) ? t : null;

        // As Android: the extension of the URL's last path segment, when made of URL-safe characters only.
        public static string GetFileExtensionFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) return "";
            url = url.Split('#')[0].Split('?')[0];
            string name = url.Substring(url.LastIndexOf('/') + 1);
            int dot = name.LastIndexOf('.');
            if (name.Length == 0 || dot < 0 || !Regex.IsMatch(name, @"^[a-zA-Z_0-9.\-()%]+$")) return "";
            return name.Substring(dot + 1);
        }
    }
}
