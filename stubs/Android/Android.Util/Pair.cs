// Stands in for Android: android.util.Pair.
namespace Android.Util
{
    /// <summary>
    /// Pairs compare by reference here; Android's compares both members.
    /// </summary>
    public class Pair : Java.Lang.Object
    {
        public Pair(Java.Lang.Object first, Java.Lang.Object second) { First = first; Second = second; }

        public Java.Lang.Object First { get; }
        public Java.Lang.Object Second { get; }

        public static Pair Create(Java.Lang.Object a, Java.Lang.Object b) => new Pair(a, b);
    }
}
