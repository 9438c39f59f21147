/*
 * Binding converter that turns a string into an image source. Strings starting with "http" become
 * a cached UriImageSource; anything else becomes a FileImageSource naming a local file.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalroDex
{
    public class ImageCacheConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            if (!(value is string))
            {
                throw new InvalidOperationException("Target must be a url string");
            }
            string url = value as string;
            // This is a prefix test, so both http and https take this branch. new Uri throws
            // UriFormatException when the rest of the string is malformed.
            if (url.StartsWith("http"))
            {
                return new UriImageSource()
                {
                    Uri = new Uri(url),
                    CachingEnabled = true,
                    CacheValidity = new TimeSpan(300, 0, 0, 0)
                };
            }
            else
            {
                return new FileImageSource()
                {
                    File = url,
                };
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
