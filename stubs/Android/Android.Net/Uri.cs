// Stands in for Android: android.net.Uri (parsed, kept as the text it was made from).
namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        /// <summary>
        /// A null string throws ArgumentNullException, whereas Android throws NullPointerException.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new System.ArgumentNullException(nameof(uriString)));

        public string Scheme
        {
            get
            {
                int colon = text.IndexOf(':');
                int end = text.IndexOfAny(new[] { '/', '?', '#' });
                return colon > 0 && (end < 0 || colon < end) ? text.Substring(0, colon) : null;
            }
        }

        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}
