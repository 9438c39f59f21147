/*
 * Shows details of a file stored on the device, with open, share and delete actions that work on
 * the local copy. Opening and sharing are delegated to the list cell the page came from and run
 * through AsyncHelper.execAsync. Deleting removes the file through the downloader, calls
 * UpdateTree and pops the page. The navigation bar is set up here with a back button, an empty
 * back title, a title icon and an upper-cased title.
 */
using System;
using Xamarin.Forms;

namespace ZalroDex
{
    public class DetailOfflineFilePage : DetailPage
    {
        private BranoVikNode node;
        private BranoVikNodeViewCell cell;

        public DetailOfflineFilePage(BranoVikNode node, BranoVikNodeViewCell cell) : base(node.getDisplayImageSrc(), node.name)
        {
            this.node = node;
            this.cell = cell;

            NavigationPage.SetHasBackButton(this, true);
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetTitleIconImageSource(this, "blanc.png");
            Title = Translation.BranoVikLoc.Details.ToUpper();

            // On Android the Open action is always offered; on other platforms only openable files
            // get it. The image tap added below opens the file in every case.
            if (Device.RuntimePlatform == Device.Android || node.IsOpenable())
            {
                DetailAction openAction = addAction("white_see.png", Translation.BranoVikLoc.Open);
                openAction.onTap(() => { OnButtonOpenClicked(); });

            }
            DetailAction share = addAction("white_share.png", Translation.BranoVikLoc.Share);
            // The action itself is passed in so sharing can anchor to its on-screen bounds.
            share.onTap(() => { OnButtonShareClicked(share); });
            MainImage.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => OnButtonOpenClicked()),
                NumberOfTapsRequired = 1
            });

            DetailAction delAction = addAction("white_delete.png", Translation.BranoVikLoc.Delete);
            delAction.onTap(() => { OnButtonDeleteClicked(); });

            Label sizeLabel = addInfo(Translation.BranoVikLoc.Size);
            sizeLabel.SetBinding(Label.TextProperty, new Binding { Source = this.node, Converter = NodeSizeConverter });

            Label created = addInfo(Translation.BranoVikLoc.Created);
            created.Text = UnixTimeStampToDateTime(node.creationDate).ToString();

            Label updated = addInfo(Translation.BranoVikLoc.Updated);
            updated.Text = UnixTimeStampToDateTime(node.lastUpdateDate).ToString();
        }

        public async void OnButtonDeleteClicked()
        {
            try {
                bool confirm = await DisplayAlert(Translation.BranoVikLoc.Delete + " " + node.name, Translation.BranoVikLoc.WarnDeleteFile, Translation.BranoVikLoc.OK, Translation.BranoVikLoc.Cancel);
                if (confirm)
                {
                    BranoVikDownloader.GetInstance().DeleteFile(node);
                    // Neither downloader call is awaited; the pop follows as soon as both return.
                    BranoVikDownloader.GetInstance().UpdateTree();
                    await Navigation.PopAsync();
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

        public void OnButtonOpenClicked()
        {
            AsyncHelper.execAsync((async page => { 
                await cell.openNode();
            }), this);
        }

        public void OnButtonShareClicked(DetailAction sender)
        {
            AsyncHelper.execAsync((async page => {
                await cell.LaunchShareFile(sender.ChildBounds());
            }), this);
        }
    }
}
