/*
 * Builds the invite screen, which offers two ways to invite someone. A search sends an in-app
 * invitation to one user, and a personal link can be copied or sent by SMS or email. The search
 * handler locks the page and looks up a single user from the lower-cased text. It refuses the
 * current user and anyone already in contacts, asks the controller to invite, and reports each
 * outcome in an alert. The SMS and email handlers build a URI around GetMessageBody and pass it to
 * the platform launcher on the main thread. The file also holds an empty Image subclass and a page
 * that shows either the terms or the legal notice in a web view.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Auth;
using Translation;
using Newtonsoft.Json;

namespace ZalroDex
{
    public class InvitePage : BusyContentPage
    {
        Label lblInviteFromLogin;
        SearchBar searchBar;
        Label lblOr;
        Label lblShareMessage1;


        public InvitePage() : base(true)
        {
            // Sets the app-wide mode while this page is built, so shared code reading
            // BranovikApp.Instance.mode sees MODE_POST.
            BranovikApp.Instance.mode = BranovikApp.MODE_POST;
            Title = BranoVikLoc.InviteFriends.ToUpper();
            NavigationPage.SetBackButtonTitle(this, "");

            NavigationPage.SetTitleIconImageSource(this, "blanc.png");

            BackgroundColor = BranovikColor.GrayLight;

			lblInviteFromLogin = new Label {HorizontalTextAlignment = TextAlignment.Center, Text = BranoVikLoc.InviteFromLogin, LineBreakMode = LineBreakMode.WordWrap, TextColor = BranovikColor.GrayTxt, FontSize = SizeHelper.FontEnormous};
            searchBar = new SearchBar { Placeholder = BranoVikLoc.PlaceholderSearchPeople, BackgroundColor = Color.White, BindingContext = this };
            searchBar.SearchButtonPressed += OnSearchBarButtonPressed;
            searchBar.HeightRequest = SizeHelper.LineHeight;
            lblOr = new Label { HorizontalTextAlignment = TextAlignment.Center, Text = BranoVikLoc.Or, LineBreakMode = LineBreakMode.WordWrap, TextColor = BranovikColor.GrayTxt, FontSize = SizeHelper.FontEnormous};
            lblShareMessage1 = new Label { HorizontalTextAlignment = TextAlignment.Center, Text = BranoVikLoc.ReferralMessage1, LineBreakMode = LineBreakMode.WordWrap, TextColor = BranovikColor.GrayTxt, FontSize = SizeHelper.FontEnormous};
            // Needs a logged-in user: me and its login must be set, or EscapeDataString throws on
            // a null login. Escaping keeps the login in one path segment, so a login of "a b/c"
            // becomes "a%20b%2Fc".
            var url = "https://invite.example/u/" + Uri.EscapeDataString(BranoVikClientController.GetInstance().me.login);
            // The blue box around the link text is the tap target for copying.
            var stckQR = new StackLayout { Padding = new Thickness(SizeHelper.MarginSmall, 0),
                Children = {
                    new StackLayout { Padding=5, BackgroundColor = BranovikColor.BlueSky,Children = {
                             new Label { HorizontalTextAlignment = TextAlignment.Center, Text = url, TextColor = Color.White}
                        }
                    }
                }
            };
            // A single tap asks for confirmation first. Only a Yes puts the text on the clipboard,
            // and that text is the same escaped link shown on screen.
            stckQR.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(async () =>
            {
                bool confirm = await DisplayAlert("", BranoVikLoc.DoYouWantToCopyTxt, BranoVikLoc.Yes, BranoVikLoc.No);
                if (confirm)
                {
                    Plugin.Clipboard.CrossClipboard.Current.SetText(url);
                }
            }), NumberOfTapsRequired = 1 });

            // The SMS and Email actions only forward their taps to the public handlers below.
            var btnSMS = new DetailAction("white_bubble.png", "SMS", Color.White) { Spacing=SizeHelper.MarginSmall, BackgroundColor = BranovikColor.BlueSky };
            btnSMS.onTap(() => {
                OnButtonSendSMSClicked();
            });
            var btnEmail = new DetailAction("white_mail.png", "Email", Color.White) { Spacing = SizeHelper.MarginSmall, BackgroundColor = BranovikColor.BlueSky };
            btnEmail.onTap(() => {
                OnButtonSendEmailClicked();
            });
            // One row, fixed at 90 units high, and two equal star columns, so SMS and Email each
            // take half the width with a 1-unit gap between them.
            var grdInviteActions = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ColumnSpacing = 1,
                RowDefinitions =
                    {
                      new RowDefinition { Height = new GridLength(90, GridUnitType.Absolute)}
                    },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
            };
            grdInviteActions.Children.Add (btnSMS,0,0);
            grdInviteActions.Children.Add (btnEmail,1,0);

            // The layout goes into stckMain rather than Content. Prepare() is called afterwards
            // and puts it on screen.
            stckMain = new ScrollView
            {
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.Transparent,
                    Padding = SizeHelper.Margin,
                    Children = {
                            lblInviteFromLogin,
                            searchBar,
                            new StackLayout { HorizontalOptions=LayoutOptions.Center, VerticalOptions=LayoutOptions.FillAndExpand, BackgroundColor = Color.Transparent, Padding = SizeHelper.MarginBig, Children = {lblOr}},
                            lblShareMessage1,
                            stckQR,
                            grdInviteActions                        
                    }
                }
            };
            Prepare();
            // Set after Prepare(), which makes absLayout the page content.
            absLayout.BackgroundColor = Color.Transparent;
        }

        /// <summary>
        /// This is an async void event handler, so nothing can catch its exceptions for it. The try
        /// block handles every failure here, and finally unlocks the page.
        /// </summary>
        async void OnSearchBarButtonPressed(object sender, EventArgs args)
        {
            try
            {
                // Locks the page before the first await. The early returns below still pass
                // through finally, so Unlock always runs.
                Lock();
                var search = (SearchBar)sender;
                // Lower-cased before searching. Text is null on a bar never typed in, which
                // searches for "".
                var searchString = (search.Text ?? "").ToLower();
                // SearchUsers yields at most one user; null means no match and leads to the
                // UserNotFound alert.
                BranoVikContactUser user = await BranoVikClientController.GetInstance().SearchUsers(this, searchString);

                if (user != null)
                {
                    // Matching ids stops the user from inviting themselves before any contacts
                    // request is made.
                    if (user.id == BranoVikClientController.GetInstance().me.id)
                    {
                        await DisplayAlert("", BranoVikLoc.ThisIsYourself, BranoVikLoc.OK);
                        return;
                    }
                    else
                    {
                        // Fetches the full contact list and scans it for the found user's id,
                        // stopping at the first match.
                        var contacts = await BranoVikClientController.GetInstance().GetContacts(this, false);
                        foreach(var contact in contacts)
                        {
                            if (user.id == contact.user.id)
                            {
                                await DisplayAlert("", BranoVikLoc.UserAlreadyInContacts, BranoVikLoc.OK);
                                return;
                            }
                        }
                        // If InviteUser returns false, this handler shows no alert; the page is
                        // simply unlocked.
                        var isSended = await BranoVikClientController.GetInstance().InviteUser(this, user);
                        if (isSended)
                        {
                            await DisplayAlert("", BranoVikLoc.InviteSent, BranoVikLoc.OK);
                        }
                    }
                }
                else
                {
                    await DisplayAlert("", BranoVikLoc.UserNotFound, BranoVikLoc.OK);
                }
            }
            catch (BranoVikErrorNoNetwork)
            {
                BranoVikClientController.DisplayNoNetworkAlert(this, false);
            }
            catch (Exception ex)
            {
                BranoVikClientController.DisplayUnknownError(this, ex);
            }
            finally
            {
                Unlock();
            }

        }

        /// <summary>
        /// Used only as the email subject.
        /// </summary>
        string GetMessageTitle()
        {
            return "BranoVik";
        }
        /// <summary>
        /// Worked example of the double escaping: a login "a b" sits in the body as "a%20b". The
        /// second escape turns that into "a%2520b" in the URI, and the receiving app decodes it
        /// once, back to "a%20b".
        /// </summary>
        string GetMessageBody()
        {
            // The login is escaped as in the copied link; the callers escape the whole body
            // once more for the URI.
            return BranoVikLoc.MessageSMS + " https://invite.example/u/" + Uri.EscapeDataString(BranoVikClientController.GetInstance().me.login);
        }

        /// <summary>
        /// Queues the launch on the main thread and returns before the messaging app opens. The
        /// result of TryOpenAsync is not checked.
        /// </summary>
        public void OnButtonSendSMSClicked()
        {
            Device.BeginInvokeOnMainThread(async () => {
                // The two branches differ only in the separator before body. Neither names a
                // recipient, so the user picks one in the messaging app.
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                {
                    await Launcher.TryOpenAsync(new Uri("sms:?body=" + Uri.EscapeDataString(GetMessageBody())));
                }
                else {
                    await Launcher.TryOpenAsync(new Uri("sms:&body=" + Uri.EscapeDataString(GetMessageBody())));
                }
              });
        }

        public void OnButtonSendEmailClicked()
        {
            Device.BeginInvokeOnMainThread(async () => {
                // Subject and body are escaped separately, so an & or = inside either one cannot
                // split the mailto query.
                await Launcher.TryOpenAsync(new Uri("mailto:?subject=" + Uri.EscapeDataString(GetMessageTitle()) + "&body=" + Uri.EscapeDataString(GetMessageBody())));
            });
        }
        /// <summary>
        /// Opens FacebookConnectPage modally from the main thread; the true argument is passed
        /// through to BranovikApp.PushModalAsync.
        /// </summary>
        public void OnButtonFacebookClicked()
        {
            Device.BeginInvokeOnMainThread(async () => await BranovikApp.PushModalAsync(new FacebookConnectPage(), true));
        }
    }


    /// <summary>
    /// Adds no members, so it behaves exactly like Image.
    /// </summary>
    public class LSImage : Image
    {
        public LSImage()
        {

        }
    }
    public class LegalPage : ContentPage
    {
        /// <summary>
        /// With true the page shows the terms URL, otherwise the legal notice URL.
        /// </summary>
        public LegalPage(bool termAndCondition=false)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetTitleIconImageSource (this, "blanc.png");
            Title = BranoVikLoc.LegalStuff.ToUpper();

            // The two branches differ only in the source URL; either way the page content is a
            // single web view.
            if (termAndCondition){
                WebView termsWebView = new BranovikWebView
                {
                    Source = BranoVikLoc.URL_TERMS
                };
                Content = termsWebView;

            } else {
                WebView legalWebView = new BranovikWebView
                {
                    Source = BranoVikLoc.URL_LEGAL
                };
                Content = legalWebView;
            }

        }
    }


}
