/*
 * Shows details of a remote folder with actions to open it in place and to download it whole. The
 * constructor creates the Owner row first and starts GetNodeOwner without awaiting it, so the
 * remaining rows are added while the contact list loads. GetNodeOwner writes the label in its
 * finally block, which means the label gets the found login, or the empty string, even after an
 * error alert. Opening replaces this page with a node page on the stack. Downloading pops this
 * page and then starts the folder download.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZalroDex
{
    public class DetailFolderPage : DetailPage
    {

        private BranoVikNode node;
        private string ownerName = "";
        /// <summary>
        /// Kept as a field so the owner lookup can update it after the constructor has returned.
        /// </summary>
        private Label ownerLabel;

        /// <summary>
        /// async void lets the constructor start it without waiting. Because no caller can observe
        /// its errors, it catches them itself.
        /// </summary>
        private async void GetNodeOwner()
        {
            try
            {
                List<BranoVikContact> list = await BranoVikClientController.GetInstance().GetContacts(this);
                foreach (BranoVikContact c in list)
                {
                    if (c.user.id == node.ownerId)
                    {
                        ownerName = c.user.login;
                        // The finally block still runs after this return, so the label is set on
                        // the early exit too.
                        return;
                    }
                }
                if (node.ownerId == BranoVikClientController.GetInstance().me.id)
                    ownerName = BranoVikClientController.GetInstance().me.login;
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
                ownerLabel.Text = ownerName;
            }
        }

        /// <summary>
        /// Folders use the fixed folder image rather than one derived from the node.
        /// </summary>
        public DetailFolderPage(BranoVikNode node) : base("folder_fit.png", node.name)
        {
            this.node = node;

            DetailAction openAction = addAction("white_browse.png", Translation.BranoVikLoc.Open);
            openAction.onTap(() => { OnButtonOpenClicked(); });
            DetailAction dlAction = addAction("white_download.png", Translation.BranoVikLoc.Download);
            dlAction.onTap(() => { OnButtonDownloadClicked(); });
            MainImage.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => OnButtonOpenClicked()),
                NumberOfTapsRequired = 1
            });
            // GetNodeOwner fills this label once its network call completes.
            ownerLabel = addInfo(Translation.BranoVikLoc.Owner);
            // Shows the empty initial value until the lookup finishes.
            ownerLabel.Text = ownerName;
            GetNodeOwner();

            Label sizeLabel = addInfo(Translation.BranoVikLoc.Size);
            sizeLabel.SetBinding(Label.TextProperty, new Binding { Source = this.node, Converter = NodeSizeConverter });

            Label created = addInfo(Translation.BranoVikLoc.Created);
            created.Text = UnixTimeStampToDateTime(node.creationDate).ToString();

            Label updated = addInfo(Translation.BranoVikLoc.Updated);
            updated.Text = UnixTimeStampToDateTime(node.lastUpdateDate).ToString();
        }

        public async void OnButtonOpenClicked()
        {
            try
            {
                ContentPage newPage = new BranoVikNodePage(node);
                // Removing this page before the push means Back from the folder view returns to
                // the page that opened these details, not to the details.
                Navigation.RemovePage(this);
                await Navigation.PushAsync(newPage);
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

        public async void OnButtonDownloadClicked()
        {
            try
            {
                string msg = Translation.BranoVikLoc.DoYouWantToDownloadFolder;

                // The cellular warning is appended only when that option is on and the device is
                // not on Wi-Fi; otherwise the plain question is shown.
                if (BranovikApp.options.cellular)
                {
                    NetworkStatus ns = new NetworkStatus();
                    if (!ns.IsConnectedToWifi())
                    {
                        msg += "\n"+ Translation.BranoVikLoc.WarningYouAreUsingCellular;
                    }
                }
                bool confirm = await DisplayAlert(Translation.BranoVikLoc.ConfirmDownload, msg, Translation.BranoVikLoc.OK, Translation.BranoVikLoc.Cancel);
                if (confirm)
                {
                    // The details page closes first, and the download then starts with this page
                    // passed in.
                    await Navigation.PopAsync();
                    await BranoVikDownloader.GetInstance().DownloadFolder(this, node);
                }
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
