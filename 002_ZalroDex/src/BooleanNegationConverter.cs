using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalroDex
{
    /// <summary>
    /// Inverts a bool both ways, e.g. IsBusy into IsEnabled. A value that is not a bool counts as
    /// false.
    /// </summary>
    public sealed class BooleanNegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => !(value is bool b && b);
    }
}
