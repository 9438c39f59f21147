using System;
using Translation;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;

namespace ZalroDex
{
    /// <summary>
    /// Shown modally while the Facebook sign-in runs. A token goes to
    /// BranovikApp.OnFacebookConnectComplete, which closes this page; otherwise the page closes
    /// itself.
    /// </summary>
    public class FacebookConnectPage : ContentPage
    {
        private const string AppId = "YOUR_FACEBOOK_APP_ID";
        private const string AuthorizeUrl = "https://m.facebook.com/dialog/oauth/";
        private const string RedirectUrl = "https://files.example/";
        private bool started;
        private bool closed;

        public FacebookConnectPage()
        {
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetTitleIconImageSource(this, "blanc.png");
            Title = (BranovikApp.Instance.mode == BranovikApp.MODE_SUBSCRIBE ? BranoVikLoc.RegisterWithFacebook : BranoVikLoc.LoginWithFacebook).ToUpper();
            BackgroundColor = BranovikColor.Facebook;
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = SizeHelper.MarginBig,
                Children =
                {
                    new Label { Text = BranoVikLoc.WaitWhileLoading, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center },
                    new ActivityIndicator { IsRunning = true, Color = Color.White }
                }
            };
        }

        /// <summary>
        /// The sign-in starts once the page is shown, so closing it always finds it on the modal
        /// stack.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (started)
                return;
            started = true;

            var auth = new OAuth2Authenticator(AppId, "email", new Uri(AuthorizeUrl), new Uri(RedirectUrl));
            auth.Completed += (sender, e) =>
            {
                bool signedIn = e.IsAuthenticated && e.Account != null && e.Account.Properties.ContainsKey("access_token");
                Close(signedIn ? e.Account.Properties["access_token"] : null);
            };
            auth.Error += (sender, e) => Close(null);
            new OAuthLoginPresenter().Login(auth);
        }

        /// <summary>
        /// Runs once, even when the sign-in reports both an error and a failed completion. With a
        /// token BranovikApp takes over (and closes this page); without one the page pops itself.
        /// </summary>
        private void Close(string token)
        {
            if (closed)
                return;
            closed = true;
            if (token != null)
                BranovikApp.Instance.OnFacebookConnectComplete(this, token);
            else
                Device.BeginInvokeOnMainThread(() => AsyncHelper.execAsync(async page => await Navigation.PopModalAsync(), this, false));
        }
    }
}
