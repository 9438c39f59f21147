/*
 * Android renderer for PdfWebView, registered through the ExportRenderer attribute. It extends the
 * standard WebView renderer so pages can read local files, including from file URLs, without
 * universal cross-origin file access. It also sets the app's shared user agent.
 */
using Android.Content;
using Android.Views;
using Android.Webkit;
using ZalroDex;
using ZalroDex.Droid;
using pdfjs.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ZalroDex.PdfWebView), typeof(pdfjs.Droid.PdfWebViewRenderer))]

namespace pdfjs.Droid
{
    public class PdfWebViewRenderer : WebViewRenderer
    {
        public PdfWebViewRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            // Settings are applied only when a new element is attached, not when the old one is
            // detached.
            if (e.NewElement != null)
            {
                Control.Settings.AllowFileAccess = true;
                Control.Settings.AllowFileAccessFromFileURLs = true;
                Control.Settings.AllowUniversalAccessFromFileURLs = false;
                Control.Settings.UserAgentString = BranovikHttpClient.USER_AGENT;
            }
        }
        /// <summary>
        /// On every touch dispatch, tells the parent views not to intercept, so scroll and zoom
        /// gestures stay with the WebView instead of the surrounding layout.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            Parent.RequestDisallowInterceptTouchEvent(true);
            return base.DispatchTouchEvent(e);
        }
    }
}
