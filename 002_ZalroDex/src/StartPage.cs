/*
 * Builds the logged-out start screen: a column of four buttons and an "or" label placed on the
 * logo background. Login and sign-up push their own pages onto the navigation stack. Both Facebook
 * buttons first store a mode on BranovikApp.Instance and then open FacebookConnectPage modally.
 * The stored mode is what separates a Facebook login from a Facebook sign-up once the connection
 * completes.
 */
using System;
using Translation;
using Xamarin.Forms;

namespace ZalroDex
{
    /// <summary>
    /// Logged-out root: log in, sign up, or either through Facebook.
    /// </summary>
    public class StartPage : ContentPage
    {
        public StartPage()
        {
            Title = "BRANOVIK";
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetTitleIconImageSource(this, "blanc.png");

            Button btnLogin = NewButton(BranoVikLoc.Login, BranovikColor.BlueTxt);
            btnLogin.Clicked += async (s, e) => await Navigation.PushAsync(new LoginPage());
            Button btnRegister = NewButton(BranoVikLoc.Register, BranovikColor.Orange);
            btnRegister.Clicked += async (s, e) => await Navigation.PushAsync(new RegisterPage());
            // The mode tells BranovikApp.OnFacebookConnectComplete which page follows the sign-in.
            Button btnLoginFacebook = NewButton(BranoVikLoc.LoginWithFacebook, BranovikColor.Facebook);
            btnLoginFacebook.Clicked += (s, e) => OpenFacebookConnect(BranovikApp.MODE_LOGIN);
            Button btnRegisterFacebook = NewButton(BranoVikLoc.RegisterWithFacebook, BranovikColor.Facebook);
            btnRegisterFacebook.Clicked += (s, e) => OpenFacebookConnect(BranovikApp.MODE_SUBSCRIBE);

            var column = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(SizeHelper.MarginBig, SizeHelper.MarginBig),
                Spacing = SizeHelper.MarginSmall,
                Children =
                {
                    btnLogin,
                    btnRegister,
                    new Label { Text = BranoVikLoc.Or, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center },
                    btnLoginFacebook,
                    btnRegisterFacebook
                }
            };
            Content = new BackgroundImage("logo_branovik.png", new StackLayout { Children = { column } }, SizeHelper.LogoWidth);
        }

        /// <summary>
        /// Two spaces on each side of the text widen the button beyond its label.
        /// </summary>
        private static Button NewButton(string text, Color color)
            => new Button { Text = "  " + text + "  ", TextColor = Color.White, BackgroundColor = color, CornerRadius = 2 };

        /// <summary>
        /// The mode must be stored before the modal opens, because it is read only after the
        /// Facebook sign-in finishes.
        /// </summary>
        private void OpenFacebookConnect(int mode)
        {
            BranovikApp.Instance.mode = mode;
            // BeginInvokeOnMainThread queues the modal push on the UI thread; it runs after the
            // click handler has returned.
            Device.BeginInvokeOnMainThread(async () => await BranovikApp.PushModalAsync(new FacebookConnectPage(), true));
        }
    }
}
