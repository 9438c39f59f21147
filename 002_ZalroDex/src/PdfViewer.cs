using System;
using Xamarin.Forms;

namespace ZalroDex
{
    /// <summary>
    /// Shows a PDF (remote URL or file:// path) in the pdf.js viewer bundled with the app's
    /// assets, inside a PdfWebView.
    /// </summary>
    public class PdfViewer : ContentPage
    {
        private const string ViewerUrl = "file:///android_asset/pdfjs/web/viewer.html?file=";

        public PdfViewer(string url)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetTitleIconImageSource(this, "blanc.png");
            Content = new PdfWebView
            {
                Source = ViewerUrl + Uri.EscapeDataString(url),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }
    }

    /// <summary>
    /// The web view that pdfjs.Droid.PdfWebViewRenderer renders: file access allowed for the
    /// viewer, the app's user agent for the PDF request.
    /// </summary>
    public class PdfWebView : WebView
    {
    }
}
