/*
 * A WebView that gives mailto links to the device instead of loading them. Such URLs are opened
 * through Device.OpenUri and the view's own navigation is cancelled.
 */
using System;
using Xamarin.Forms;

namespace ZalroDex
{
    public class BranovikWebView : WebView
    {
        public BranovikWebView()
        {
            Navigating += OnNavigating;
            Navigated += OnLoded;
        }

        private void OnLoded(object sender, WebNavigatedEventArgs e)
        {
        }

        private void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            try {
                // If building or opening the URI throws, the exception is swallowed before Cancel
                // is set, so the view continues its own navigation.
                if (e.Url.StartsWith("mailto")) {   
                    var uri = new System.Uri(e.Url);
                    Device.OpenUri(uri);
                    e.Cancel = true;
                }
            }
            catch (Exception) {
            }                        
        }
    }
}
