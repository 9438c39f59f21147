using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalroDex
{
    /// <summary>
    /// Icon of the invite button: a check mark once the e-mail is sent, the mail icon before.
    /// </summary>
    public sealed class BoolToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => ImageSource.FromFile((value is bool b && b) ? "green_validate.png" : "menu_mail.png");

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
