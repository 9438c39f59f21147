/*
 * Colors a node entry by size. Convert gives BlueTxt for a positive size and GrayTxt otherwise,
 * and returns the integer 0 when the value is not a BranoVikNode.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalroDex
{
    public sealed class NodeToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo language)
        {
            BranoVikNode node = value as BranoVikNode;
            if(node == null)
            {
                return 0;
            }

            return node.size > 0 ? BranovikColor.BlueTxt : BranovikColor.GrayTxt; 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo language)
        {
            BranoVikNode node = value as BranoVikNode;
            if (node == null)
            {
                return 0;
            }
            // ConvertBack expects a node, not a color, and applies its own rule. Folder and root
            // nodes are gray when their size is 0 and blue otherwise. Other nodes are blue only
            // when hasPreview returns true.
            if(node.type == "folder" || node.type == "root")
            {
                if(node.size == 0)
                {
                    return BranovikColor.GrayTxt;
                    }
                return Color.Blue;
            }

            if (node.hasPreview())
            {
                return Color.Blue;
            }

            return BranovikColor.GrayTxt;
        }
    }
}
