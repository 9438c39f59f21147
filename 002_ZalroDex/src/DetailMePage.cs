/*
 * Shows the signed-in user's own profile with settings and browse actions, storage figures and
 * pull-to-refresh. The constructor builds every row once from the given user. A refresh does not
 * update those rows: it reloads the user through the client controller and swaps in a new page
 * built from it. IsBusy guards the refresh and is bound two-way to the pull layout's refreshing
 * flag, so the spinner and the command share one busy state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Refractored.XamForms.PullToRefresh;
using Xamarin.Forms;

namespace ZalroDex
{
    public class DetailMePage : DetailPage
    {

        /// <summary>
        /// Reassigned during a refresh just before it is passed to the replacement page.
        /// </summary>
        private BranoVikUser me;


        public DetailMePage(BranoVikUser me) : base( me.bigAvatarUrl, me.login)
        {
            this.me = me;
            DetailAction myProfile = addAction("white_gear.png", Translation.BranoVikLoc.Settings);
            myProfile.onTap(() => { OnButtonMyProfileClicked(); });
            // Browsing needs a root node that holds at least one file.
            if (this.me.node != null && this.me.node.nbFiles > 0)
            {
                DetailAction browse = addAction("white_browse.png", Translation.BranoVikLoc.Browse);
                browse.onTap(() => { OnButtonBrowse(); });
            }
            Label offer = addInfo(Translation.BranoVikLoc.Offer);
            offer.Text = this.me.offerName();
            offer.FontAttributes = FontAttributes.Bold;

            IFileStorage fileStorage = DependencyService.Get<IFileStorage>();
                // The storage rows appear only when the user has a root node and a positive quota.
                // The StorageAvailable row is a header without a value.
                if (this.me.node != null && this.me.maxStorage > 0)
                {
                    addInfo(Translation.BranoVikLoc.StorageAvailable);
                    Label leftDevice = addInfo("\t\t" + Translation.BranoVikLoc.LeftOnDevice);
                    // Device free space comes from the platform IFileStorage service and is cast
                    // to long for formatting.
                    leftDevice.Text = ValueConverter.SizeToString((long)fileStorage.GetStorageFreeSpace());
                    Label leftBranovik = addInfo("\t\t" + Translation.BranoVikLoc.LeftOnBranovik);
                    // maxStorage is treated as gigabytes. The cast to long happens before the
                    // multiplications, so the product of 1024³ is computed in long arithmetic; the
                    // root node's size is then subtracted. For example, a quota of 2 gives
                    // 2,147,483,648 bytes.
                    long leftSpace = (long)this.me.maxStorage * 1024 * 1024 * 1024 - this.me.node.size;
                    // Math.Max clamps the result to zero when usage exceeds the quota. For
                    // example, 2,147,483,648 minus 3,000,000,000 bytes used is −852,516,352, which
                    // is shown as 0.
                    leftBranovik.Text = ValueConverter.SizeToString(Math.Max(0, leftSpace));
                }
            if (this.me.name != null && !this.me.name.Equals(""))
            {
                Label nameLabel = addInfo(Translation.BranoVikLoc.Name);
                nameLabel.Text = this.me.name;
            }
            if (this.me.birthDate != null && !this.me.birthDate.Equals(""))
            {
                Label birthLabel = addInfo(Translation.BranoVikLoc.BirthDate);
                birthLabel.Text = this.me.birthDate;
            }
            Label descLabel = addInfo(Translation.BranoVikLoc.Description);
            DetailContent.Padding = new Thickness(20, 0, 15, 0);
            DetailContent.Children.Add(new Label { TextColor = BranovikColor.GrayTxt, FontSize = SizeHelper.FontBig, Text = this.me.description });


            pullable.IsPullToRefreshEnabled = true;
            // TwoWay lets the layout set IsBusy when the user pulls, and lets the command clear
            // it, which ends the spinner.
            pullable.SetBinding<DetailMePage>(PullToRefreshLayout.IsRefreshingProperty, vm => vm.IsBusy, BindingMode.TwoWay);
            pullable.BindingContext = this;
            pullable.RefreshCommand = new Command(async () => await ExecuteRefreshCommand());
        }

        private async Task ExecuteRefreshCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                await BranoVikClientController.GetInstance().RefreshMe();
                me = BranoVikClientController.GetInstance().me;
                // The labels are built in the constructor, so a page built from the refreshed
                // user takes this one's place.
                Navigation.InsertPageBefore(new DetailMePage(me), this);
                // Pops without animation, so the new page inserted below appears in place of this
                // one.
                await Navigation.PopAsync(false);
            }
            catch (BranoVikErrorNoNetwork)
            {
                BranoVikClientController.DisplayNoNetworkAlert(this);
            }
            catch (Exception x)
            {
                BranoVikClientController.DisplayUnknownError(this, x);
            }
            finally
            {
                // Cleared in finally so the spinner stops even after an error.
                IsBusy = false;
            }
        }

        public async void OnButtonMyProfileClicked()
        {
            try
            {
                await this.Navigation.PushAsync(new SettingsPage());
            }
            catch (BranoVikErrorNoNetwork)
            {
                BranoVikClientController.DisplayNoNetworkAlert(this);
            }
            catch (Exception x)
            {
                BranoVikClientController.DisplayUnknownError(this, x);
            }
        }

        public async void OnButtonBrowse()
        {
            try {
                // Opens the user's own root node directly, without fetching it again.
                await this.Navigation.PushAsync(new BranoVikNodePage(me.node));
            }
            catch (BranoVikErrorNoNetwork)
            {
                BranoVikClientController.DisplayNoNetworkAlert(this);
            }
            catch (Exception x)
            {
                BranoVikClientController.DisplayUnknownError(this, x);
            }
        }
    }
}
