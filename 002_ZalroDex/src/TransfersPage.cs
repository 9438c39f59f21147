/*
 * Shows the download queue and the automatic backup's current upload, kept in step with
 * BranoVikTransfer while the page is visible. Nothing is subscribed until finish is called. After
 * that, OnAppearing subscribes and OnDisappearing unsubscribes, and Follow keeps the subscription
 * single. Each report runs Refresh, which snapshots the downloader's queue under its lock. Refresh
 * then edits the observable collection in place rather than replacing it, and updates both headers
 * and the upload view.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ZalroDex
{
    /// <summary>
    /// The transfers in progress: the download queue, each row with its progress, and the
    /// automatic backup's current upload with the number of files still to send.
    /// </summary>
    public class TransfersPage : BusyContentPage
    {
        /// <summary>
        /// This single collection is the list's ItemsSource; Refresh removes and adds items in it,
        /// so rows for nodes still queued are left as they are.
        /// </summary>
        private readonly ObservableCollection<BranoVikNode> downloads = new ObservableCollection<BranoVikNode>();
        private readonly Label lblDownloads;
        private readonly Label lblUploads;
        private readonly BranoVikUploadTaskView uploadView;
        /// <summary>
        /// Set by finish; until then, appearing does not subscribe to transfer reports.
        /// </summary>
        private bool finished;
        /// <summary>
        /// Whether Refresh is currently registered with BranoVikTransfer.
        /// </summary>
        private bool following;

        public TransfersPage() : base(false)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetTitleIconImageSource(this, "blanc.png");
            Title = Translation.BranoVikLoc.Download.ToUpper();
            BackgroundColor = BranovikColor.GrayLight;

            var lstDownloads = new ListView
            {
                ItemsSource = downloads,
                HasUnevenRows = true,
                BackgroundColor = BranovikColor.GrayLight,
                SeparatorColor = BranovikColor.GrayLight,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(() => new BranoVikNodeViewCell(this, BranoVikNodeViewMode.BranoVikNodeDownload))
            };
            lstDownloads.ItemSelected += (sender, e) => ((ListView)sender).SelectedItem = null;

            lblDownloads = NewHeader();
            lblUploads = NewHeader();
            uploadView = new BranoVikUploadTaskView(this) { IsVisible = false };

            stckMain = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = BranovikColor.GrayLight,
                Children = { lblDownloads, lstDownloads, lblUploads, uploadView }
            };
            Prepare();
        }

        private static Label NewHeader()
            => new Label { FontSize = SizeHelper.FontNormal, FontAttributes = FontAttributes.Bold, TextColor = Color.Black, BackgroundColor = BranovikColor.GrayHeader, Padding = new Thickness(SizeHelper.Margin, 7) };

        /// <summary>
        /// Called once the page is pushed: fills the page and follows the transfers while it is
        /// shown.
        /// </summary>
        public void finish()
        {
            finished = true;
            Follow(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Follow(finished);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Follow(false);
        }

        /// <summary>
        /// BranoVikTransfer reports on the main thread every few hundred milliseconds.
        /// </summary>
        private void Follow(bool follow)
        {
            // Asking for the current state again does nothing, so Refresh is never registered
            // twice, and an unsubscribe without a subscription is skipped.
            if (follow == following)
                return;
            following = follow;
            if (follow)
                BranoVikTransfer.GetInstance().OnHasUploadOrDownloadsChanged(Refresh);
            else
                BranoVikTransfer.GetInstance().removeAction(Refresh);
        }

        private void Refresh(bool hasUpOrDl, bool hasUp, bool hasDown)
        {
            BranoVikDownloader downloader = BranoVikDownloader.GetInstance();
            List<BranoVikNode> queue;
            // The copy is taken under loadSaveLock, so the comparison below works on a snapshot
            // rather than on the downloader's list while it may change.
            lock (downloader.loadSaveLock)
            {
                queue = new List<BranoVikNode>(downloader.GetDownloads());
            }
            // The loop runs backwards so that RemoveAt does not shift rows not yet checked.
            // Example: with rows A, B, C and a queue holding only B, i=2 removes C, i=1 keeps B,
            // and i=0 removes A.
            for (int i = downloads.Count - 1; i >= 0; i--)
            {
                if (!queue.Contains(downloads[i]))
                    downloads.RemoveAt(i);
            }
            // New nodes are appended at the end, so existing rows keep their relative order even
            // if the queue order differs.
            foreach (BranoVikNode node in queue)
            {
                if (!downloads.Contains(node))
                    downloads.Add(node);
            }
            lblDownloads.Text = Translation.BranoVikLoc.Download + " (" + downloads.Count + ")";

            BranoVikUploader uploader = BranoVikUploader.GetInstance();
            // When no upload is reported, the view is cleared even if the uploader still holds a
            // CurrentUpload.
            UploadTask current = hasUp ? uploader.CurrentUpload : null;
            lblUploads.Text = Translation.BranoVikLoc.AutoUpload + " (" + ValueConverter.NumFilesToString(uploader.EstimatedUploadCount()) + ")";
            // Assigning only on change keeps the view from rebinding on every report.
            if (uploadView.BindingContext != current)
                uploadView.BindingContext = current;
            uploadView.IsVisible = current != null;
        }
    }
}
