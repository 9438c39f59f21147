/*
 * Shows a wait screen over the logo with a label, a spinner and a progress bar while a stored
 * account signs in. Login hands DoLogin to AsyncHelper.execAsync along with this page. DoLogin
 * loads the saved account and tries the online check. If the network is unreachable, it falls back
 * to cached user data. It reports the boolean outcome from a finally block. The progress bar
 * follows the client controller's Loading value through a binding, while DoLogin switches the
 * spinner on and off directly.
 */
using System;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;


namespace ZalroDex
{
    /// <summary>
    /// Wait screen shown while the saved account signs in; Login starts the work and the outcome
    /// always reaches BranovikApp.onLoginWaitDone.
    /// </summary>
    public class LoginWaitPage : ContentPage
    {
        Label lblConnect;

        ActivityIndicator actBusy;

        public LoginWaitPage()
        {
            lblConnect = new Label
            {
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
                FontSize = 30,
                Text = Translation.BranoVikLoc.LoggingInProgress,
                HorizontalTextAlignment = TextAlignment.Center,
            };           

            var progressBar = new ProgressBar
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            // The binding context is the shared controller singleton, not the page, so the
            // progress shown is whatever the controller publishes during sign-in.
            progressBar.BindingContext = BranoVikClientController.GetInstance();
            progressBar.SetBinding(ProgressBar.ProgressProperty, new Binding("Loading"));

            actBusy = new ActivityIndicator
            {
                IsRunning = false,
                Color = Color.White,
                Scale = 2,
            };

            var column = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new StackLayout
                    {
                        Spacing = SizeHelper.MarginBig*2,
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Padding = new Thickness(SizeHelper.Margin,0),
                        Children =
                        {
                            lblConnect,
                            actBusy,
                            progressBar,
                        },
                    },
                },
            };
            Content = new BackgroundImage("logo_branovik.png",
                column, SizeHelper.LogoWidth);
        }

        public void Login()
        {
            AsyncHelper.execAsync(async (Page) => 
            { 
                await DoLogin(); 
            }, this);
        }

        public async System.Threading.Tasks.Task DoLogin()
        {
            // This stays false unless the online check succeeds or the offline fallback applies; a
            // missing stored account also leaves it false.
            var result = false;
            try
            {
                actBusy.IsRunning = true;
                var account = await BranovikApp.Instance.LoadAccount();
                if (account != null)
                {
                    try 
                    { 
                        result = await BranoVikClientController.GetInstance().CheckAndDoLogin(this, account.login, account.password);

                        if (!result)
                        {
                            // A rejected login removes the stored credentials so the next start
                            // does not retry them.
                            BranovikApp.Instance.DeleteAccount();
                        }
                    }
                    catch(BranoVikErrorNoNetwork)
                    {
                        // process the case when BranoVik is down
                        if (account.me != null)
                        {
                            // It's enough to enter without further repeated checks
                            BranoVikClientController.GetInstance().me = account.me;
                            BranoVikDownloader.GetInstance().Login();

                            result = true;
                        }
                    }
                    catch(Exception)
                    {
                        // Any other failure, including a PermException from the check, also drops
                        // the stored account before rethrowing. A PermException then reaches the
                        // outer handler, which shows the alert; other exception types leave
                        // DoLogin after the finally block has reported false.
                        BranovikApp.Instance.DeleteAccount();

                        result = false;
                        throw;
                    }
                }
            }
            catch(PermException)
            {
                await DisplayAlert("", Translation.BranoVikLoc.StorageAccessError, Translation.BranoVikLoc.OK);
            }
            finally
            { 
                actBusy.IsRunning = false; 
                // This runs on every path, including rethrown exceptions, so the app always
                // receives an outcome; it is false unless one of the success branches set it.
                BranovikApp.Instance.onLoginWaitDone(result); 
            }
        }
    }
}
