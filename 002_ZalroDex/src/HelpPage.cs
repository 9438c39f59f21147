using Xamarin.Forms;

namespace ZalroDex
{
    public class HelpPage : ContentPage 
	{
        public HelpPage()
		{
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetTitleIconImageSource (this, "blanc.png");
            Title = Translation.BranoVikLoc.Help.ToUpper();

            // BranovikWebView makes mail links in the help page open in the device's mail handler.
            var webView = new BranovikWebView
            {
                Source = Translation.BranoVikLoc.URL_HELP
            };

            Content = webView;
        }
    }
}
