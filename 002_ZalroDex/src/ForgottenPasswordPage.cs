/*
 * Lets the user enter a login or email address and request a password hint. The button handler
 * locks the page, sends the entered text through the client controller and pops back to the
 * previous page only if sending completes without an exception. On a network or other error an
 * alert is shown and the page stays open with the text kept for another try, and Unlock in finally
 * re-enables it in every case.
 */
using System;
using Xamarin.Forms;
using Xamarin.Auth;

namespace ZalroDex
{
    public class ForgottenPasswordPage : BusyContentPage
    {
        private Entry txtNicknameOrEmail;

        private Button btnSendPasswordHint;

        public ForgottenPasswordPage () : base (true)
        {
            NavigationPage.SetHasBackButton (this, true);
			NavigationPage.SetBackButtonTitle (this, "");
			NavigationPage.SetTitleIconImageSource (this, "blanc.png");
			Title = Translation.BranoVikLoc.ForgottenPassword.ToUpper();
			BackgroundColor = BranovikColor.GrayLight;

			// The email keyboard is used even though a login name is accepted too.
			txtNicknameOrEmail = new Entry
			{
                Keyboard = Keyboard.Email,
                BackgroundColor = Color.White,
				Placeholder = Translation.BranoVikLoc.EmailOrLogin,
                HeightRequest = SizeHelper.LineHeightSmall,
                TextColor = Color.Gray
			};
			// The spaces around the label pad the text inside the square-cornered button.
			btnSendPasswordHint = new Button
			{
				CornerRadius = 0,
				Text = "  " + Translation.BranoVikLoc.SendMyPasswordHint + "  ",
				TextColor = Color.White,
				BackgroundColor = BranovikColor.BlueSky
			};
            btnSendPasswordHint.Clicked += OnButtonSendPasswordHintClicked;

            stckMain = new StackLayout 
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
                Padding = SizeHelper.Margin,
            };

            ((StackLayout)stckMain).Children.Add(txtNicknameOrEmail);
            ((StackLayout)stckMain).Children.Add(new Frame { BackgroundColor = Color.Transparent, Padding = new Thickness(0, SizeHelper.MarginBig) });

            ((StackLayout)stckMain).Children.Add(new StackLayout
            {
				Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { btnSendPasswordHint }
            });
            
            Prepare();
        }

		private async void OnButtonSendPasswordHintClicked(object sender, EventArgs e)
        {
            try
			{
                Lock();
                // The text is passed unchanged, so it is null if the field was never typed in.
                await BranoVikClientController.GetInstance().SendPasswordHint(this,txtNicknameOrEmail.Text);
                await Navigation.PopAsync();
			}
            catch (BranoVikErrorNoNetwork)
			{
                BranoVikClientController.DisplayNoNetworkAlert(this);
                return;
			}
            catch (Exception ex)
            {
                BranoVikClientController.DisplayUnknownError(this, ex);
                return;
            }
            finally
            {
				Unlock();
            }
        }
    }
}
