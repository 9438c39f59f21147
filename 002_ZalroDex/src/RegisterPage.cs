/*
 * Builds a sign-up form whose entries for nickname, password, confirmation, hint and email pass
 * focus from one to the next. Both the email field's Completed event and the register button start
 * registration. Registration trims every field, passes the values to the client controller's
 * CheckAndDoRegister, and on a true result opens the contact invitation page modally. The attempt
 * runs between Lock and Unlock, and each input's IsEnabled is bound to the page's IsBusy through
 * NotConverter. Passing both a login and an email pre-fills them, keeps the nickname disabled and
 * hides the email field.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;
using ZalroDex;

using System.Net.Http;



namespace ZalroDex
{
    /// <summary>
    /// Overrides Lock and Unlock so the tap on the legal text is detached while locked and attached
    /// again afterwards.
    /// </summary>
    public class RegisterPage : BusyContentPage
    {
        /// <summary>
        /// Input fields are read only when registering, where null text becomes an empty string.
        /// </summary>
        Entry txtNickname;
        Entry txtEmail;
        Entry txtPassword;
        Entry txtPassword2;
        Entry txtHint;
        Label lblLegal;

        Button btnRegister;
        Label lblOr;
        Button btnRegisterFacebook;

        /// <summary>
        /// Kept in a field so Unlock can attach this same recognizer again after Lock has cleared
        /// it from the label.
        /// </summary>
        TapGestureRecognizer tapLegal;

        /// <summary>
        /// Pre-filled mode needs both _login and _email to be non-empty; if either is null or
        /// empty, every field starts blank and the Facebook button stays visible.
        /// </summary>
        public RegisterPage(string _login = null, string _email = null) : base(true)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            Xamarin.Forms.NavigationPage.SetTitleIconImageSource(this, "blanc.png");
            // Sets the app-wide mode to subscription as soon as the page is built, before any
            // registration attempt.
            BranovikApp.Instance.mode = BranovikApp.MODE_SUBSCRIBE;
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, true);
            this.Title = Translation.BranoVikLoc.Register.ToUpper();
            this.BackgroundColor = BranovikColor.GrayLight;

            // Label Gesture (Legal)
            tapLegal = new TapGestureRecognizer();
            tapLegal.Tapped += (sender, e) =>
            {

                // Only taps that come from lblLegal open the legal page; it is the only view this
                // recognizer is added to here.
                if (sender == this.lblLegal)
                {
                    OnLegalClicked(sender, e);
                }
            };


            txtNickname = new Entry
            {
                BackgroundColor = Color.White,
                Placeholder = Translation.BranoVikLoc.PlaceholderCreateNickname,
                TextColor = Color.Gray,
                BindingContext = this,
                HeightRequest = SizeHelper.LineHeightSmall
            };

            txtPassword = new Entry
            {
                BackgroundColor = Color.White,
                IsPassword = true,
                Placeholder = Translation.BranoVikLoc.PlaceholderCreatePassword,
                TextColor = Color.Gray,
                BindingContext = this,
                HeightRequest = SizeHelper.LineHeightSmall,
            };

			// Pressing return in each entry moves focus to the next one, in the same order as the
			// layout: nickname, password, confirmation, hint, email.
			txtNickname.Completed += (s, e) =>
			{
				txtPassword.Focus();
			};
			txtPassword2 = new Entry
            {
                BackgroundColor = Color.White,
                IsPassword = true,
                Placeholder = Translation.BranoVikLoc.PlaceholderConfirmPassword,
                TextColor = Color.Gray,
                BindingContext = this,
                HeightRequest = SizeHelper.LineHeightSmall,
            };

			txtPassword.Completed += (s, e) =>
			{
				txtPassword2.Focus();
			};
			txtHint = new Entry
            {
                BackgroundColor = Color.White,
                Placeholder = Translation.BranoVikLoc.PlaceholderPasswordHint,
                TextColor = Color.Gray,
                BindingContext = this,
                HeightRequest = SizeHelper.LineHeightSmall,
            };

			txtPassword2.Completed += (s, e) =>
			{
				txtHint.Focus();
			};
			txtEmail = new Entry
            {
                Keyboard = Keyboard.Email,
                BackgroundColor = Color.White,
                Placeholder = Translation.BranoVikLoc.PlaceholderFillEmail,
                TextColor = Color.Gray,
                BindingContext = this,
                HeightRequest = SizeHelper.LineHeightSmall,
            };

			txtHint.Completed += (s, e) =>
			{
				txtEmail.Focus();
			};
            // The last entry in the chain submits, so pressing return on the email field starts
            // registration just as the button does.
            txtEmail.Completed += OnButtonRegisterClicked;

            // Add a legal Label
            lblLegal = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Translation.BranoVikLoc.RegisterLegalText,
                BackgroundColor = Color.Transparent,
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                FontSize = SizeHelper.FontSmall,
                BindingContext = this,
                LineBreakMode = LineBreakMode.WordWrap
            };

            lblLegal.GestureRecognizers.Add(tapLegal);

            btnRegister = new Button
            {
                BackgroundColor = BranovikColor.BlueSky,
                Text = Translation.BranoVikLoc.Register,
                TextColor = Color.White,
                CornerRadius = 0,
                BindingContext = this
            };

            btnRegister.Clicked += OnButtonRegisterClicked;

            lblOr = new Label
            {
                Text = Translation.BranoVikLoc.Or,
                HorizontalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
                TextColor = Color.Gray,
                MinimumWidthRequest = Xamarin.Forms.Application.Current.MainPage.Width / 2
            };

            btnRegisterFacebook = new Button
            {
                BackgroundColor = BranovikColor.Facebook,
                Text = Translation.BranoVikLoc.RegisterWithFacebook,
                TextColor = Color.White,
                CornerRadius = 0,
                BindingContext = this
            };

            btnRegisterFacebook.Clicked += OnButtonRegisterFacebookClicked;


            if (!string.IsNullOrEmpty(_login) && !string.IsNullOrEmpty(_email))
            {
                txtNickname.Text = _login;
                // The email stays in the hidden entry's Text, so it is still read and sent when
                // registering.
                txtEmail.Text = _email;

                // Set before the IsBusy binding below, which then leaves this field out, so it
                // stays read-only.
                txtNickname.IsEnabled = false;
                txtEmail.IsVisible = false;
                lblOr.IsVisible = false;
                btnRegisterFacebook.IsVisible = false;
            }

            stckMain = new ScrollView
            {
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Padding = SizeHelper.Margin,
                    BackgroundColor = BranovikColor.GrayLight,
                    Children = {
                        txtNickname,
                        txtPassword,
                        txtPassword2,
                        txtHint,
                        txtEmail,
                        new StackLayout
                        {
                            Orientation= StackOrientation.Vertical,
                            HorizontalOptions=LayoutOptions.FillAndExpand,
                            Children= {btnRegister}

                        },
                        new StackLayout{
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.EndAndExpand,
                            Children={
                                lblLegal
                            }
                        }
                    }
                }
            };

            // Multiple binded elements
            if (txtNickname.IsEnabled) txtNickname.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, NotConverter, null, null, null));
            // Every bound control has BindingContext set to this page, so the IsBusy path resolves
            // against the page itself.
            txtEmail.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, NotConverter, null, null, null));
            txtPassword.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, NotConverter, null, null, null));
            txtPassword2.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, NotConverter, null, null, null));
            txtHint.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, NotConverter, null, null, null));
            btnRegister.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, NotConverter, null, null, null));
            btnRegisterFacebook.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, NotConverter, null, null, null));
            lblLegal.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, NotConverter, null, null, null));

            // Runs only after every control, the bindings and stckMain have been set up.
            Prepare();
        }
  

        protected override void OnAppearing()
        {
            // Focuses the first entry each time the page appears, so the user starts at the head
            // of the Completed chain.
            txtNickname.Focus();
        }
        public override void Lock()
        {
            base.Lock();
            // Clearing the recognizers stops taps on the legal text from opening LegalPage while
            // the page is locked.
            lblLegal.GestureRecognizers.Clear();


        }
        public override void Unlock()
        {
            base.Unlock();
            // Each call adds one more copy of tapLegal, so a call to Unlock should come after a
            // Lock that cleared the list.
            lblLegal.GestureRecognizers.Add(tapLegal);


        }



        private void OnLegalClicked(object sender, EventArgs e)
        {
            // The push is not awaited, so the handler returns before navigation finishes.
            this.Navigation.PushAsync(new LegalPage());
        }

        async private void OnButtonRegisterClicked(object sender, EventArgs e)
        {
            try
            {
                Lock();


                // Null text becomes an empty string and anything else is trimmed; for example, "
                // bob " is sent as "bob". Passwords are trimmed too, so leading and trailing
                // spaces are not sent.
                string nickname = this.txtNickname.Text != null ? this.txtNickname.Text.Trim() : "";
                string email = this.txtEmail.Text != null ? this.txtEmail.Text.Trim() : "";
                string pwd = this.txtPassword.Text != null ? this.txtPassword.Text.Trim() : "";
                string pwd2 = this.txtPassword2.Text != null ? this.txtPassword2.Text.Trim() : "";
                string hint = this.txtHint.Text != null ? this.txtHint.Text.Trim() : "";


                BranoVikClientController controller = BranoVikClientController.GetInstance();


                // Error Handling
                // Do all verifications and check if it works or not
                if (await controller.CheckAndDoRegister(this, nickname, email, pwd, pwd2, hint) == true)
                {
                    GoToNextPage();
                }


            }
            catch (BranoVikErrorNoNetwork error)
            {

                // The return still runs the finally block, so Unlock happens on success, on a
                // false result and on every caught error.
                BranoVikClientController.DisplayNoNetworkAlert(this);
                return;

            }
            catch (Exception error)
            {

                // Any other exception raised during registration, including one from the
                // controller, is shown as an unknown error.
                BranoVikClientController.DisplayUnknownError(this, error);
                return;
            }
            finally
            {
                Unlock();
            }


        }

        // page de connection facebook 
        private void OnButtonRegisterFacebookClicked(object sender, EventArgs e)
        {
            // Queues the modal Facebook connection page on the UI thread, and the handler returns
            // at once.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await BranovikApp.PushModalAsync(new FacebookConnectPage());
            });

        }



        // Next Page
        private void GoToNextPage()
        {


            // The modal push is queued on the UI thread rather than awaited here, so GoToNextPage
            // returns straight away to the caller, which then unlocks.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await BranovikApp.PushModalAsync(new InviteContactsPage1());
            });

        }


    }
}
