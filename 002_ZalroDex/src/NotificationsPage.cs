/*
 * Lists the invites received from other users as rows with an avatar and a login, loaded through
 * BranoVikClientController.GetInvites. The constructor starts one load with forceRefresh false.
 * Pull-to-refresh and every appearance after the first reload with forceRefresh true. Each load
 * goes through RetrieveData, which wraps the call in Lock and Unlock. The list's IsEnabled follows
 * the opposite of the page's IsBusy. Tapping a row pushes DetailUserPage for the invite's user.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace ZalroDex
{
    /// <summary>
    /// The invites received from other users; a tap opens the inviter's page, where the invite is
    /// accepted, declined or the inviter blocked.
    /// </summary>
    public class NotificationsPage : BusyContentPage
    {
        private ListView lstInvites;
        private Label lblEmpty;
        /// <summary>
        /// Stays false until the first OnAppearing, so that appearance does not reload on top of
        /// the load the constructor already started.
        /// </summary>
        private bool appeared;

        public NotificationsPage() : base(true)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetTitleIconImageSource(this, "blanc.png");
            Title = Translation.BranoVikLoc.Invite.ToUpper();
            BackgroundColor = BranovikColor.GrayLight;

            lstInvites = new ListView
            {
                BindingContext = this,
                BackgroundColor = BranovikColor.GrayLight,
                SeparatorColor = BranovikColor.GrayLight,
                RowHeight = SizeHelper.LineHeight,
                IsPullToRefreshEnabled = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    // The avatar is the row height minus a margin on each side, so it fits the
                    // row's vertical padding. With RetryCount 1 and RetryDelay 250, a failed
                    // download gets one more try after 250 ms.
                    CachedImage avatar = new CachedImage
                    {
                        HeightRequest = SizeHelper.LineHeight - 2 * SizeHelper.Margin,
                        WidthRequest = SizeHelper.LineHeight - 2 * SizeHelper.Margin,
                        DownsampleToViewSize = true,
                        RetryCount = 1,
                        RetryDelay = 250,
                        Transformations = { new CircleTransformation() }
                    };
                    // The path is relative to the row's BranoVikContact, read through its user.
                    avatar.SetBinding(CachedImage.SourceProperty, new Binding("user.bigAvatarUrl", converter: ImageConverter));
                    Label login = new Label { TextColor = BranovikColor.BlueTxt, LineBreakMode = LineBreakMode.TailTruncation, VerticalOptions = LayoutOptions.Center };
                    login.SetBinding(Label.TextProperty, "user.login");
                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            BackgroundColor = Color.White,
                            Padding = new Thickness(SizeHelper.Margin, SizeHelper.Margin / 3),
                            Spacing = SizeHelper.Margin,
                            Children = { avatar, login, new Image { Source = "blue_chevron_right.png", HorizontalOptions = LayoutOptions.EndAndExpand } }
                        }
                    };
                })
            };
            // Clearing the selection at once keeps a tapped row from staying highlighted and lets
            // the same invite be tapped again, since navigation is done in ItemTapped.
            lstInvites.ItemSelected += (sender, e) => ((ListView)sender).SelectedItem = null;
            lstInvites.ItemTapped += OnInviteTapped;
            // The finally clears IsRefreshing even when the load throws; otherwise the pull
            // spinner would stay on.
            lstInvites.Refreshing += (sender, e) => AsyncHelper.execAsync(async page =>
            {
                try
                {
                    await RetrieveData(true);
                }
                finally
                {
                    lstInvites.IsRefreshing = false;
                }
            }, this);
            // The list's BindingContext is the page, so this reads the page's own IsBusy;
            // NotConverter inverts it, so the list is disabled while the page is busy.
            lstInvites.SetBinding(IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, NotConverter));

            lblEmpty = new Label { Text = Translation.BranoVikLoc.ContentNotFound, TextColor = BranovikColor.GrayTxt, HorizontalOptions = LayoutOptions.Center, Margin = SizeHelper.MarginBig, IsVisible = false };

            stckMain = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = BranovikColor.GrayLight,
                Children = { lblEmpty, lstInvites }
            };
            Prepare();

            AsyncHelper.execAsync(async page => await RetrieveData(false), this);
        }

        /// <summary>
        /// Coming back from an inviter's page reloads the list, as the invite may be gone.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The first appearance only follows the constructor's load; later ones, such as coming
            // back from DetailUserPage, reload.
            if (appeared)
                AsyncHelper.execAsync(async page => await RetrieveData(true), this);
            appeared = true;
        }

        private async Task RetrieveData(bool forceRefresh)
        {
            try
            {
                // Unlock in the finally pairs with this call even if GetInvites throws.
                Lock();
                List<BranoVikContact> invites = await BranoVikClientController.GetInstance().GetInvites(this, true, forceRefresh);
                lstInvites.ItemsSource = invites;
                // An empty result shows the not-found label, which sits above the list.
                lblEmpty.IsVisible = invites.Count == 0;
            }
            finally
            {
                Unlock();
            }
        }

        /// <summary>
        /// This is an async void event handler that nothing awaits, so failures are caught here and
        /// shown through DisplayUnknownError.
        /// </summary>
        private async void OnInviteTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Only a BranoVikContact that has a user opens a page; any other tapped item does
                // nothing.
                if (e.Item is BranoVikContact invite && invite.user != null)
                    await Navigation.PushAsync(new DetailUserPage(invite.user));
            }
            catch (Exception ex)
            {
                BranoVikClientController.DisplayUnknownError(this, ex);
            }
        }
    }
}
