/*
 * Converts a boxed number to true only when it is greater than zero; null and unsupported types
 * give false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalroDex
{
    public sealed class MoreThanZeroConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo language)
        {
            if (value == null)
            {
                return false;
            }
            try
            {
                // Unboxing needs the exact type: a boxed int fails this cast and reaches the int
                // attempt below. Types such as short or double fail both casts and end up false.
                long l = (long)value;
                return l > 0;
            }
            catch(Exception)
            {
                // Value wasn't a long
            }
            try
            {
                int i = (int)value;
                return i > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
        {
            try
            {
                // Gives 1 for true, and 0 for false or for any value that is not a bool.
                return (bool)value ? 1 : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
