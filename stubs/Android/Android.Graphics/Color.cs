// Stands in for Android: android.graphics.Color (ARGB, parsed from "#RRGGBB" / "#AARRGGBB").
using System;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { ToArgb = argb; }

        public int ToArgb { get; }

        public static Color ParseColor(string colorString)
        {
            // Colour names such as "red", which Android accepts, throw here.
            if (colorString == null || colorString.Length < 1 || colorString[0] != '#' || (colorString.Length != 7 && colorString.Length != 9))
                throw new Java.Lang.IllegalArgumentException("Unknown color");
            uint v = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber);
            if (colorString.Length == 7) v |= 0xFF000000;
            return new Color(unchecked((int)v));
        }
    }
}
