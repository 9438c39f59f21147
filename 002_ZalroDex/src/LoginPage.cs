/*
 * Builds the login form and runs sign-in. The login handler locks the page and passes the entered
 * text to CheckAndDoLogin. On success it replaces the app's main page with the root page and
 * rebuilds its menu; on failure it clears only the password. The last attempted login is kept in a
 * static field so a later LoginPage can start with it filled in. Each input and button is bound to
 * IsBusy through NotConverter, so it is disabled while the page is busy.
 */
using System;
using Translation;
using Xamarin.Essentials;
using Xamarin.Forms;



namespace ZalroDex
{
    public class LoginPage : BusyContentPage
    {
        /// <summary>
        /// Static, so it is shared by every LoginPage for the life of the process. It is written on
        /// every attempt, including failed ones.
        /// </summary>
        private static string lastLogin;
        Entry txtNicknameOrEmail;
        Entry txtPassword;
        Button btnForgotPassword;
        Button btnLogin;
        Label lblOr;
        Button btnLoginFacebook;

        public LoginPage(string _login = null) : base(true)
        {
            BranovikApp.Instance.mode = BranovikApp.MODE_LOGIN;
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetTitleIconImageSource (this, "blanc.png");
            
            BackgroundColor = BranovikColor.GrayLight;
            Title = BranoVikLoc.Login.ToUpper();

            txtNicknameOrEmail = new Entry {BackgroundColor=Color.White, Placeholder = BranoVikLoc.EmailOrLogin, Keyboard=Keyboard.Email, BindingContext = this, HeightRequest = SizeHelper.LineHeightSmall };
            // Restored only when longer than three characters: "abcd" is filled in, "abc" is not.
            if (lastLogin!=null && lastLogin.Length>3)
            {
                txtNicknameOrEmail.SetValue(Entry.TextProperty, lastLogin);
            }
            txtPassword = new Entry {BackgroundColor = Color.White,  IsPassword = true, Placeholder = BranoVikLoc.Password, BindingContext = this, HeightRequest = SizeHelper.LineHeightSmall };
            // Pressing Return in the login field moves focus to the password field. Pressing
            // Return in the password field submits through the same handler as the button.
            txtNicknameOrEmail.Completed += (s, e) => txtPassword.Focus();
            txtPassword.Completed += OnButtonLoginClicked;

            btnForgotPassword = new Button { BackgroundColor = Color.Transparent, BorderWidth = 0, Text = BranoVikLoc.ForgottenPassword, 
                TextColor = BranovikColor.BlueTxt, FontAttributes = FontAttributes.Bold, BindingContext = this
            };
            btnForgotPassword.Clicked += OnButtonForgotPasswordClicked;

            btnLogin = new Button { Text = "  "+BranoVikLoc.Login+"  ", TextColor = Color.White, BackgroundColor = BranovikColor.BlueSky, BindingContext = this, CornerRadius = 2 };
            btnLogin.Clicked += OnButtonLoginClicked;
            lblOr = new Label { BackgroundColor = Color.Transparent, Text = " ou ", TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.Center };
            btnLoginFacebook = new Button { Text = "  " + BranoVikLoc.LoginWithFacebook + "  ", TextColor = Color.White, BackgroundColor = BranovikColor.Facebook, BindingContext = this, CornerRadius = 2} ;
            btnLoginFacebook.Clicked += OnButtonLoginFacebookClicked;

            // This runs after the lastLogin prefill, so an explicit login wins. For example,
            // LoginPage("x") shows "x" even if lastLogin is "abcd". It also hides the "or" label
            // and the Facebook button.
            if (!string.IsNullOrEmpty(_login))
            {
                txtNicknameOrEmail.Text = _login;
                lblOr.IsVisible = false;
                btnLoginFacebook.IsVisible = false;
            }

            stckMain = new ScrollView
            {
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Padding = SizeHelper.Margin,
                    Children = {
                                txtNicknameOrEmail, txtPassword,
                                new StackLayout{ Orientation = StackOrientation.Horizontal, HorizontalOptions=LayoutOptions.End, Children={btnForgotPassword}},                            
                                new Frame{BackgroundColor = Color.Transparent, Padding=new Thickness(0, SizeHelper.MarginBig)},
                                new StackLayout{Orientation=StackOrientation.Vertical, HorizontalOptions=LayoutOptions.FillAndExpand, Children={btnLogin}}
                    }
                }
            };
            // Each control's BindingContext is this page, so the binding reads the page's IsBusy.
            // NotConverter inverts it, disabling the control while busy.
            txtNicknameOrEmail.SetBinding(IsEnabledProperty, nameof(IsBusy), converter: NotConverter);
            txtPassword.SetBinding(IsEnabledProperty, nameof(IsBusy), converter: NotConverter);
            btnForgotPassword.SetBinding(IsEnabledProperty, nameof(IsBusy), converter: NotConverter);
            btnLogin.SetBinding(IsEnabledProperty, nameof(IsBusy), converter: NotConverter);
            btnLoginFacebook.SetBinding(IsEnabledProperty, nameof(IsBusy), converter: NotConverter);
            Prepare();   
        }

        /// <summary>
        /// Focuses the login field every time the page appears, including on return from the
        /// forgotten-password page.
        /// </summary>
        protected override void OnAppearing()
        {
            txtNicknameOrEmail.Focus();
        }


        void OnButtonForgotPasswordClicked(object sender, EventArgs e)
        {
            var forgottenPasswordPage = new ForgottenPasswordPage();
            // PushAsync is not awaited, so the handler returns before navigation finishes.
            Navigation.PushAsync(forgottenPasswordPage);
        }

        async void OnButtonLoginClicked(object sender, EventArgs e)
        {
            try
            {
                Lock();
                // Saved before the attempt, so even a rejected login is offered again on the next
                // LoginPage.
                lastLogin = txtNicknameOrEmail.Text;
				var login = txtNicknameOrEmail.Text;
				var password = txtPassword.Text;
				if (await BranoVikClientController.GetInstance ().CheckAndDoLogin (this, login, password)) {
					NavigationPage.SetHasBackButton (this, false);
					NavigationPage.SetBackButtonTitle (this, "");
					NavigationPage.SetTitleIconImageSource (this, "blanc.png");
					var rootPage = RootPage.createOrGet ();

					// Assigning MainPage replaces the whole navigation stack, so the login page
					// cannot be navigated back to. The menu is rebuilt only after the root page is
					// installed.
					Application.Current.MainPage = rootPage;
					rootPage.rebuildMenu(false);
				} else {
					// Clears only the password; the login text stays so the user can retry.
					txtPassword.ClearValue (Entry.TextProperty);
				}


            }
            catch (PermException){
                 await DisplayAlert("", BranoVikLoc.StorageAccessError, BranoVikLoc.OK);
            }
            catch (BranoVikErrorNoNetwork){
                 await DisplayAlert(BranoVikLoc.NetworkError, BranoVikLoc.NoNetwork, BranoVikLoc.OK);
            }
            catch (Exception e1) {
                BranoVikClientController.DisplayUnknownError(this, e1);
            }
            finally
            {
                Unlock();
            }
        }

        /// <summary>
        /// Does the same as InvitePage.OnButtonFacebookClicked: it opens FacebookConnectPage
        /// modally on the main thread.
        /// </summary>
        private void OnButtonLoginFacebookClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () => await BranovikApp.PushModalAsync(new FacebookConnectPage(), true));
        }
    }
}
