/*
 * Picks an icon file name from a MIME type by looking only at the text before the first slash.
 * image, video and audio have their own icons, and a null or unlisted type falls back to
 * "mimetype_none". Convert wraps that name in a FileImageSource for bindings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace ZalroDex
{
    public class MimeTypeToImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// Keys use the default case-sensitive comparer, so "Image/png" falls back to
        /// mimetype_none.
        /// </summary>
        static Dictionary<string, string> MimeTypeFileImageMap = new Dictionary<string, string>()
        {
            {"image", "mimetype_image"},
            {"video", "mimetype_videos"},
            {"audio", "mimetype_music"},
        };
        public static string GetFileImageFromMimeType(string mime)
        {
            if (mime == null)
            {
                return "mimetype_none";
            }
            // Split always returns at least one element, so parts[0] exists even when the
            // input has no slash.
            var parts = mime.Split('/');
            if (parts == null || parts.Length < 1)
            {
                return "mimetype_none";
            }
            string type = parts[0];
            if (!MimeTypeFileImageMap.ContainsKey(type))
            {
                return "mimetype_none";
            }
            // Example: "video/mp4" splits into "video" and "mp4"; parts[0] is "video", which gives
            // "mimetype_videos".
            return MimeTypeFileImageMap[type];
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value yields null rather than the fallback icon, so no image source is
            // produced.
            if (value == null || !(value is string))
            {
                return null;
            }
            FileImageSource icon = new FileImageSource();
            icon.File = GetFileImageFromMimeType(value as string);
            return icon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only.
            throw new NotImplementedException();
        }
    }
}
