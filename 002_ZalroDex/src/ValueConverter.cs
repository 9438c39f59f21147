/*
 * Formats counts, types, percentages and byte sizes as display text, and builds binding converters
 * from plain delegates. SizeToString calls SizeToStringF with its one-decimal default format.
 * OneWay and TwoWay wrap delegates in a private adapter that casts bound values to the delegate
 * types.
 */
using System;
using Translation;

namespace ZalroDex
{
    /// <summary>
    /// Formatting helpers for display text, built on the localised unit words from BranoVikLoc.
    /// </summary>
    public static class ValueConverter
    {
        public static string NumFilesToString(int nbFiles)
            => nbFiles + " " + BranoVikLoc.elements;

        /// <summary>
        /// Any type other than exactly "file", null included, is shown as a folder.
        /// </summary>
        public static string TypeToString(string type)
            => type == "file" ? BranoVikLoc.file : BranoVikLoc.folder;

        /// <summary>
        /// percent is a fraction, so 0.1234 prints as "12.34 %".
        /// </summary>
        public static string PercentToString(double percent)
            => String.Format("{0:0.00} %", percent * 100);

        public static string SizeToString(long size)
            => SizeToStringF(size);
        
        public static string SizeToStringF(long size, string format = "0.0")
        {
            // The thresholds are strict: 1024 bytes stays "1024" plus the bytes word, and 1048576
            // shows as 1024.0 KB. Likewise 5242880 gives 5.0 MB. Zero and negative sizes take the
            // bytes branch.
            if (size > 1073741824)
            {
                float size_in_gb = size; size_in_gb /= 1073741824;
                return size_in_gb.ToString(format) + " " + BranoVikLoc.GB;
            }
            else if (size > 1048576)
            {
                float size_in_mb = size; size_in_mb /= 1048576;
                return size_in_mb.ToString(format) + " " + BranoVikLoc.MB;
            }
            else if (size > 1024)
            {
                float size_in_kb = size; size_in_kb /= 1024;
                return size_in_kb.ToString(format) + " " + BranoVikLoc.KB;
            }
            else
            {
                return size.ToString() + " " + BranoVikLoc.bytes;
            }
        }
        public static Xamarin.Forms.IValueConverter OneWay<TFrom, TTo>(Func<TFrom, TTo> converter)
            => new ValueConverterImpl<TFrom, TTo>(converter, null);
        public static Xamarin.Forms.IValueConverter TwoWay<TFrom, TTo>(Func<TFrom, TTo> converter, Func<TTo, TFrom> backConverter)
            => new ValueConverterImpl<TFrom, TTo>(converter, backConverter);
        private class ValueConverterImpl<TSource, TDestination> : Xamarin.Forms.IValueConverter
        {
            Func<TSource, TDestination> _converter;
            Func<TDestination, TSource> _backConverter;
            public ValueConverterImpl(Func<TSource, TDestination> converter, Func<TDestination, TSource> backConverter)
            {
                _converter = converter;
                _backConverter = backConverter;
            }
            #region ValueConverter Members

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // A null value skips the delegate. Any other value must cast to TSource, or an
                // InvalidCastException is thrown.
                if (value == null) return null;
                //conversion must not be null
                return _converter((TSource)value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // OneWay stores null here, so converting back through a one-way converter always
                // throws.
                if (_backConverter == null) throw new NotImplementedException();
                return _backConverter((TDestination)value);
            }
            #endregion
        }
    }
}
