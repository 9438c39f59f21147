// Stands in for Android: android.webkit.WebView and WebSettings (keeps its settings and the URL loaded).
using Android.Content;
using Android.Widget;

namespace Android.Webkit
{
    public class WebView : AbsoluteLayout
    {
        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }

        /// <summary>
        /// Only records the URL; Android's WebView also fetches and renders the page.
        /// </summary>
        public virtual void LoadUrl(string url) => Url = url;
    }

    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings() { }

        public bool AllowFileAccess { get; set; } = true;
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 11; wv) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/83.0.4103.106 Mobile Safari/537.36";
    }
}
