/*
 * Formats a node's size as readable text through ValueConverter.SizeToString, and ConvertBack
 * repeats the same conversion. A value that is not a BranoVikNode yields the integer 0.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalroDex
{
    public sealed class NodeToSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo language)
        {
            BranoVikNode node = value as BranoVikNode;
            if(node == null)
            {
                return 0;
            }

            // Example: a size of 1536 is above 1024, so it becomes 1.5 followed by the localised
            // KB word.
            return ValueConverter.SizeToString(node.size); 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
        {
            BranoVikNode node = value as BranoVikNode;
            if(node == null)
            {
                return 0;
            }

            return ValueConverter.SizeToString(node.size);
        }
    }
}
