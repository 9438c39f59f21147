/*
 * Shows details of a remote file with a download action, an optional open action, and a share
 * action that appears once the file exists offline. The constructor adds the actions synchronously
 * and subscribes OnChange to the downloader's offline collection. It then fills the owner, size
 * and date rows through AsyncHelper.execAsync once GetNodeOwner has looked up the owner.
 * GetNodeOwner searches the contacts for node.ownerId, falls back to the current user, and leaves
 * ownerName empty if neither matches. The shareOffline field makes OnChange add the share action
 * at most once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZalroDex
{
    public class DetailFilePage : DetailPage
    {

        private BranoVikNode node;
        /// <summary>
        /// The list cell this page was opened from; opening the file is delegated to its openNode.
        /// </summary>
        private BranoVikNodeViewCell cell;
        /// <summary>
        /// Starts empty and stays empty when the owner is neither a contact nor the current user,
        /// in which case the Owner row shows a blank value.
        /// </summary>
        private string ownerName = "";
        private DetailAction actOpen;
        /// <summary>
        /// Null until the file is found offline. OnChange uses it as the flag that the share action
        /// already exists.
        /// </summary>
        private DetailAction shareOffline;
        private DetailAction actDownload;

        /// <summary>
        /// Stops at the first contact whose user id matches. Errors are not caught here and pass to
        /// whatever awaits this method.
        /// </summary>
        private async Task GetNodeOwner()
        {
            List<BranoVikContact> list = await BranoVikClientController.GetInstance().GetContacts(this);
            foreach (BranoVikContact c in list)
            {
                if (c.user.id == node.ownerId)
                {
                    ownerName = c.user.login;
                    return;
                }
            }
            // The current user is checked only after the loop finds no matching contact.
            if (node.ownerId == BranoVikClientController.GetInstance().me.id)
                ownerName = BranoVikClientController.GetInstance().me.login;
        }

        public DetailFilePage(BranoVikNode node, BranoVikNodeViewCell cell) : base(node.getDisplayImageSrc(), node.name)
        {
            this.node = node;
            this.cell = cell;

            actDownload = addAction("white_download.png", Translation.BranoVikLoc.Download);
            actDownload.onTap(() => { OnButtonDownloadClicked(); });

            // The open action and the image tap are added only for openable files, while the
            // download action is added for every file.
            if (node.IsOpenable())
            {
                actOpen = addAction("white_see.png", Translation.BranoVikLoc.Open);
                actOpen.onTap(() => { OnButtonOpenClicked(); });
                MainImage.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(() => OnButtonOpenClicked()),
                    NumberOfTapsRequired = 1
                });
            }

                // Subscribing to the offline collection lets the Share action appear as soon as a
                // download finishes while the page is shown; it is left when the page disappears
                // and taken again, with a fresh check, when it appears.
                BranoVikDownloader.GetInstance().GetOfflineFiles().CollectionChanged += OnChange;
                Disappearing += (sender, e) => BranoVikDownloader.GetInstance().GetOfflineFiles().CollectionChanged -= OnChange;
                Appearing += (sender, e) =>
                {
                    // Removing the handler before adding it means a repeated Appearing does not
                    // leave two subscriptions.
                    BranoVikDownloader.GetInstance().GetOfflineFiles().CollectionChanged -= OnChange;
                    BranoVikDownloader.GetInstance().GetOfflineFiles().CollectionChanged += OnChange;
                    OnChange(null, null);
                };
            // This first check makes Share show immediately for a file that is already offline.
            // OnChange ignores its arguments, so passing null is fine.
            OnChange(null, null);

            // The rows are added only after the owner lookup completes, so Owner, Size, Created
            // and Updated appear together.
            AsyncHelper.execAsync((async Page => {
                await GetNodeOwner();
                Label ownerLabel = addInfo(Translation.BranoVikLoc.Owner);
                ownerLabel.Text = ownerName;

                Label sizeLabel = addInfo(Translation.BranoVikLoc.Size);
                sizeLabel.SetBinding(Label.TextProperty, new Binding { Source = this.node, Converter = NodeSizeConverter });

                Label created = addInfo(Translation.BranoVikLoc.Created);
                created.Text = UnixTimeStampToDateTime(node.creationDate).ToString();

                Label updated = addInfo(Translation.BranoVikLoc.Updated);
                updated.Text = UnixTimeStampToDateTime(node.lastUpdateDate).ToString();
            }),this);
        }

        public void OnButtonOpenClicked()
        {
            AsyncHelper.execAsync((async page => {
                await cell.openNode();
            }), this);
        }

        public async void OnButtonDownloadClicked()
        {
            try
            {
                // A file that needs a preview but has none is not downloaded; the user sees an
                // error and nothing is requested.
                if (node.NeedsPreview() && !node.hasPreview())
                {
                    await DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.NoAvailablePreview, Translation.BranoVikLoc.OK);
                    return;
                }

                await BranoVikDownloader.GetInstance().DownloadFile(this, node);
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

        public void OnChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Looks up the node by id in the offline set instead of reading the event arguments,
            // so every collection change, and the null calls, give the same result.
            BranoVikNode offlineNode = BranoVikDownloader.GetInstance().GetOfflineFile(node.id);
            if (offlineNode != null && shareOffline == null)
            {
                shareOffline = addAction("white_share.png", Translation.BranoVikLoc.Share);
                // The handler captures the offlineNode found by the check that created the action.
                // It builds a separate cell in offline mode to reuse that cell's share logic,
                // anchored at the action's bounds.
                shareOffline.onTap(async () => {

                    BranoVikNodeViewCell nodeViewCell = new BranoVikNodeViewCell(this, BranoVikNodeViewMode.BranoVikNodeOffline);
                    nodeViewCell.BindingContext = offlineNode;
                    await nodeViewCell.LaunchShareFile(shareOffline.ChildBounds());
                });
            }
        }
    }
}
