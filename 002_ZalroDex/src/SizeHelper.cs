/*
 * Shared layout numbers for margins, row heights, font sizes, the action icon and the logo width.
 * All are writable statics, so changing one at run time affects every later reader.
 */
namespace ZalroDex
{
    public static class SizeHelper
    {
        public static int MarginVerySmall = 5;
        public static int MarginSmall = 10;
        public static int Margin = 15;
        public static int MarginBig = 20;
        public static int LineHeight = 64;
        public static int LineHeightMedium = 50;
        public static int LineHeightSmall = 40;
        public static int FontSmall = 10;
        public static int FontNormal = 12;
        public static int FontBig = 14;
        public static int FontEnormous = 18;
        public static int ActionIcon = 22;
        public static int LogoWidth = 256;
    }
}
