using Xamarin.Forms;

namespace ZalroDex
{
    /// <summary>
    /// The service's support page; mail links in it open the device's mail app.
    /// </summary>
    public class SupportPage : ContentPage
    {
        public SupportPage()
        {
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetTitleIconImageSource(this, "blanc.png");
            Title = Translation.BranoVikLoc.Support.ToUpper();
            Content = new BranovikWebView { Source = "https://files.example/support" };
        }
    }
}
