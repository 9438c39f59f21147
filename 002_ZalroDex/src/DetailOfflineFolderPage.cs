/*
 * Shows details of a folder stored on the device, with a delete action and, when the folder has
 * children, an open action. Opening replaces this page on the stack with an OnThisDevicePage for
 * the folder. Deleting asks for confirmation, deletes the folder through the downloader, calls
 * UpdateTree and pops the page.
 */
using System;
using Xamarin.Forms;

namespace ZalroDex
{
    public class DetailOfflineFolderPage : DetailPage
    {

        private BranoVikNode node;

        public DetailOfflineFolderPage(BranoVikNode node) : base(node.getDisplayImageSrc(), node.name)
        {
            this.node = node;

            // A folder whose child list is null or empty gets neither the Open action nor the
            // image tap, so an empty local folder cannot be opened from here.
            if (node.nodes !=null && node.nodes.Count > 0)
            {
                DetailAction openAction = addAction("white_browse.png", Translation.BranoVikLoc.Open);
                openAction.onTap(() => { OnButtonOpenClicked(); });
                MainImage.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() => OnButtonOpenClicked()),
                    NumberOfTapsRequired = 1
                });
            }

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
            try
            {
                bool confirm = await DisplayAlert(Translation.BranoVikLoc.Delete + " " + node.name, Translation.BranoVikLoc.WarnDeleteFolder, Translation.BranoVikLoc.OK, Translation.BranoVikLoc.Cancel);
                if (confirm)
                {
                    // DeleteFolder and UpdateTree are not awaited; the pop follows as soon as they
                    // return.
                    BranoVikDownloader.GetInstance().DeleteFolder(node);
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

        public async void OnButtonOpenClicked()
        {
            try
            {
                ContentPage newPage = new OnThisDevicePage(node);
                // Removing this page first means Back from the folder view skips these details.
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
    }
}
