/*
 * Shows details of a file whose download is in progress and offers one action, which cancels it.
 * The constructor fills the size row, bound through NodeSizeConverter, and the created and updated
 * times, converted from Unix timestamps by the inherited UnixTimeStampToDateTime. Cancelling asks
 * a Yes/No question, tells the downloader to cancel, shows a notice and then pops the page.
 */
using System;
using Xamarin.Forms;

namespace ZalroDex
{
    public class DetailDownloadFilePage : DetailPage
    {
        private BranoVikNode node;

        public DetailDownloadFilePage(BranoVikNode node) : base(node.getDisplayImageSrc(), node.name)
        {
            this.node = node;

            DetailAction delAction = addAction("white_delete.png", Translation.BranoVikLoc.CancelDownload);
            delAction.onTap(() => { OnButtonDeleteClicked(); });

            Label sizeLabel = addInfo(Translation.BranoVikLoc.Size);
            sizeLabel.SetBinding(Label.TextProperty, new Binding { Source = this.node, Converter = NodeSizeConverter });

            Label created = addInfo(Translation.BranoVikLoc.Created);
            // ToString uses the current culture's default date and time format.
            created.Text = UnixTimeStampToDateTime(node.creationDate).ToString();

            Label updated = addInfo(Translation.BranoVikLoc.Updated);
            updated.Text = UnixTimeStampToDateTime(node.lastUpdateDate).ToString();
        }

        public async void OnButtonDeleteClicked()
        {
            try
            {
                bool confirm = await DisplayAlert(Translation.BranoVikLoc.Delete + " " + node.name, Translation.BranoVikLoc.WarnCancelDownload, Translation.BranoVikLoc.Yes, Translation.BranoVikLoc.No);
                if (confirm)
                {
                    // CancelDownload is not awaited; the notice is shown as soon as the call
                    // returns.
                    BranoVikDownloader.GetInstance().CancelDownload(node);
                    await DisplayAlert(Translation.BranoVikLoc.OK, Translation.BranoVikLoc.DownloadCanceled, Translation.BranoVikLoc.OK);
                    // The pop waits until the user dismisses the notice, so the page stays open
                    // until OK is tapped.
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

    }
}
