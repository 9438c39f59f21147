// Stands in for Android: java.lang.Math.
namespace Java.Lang
{
    public static class Math
    {
        public static long Max(long a, long b) => System.Math.Max(a, b);
    }
}
