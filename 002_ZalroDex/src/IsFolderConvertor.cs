using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalroDex
{
    /// <summary>
    /// True for a node type other than "file", as every node that is not a file is a folder.
    /// </summary>
    public sealed class IsFolderConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => (value as string) != "file";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => (value is bool b && b) ? "folder" : "file";
    }
}
