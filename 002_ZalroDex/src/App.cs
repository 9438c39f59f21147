/*
 * A minimal Xamarin.Forms application whose constructor builds a single page with a vertically
 * centred, horizontally centred welcome label; the lifecycle overrides do nothing.
 */
using Xamarin.Forms;

namespace ZalroDex
{
    public class App : Xamarin.Forms.Application
    {
        public App()
        {
            var content = new ContentPage
            {
                Title = "ZalroDex",
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Children =
                    {
                        new Label
                        {
                            HorizontalTextAlignment = TextAlignment.Center,
                            Text = "Welcome to Xamarin Forms!"
                        }
                    }
                }
            };
            // The page is wrapped in a NavigationPage so its Title appears in a navigation bar.
            MainPage = new NavigationPage(content);
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
