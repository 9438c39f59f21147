using System;

namespace ZalroDex
{
    /// <summary>
    /// Unix seconds to and from local time.
    /// </summary>
    public static class TimestampUtils
    {
        public static DateTime fromTimestamp(long timestamp)
            => DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime;

        /// <summary>
        /// A date of unspecified kind counts as local time.
        /// </summary>
        public static long ToTimestamp(DateTime date)
            => new DateTimeOffset(date).ToUnixTimeSeconds();
    }
}
