/*
 * Colors a user entry: BlueTxt when isSeeder is exactly "YES", and black otherwise or when the
 * value is not a BranoVikUser. ConvertBack applies the same mapping.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalroDex
{
    public sealed class UserToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo language)
        {
            BranoVikUser user = value as BranoVikUser;
            if(user == null)
            {
                return Color.Black;
            }

            // The comparison is ordinal and case-sensitive, so "yes" or null gives black.
            return (user.isSeeder != "YES") ? Color.Black : BranovikColor.BlueTxt; 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
        {
            BranoVikUser user = value as BranoVikUser;
            if(user == null)
            {
                return Color.Black;
            }

            return (user.isSeeder != "YES") ? Color.Black : BranovikColor.BlueTxt;
        }
    }
}
