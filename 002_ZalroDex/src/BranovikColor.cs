/*
 * Shared palette of Xamarin.Forms colors, parsed from hex strings when the class is first used.
 */
using Xamarin.Forms;
namespace ZalroDex
{
    public static class BranovikColor
    {
        public static Color Orange = Color.FromHex("f45d19");
        public static Color Facebook = Color.FromHex("3b5998");
        public static Color GrayLight = Color.FromHex("dddddd");
        public static Color BlueSky = Color.FromHex("0A315F");
        public static Color BlueDark = Color.FromHex("111E29");
        /// <summary>
        /// Only BlueTxt and BlueLightTxt are readonly. The other fields are writable statics, so
        /// reassigning one affects every later reader. Color is a struct, so values already read
        /// keep the old color.
        /// </summary>
        public static readonly Color BlueTxt = Color.FromHex("0071AC");
        public static readonly Color BlueLightTxt = Color.FromHex("8AABD6");
        public static Color GrayHeader = Color.FromHex("f7f7f7");
        public static Color BlackAlmost = Color.FromHex("555555");
        public static Color GrayTxt = Color.FromHex("666666");
        public static Color GrayTxtSmall = Color.FromHex("232323");
        public static Color GrayTxtLight = Color.FromHex("8E8E8E");
    }
}
