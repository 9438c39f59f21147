/*
 * Builds a recycled list row for a BranoVikNode and turns taps on it into navigation, previews or
 * playback. The constructor lays out the icon, name, type, size and info button, and uses a
 * separate layout with a progress bar in download mode. OnBindingContextChanged keeps the node
 * field and its colour and size bindings in step with the row's data. A tap sends files to
 * OpenDetailPage and everything else to openNode, which calls doOpenNode; both lock the hosting
 * page while they work. The online audio and video launchers store album art and the video cover
 * on the node, and the offline launchers read those same properties back.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using ZalroDex.Droid;
using FFImageLoading.Forms;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace ZalroDex
{
    /// <summary>
    /// Each instance keeps the page and mode it was built with for its whole life, while node
    /// changes whenever the binding context changes.
    /// </summary>
    public class BranoVikNodeViewCell : ViewCell
    {
        protected static readonly IValueConverter NotConverter = new BooleanNegationConverter();
        

        /// <summary>
        /// Only the exact string "file" maps to the localised file label; every other value, null
        /// included, shows the folder label. The converters are static, so a single instance is
        /// shared by every cell.
        /// </summary>
        protected static readonly IValueConverter TypeConverter = ValueConverter.OneWay<string, string>((type) =>
        {
            return (type == "file") ? Translation.BranoVikLoc.file : Translation.BranoVikLoc.folder;
        });
        protected static readonly IValueConverter ImageConverter = new ImageCacheConverter();
        protected static readonly IValueConverter SizeConverter = ValueConverter.OneWay<long, string>(ValueConverter.SizeToString);
        protected static readonly IValueConverter NumFilesConverter = ValueConverter.OneWay<int, string>(ValueConverter.NumFilesToString);
        /// <summary>
        /// Formats the bound Progress value for the label beside the progress bar in download mode.
        /// </summary>
        protected static readonly IValueConverter PercentConverter = ValueConverter.OneWay<double, string>(ValueConverter.PercentToString);
        /// <summary>
        /// NodeSizeConverter and NodeColorConverter receive the whole node as their input, because
        /// the bindings that use them set Source to the node and give no Path.
        /// </summary>
        protected static readonly IValueConverter NodeSizeConverter = new NodeToSizeConverter();
        protected static readonly IValueConverter NodeColorConverter = new NodeToColorConverter();

        private CachedImage imgPreview;
        private Label nameLabel;
        private Label typeLabel;
        private Label sizeLabel;
        private Button btnNodeInfo;
        private ProgressBar progressBar;
        private Label lblProgress;


        /// <summary>
        /// Hosting page. It provides Lock and Unlock around actions, the navigation stack that
        /// detail and preview pages are pushed onto, and the target for most alerts.
        /// </summary>
        private readonly BusyContentPage page;
        /// <summary>
        /// Node that taps and buttons act on. It is set in OnBindingContextChanged and replaced by
        /// the server copy in OpenDetailPage whenever the mode is not offline.
        /// </summary>
        private BranoVikNode node;
        /// <summary>
        /// Fixed at construction. It selects the layout, whether the info button is bound to size,
        /// and which pages and launchers a tap can reach.
        /// </summary>
        private BranoVikNodeViewMode mode;
        /// <summary>
        /// True only while an openNode call is in progress.
        /// </summary>
        private bool isActionLocked;

        /// <summary>
        /// Rebinds the text colour and size text to the new node. The name, type, icon and progress
        /// bindings from the constructor use paths, so they follow the binding context without any
        /// help from here.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();

                // The binding context can be any object while cells are recycled. Colour and size
                // are only rebound when it really is a BranoVikNode. Otherwise the previous node and
                // its bindings stay in place.
                if (BindingContext != null && (BindingContext as BranoVikNode) != null)
                {
                    node = (BindingContext as BranoVikNode);

                    if (nameLabel != null)
                    {
                        // SetBinding replaces any earlier binding on the same property, so a
                        // recycled cell stops following the node it showed before.
                        nameLabel.SetBinding(Label.TextColorProperty, new Binding
                        {
                            Source = node,
                            Converter = NodeColorConverter,
                        });
                    }                   

                    if (sizeLabel != null)
                    {
                        sizeLabel.SetBinding(Label.TextProperty, new Binding
                        {
                            Source = node,
                            Converter = NodeSizeConverter,
                        });
                    }
                }
            }
            catch (BranoVikErrorNoNetwork)
            {
                // A missing network gets its own alert and every other exception a generic one,
                // both with a null page. Neither is rethrown out of this framework callback.
                BranoVikClientController.DisplayNoNetworkAlert(null);
            }
            catch (Exception e)
            {
                BranoVikClientController.DisplayUnknownError(null, e);
            }
        }

        

        /// <summary>
        /// Builds the whole view tree once. Later data changes reach it only through bindings.
        /// </summary>
        public BranoVikNodeViewCell(BusyContentPage page, BranoVikNodeViewMode mode)
        {
            this.page = page;
            this.mode = mode;
            this.Height = SizeHelper.LineHeight; // cell height
            // Failed loads retry three times 500 ms apart, cached images are kept for 300 days,
            // and images are decoded at the view's size rather than at full resolution.
            this.imgPreview = new CachedImage { DownsampleToViewSize = true, RetryCount = 3, RetryDelay = 500, CacheDuration = TimeSpan.FromDays(300), BitmapOptimizations = true, IsOpaque = true };
            // The image plus its wrapper's Margin padding on each side adds up to LineHeight. For
            // example, a LineHeight of 60 and a Margin of 5 give a 50 by 50 image.
            this.imgPreview.HeightRequest = SizeHelper.LineHeight - 2 * SizeHelper.Margin;
            this.imgPreview.WidthRequest = SizeHelper.LineHeight - 2 * SizeHelper.Margin;

            // Path bindings resolve against the cell's BindingContext, so these follow whatever
            // item is bound, including after the cell is recycled.
            imgPreview.SetBinding(CachedImage.SourceProperty, new Binding { Path = "icon", Converter = ImageConverter });

            this.nameLabel = new Label();
            this.nameLabel.LineBreakMode = LineBreakMode.TailTruncation;
            this.nameLabel.SetBinding(Label.TextProperty, "name");
            // The node field is set only once a BranoVikNode binding context arrives. While it is
            // still null here, these two bindings are left to OnBindingContextChanged.
            if (node != null)
            {
                nameLabel.SetBinding(Label.TextColorProperty, new Binding
                {
                    Source = node,
                    Converter = NodeColorConverter,
                });
            }

            this.typeLabel = new Label();
            typeLabel.FontSize = SizeHelper.FontSmall;
            typeLabel.SetBinding(Label.TextProperty, new Binding { Path = "type", Converter = TypeConverter });
            typeLabel.TextColor = BranovikColor.GrayTxtSmall;

            this.sizeLabel = new Label();
            sizeLabel.FontSize = SizeHelper.FontSmall;
            if (node != null)
            {
                sizeLabel.SetBinding(Label.TextProperty, new Binding
                {
                    Source = node,
                    Converter = NodeSizeConverter,
                });
            }
            sizeLabel.TextColor = BranovikColor.GrayTxtSmall;

            btnNodeInfo = new Button();
            btnNodeInfo.ImageSource = "blue_info.png";
            btnNodeInfo.VerticalOptions = LayoutOptions.FillAndExpand;
            btnNodeInfo.HorizontalOptions = LayoutOptions.CenterAndExpand;
            btnNodeInfo.BackgroundColor = Color.Transparent;
            btnNodeInfo.Clicked += OnNodeInfoButtonClicked;
            // In offline mode the button keeps its default enabled and visible state. In the other
            // modes both properties follow size through MoreThanZeroConverter, so the button is
            // disabled and hidden together whenever that converter returns false.
            if (mode != BranoVikNodeViewMode.BranoVikNodeOffline)
            {
                btnNodeInfo.SetBinding(Button.IsEnabledProperty, new Binding { Path = "size", Converter = new MoreThanZeroConverter() });
                btnNodeInfo.SetBinding(Button.IsVisibleProperty, new Binding { Path = "size", Converter = new MoreThanZeroConverter() });
            }

            progressBar = new ProgressBar();
            // Progress is read from the bound item. The bar and its percent label are placed in
            // the layout only in download mode, so in the other modes these bindings show nothing.
            progressBar.SetBinding(ProgressBar.ProgressProperty, new Binding {Path = "Progress" });

            progressBar.HorizontalOptions = LayoutOptions.FillAndExpand;
            progressBar.VerticalOptions = LayoutOptions.CenterAndExpand;

            lblProgress = new Label();
            lblProgress.SetBinding(Label.TextProperty, new Binding { Path = "Progress", Converter = PercentConverter });
            lblProgress.FontSize = SizeHelper.FontSmall;

            StackLayout stkNodeInfo = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {                   
                    btnNodeInfo,                    
                },
            };
            // The info group's visibility follows type through IsFolderConvertor. Only the
            // non-download layout uses this group; the download layout wraps the button in a new
            // StackLayout without this binding.
            stkNodeInfo.SetBinding(StackLayout.IsVisibleProperty, new Binding { Path = "type", Converter = new IsFolderConvertor()});

            StackLayout root = null;
            // In download mode the name column fills the width, and the type line also carries the
            // progress bar and the percent label.
            if(mode != BranoVikNodeViewMode.BranoVikNodeDownload)
            {
                root = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new StackLayout {
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalOptions = LayoutOptions.Center,
                            Orientation = StackOrientation.Horizontal,
                            Padding = SizeHelper.Margin,
                            Children = { imgPreview },

                        },
                        new StackLayout
                        {
                            VerticalOptions = LayoutOptions.Center,
                            Spacing = 0,
                            Children =
                            {
                                nameLabel,
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                {
                                    typeLabel,
                                    sizeLabel,
                                },
                                },
                            }
                        },
                        stkNodeInfo,
                    },
                };
            }
            else 
            {
                root = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.White,
                    Children =
                    {
                        new StackLayout {
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalOptions = LayoutOptions.Center,
                            Orientation = StackOrientation.Horizontal,
                            Padding = SizeHelper.Margin,
                            Children = { imgPreview },
                        },
                        new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            Spacing = 0,
                            Children =
                            {
                                nameLabel,
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Children =
                                    {
                                        typeLabel,
                                        sizeLabel,
                                        progressBar,
                                        lblProgress,
                                    },
                                },
                            }
                        },
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.EndAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                btnNodeInfo,
                            },

                        },
                    },
                };
            }

            // Both layouts end up with a white background; the download layout already sets it in
            // its initializer.
            root.BackgroundColor = Color.White;

            View = root;
        }

        /// <summary>
        /// Ignores clicks from anything other than a Button and does nothing while node is still
        /// null. Errors from OpenDetailPage, including a lost network during its refetch, end here
        /// as alerts with a null page.
        /// </summary>
        public async void OnNodeInfoButtonClicked(object sender, EventArgs e)
        {
            try {
                if (sender is Button) { 
                    if (node != null)
                    {
                        await OpenDetailPage();
                    }
                }
            }
            catch (BranoVikErrorNoNetwork)
            {
                BranoVikClientController.DisplayNoNetworkAlert(null);
            }
            catch (Exception ex)
            {
                BranoVikClientController.DisplayUnknownError(null, ex);
            }
        }


        protected override async void OnTapped()
        {
            base.OnTapped();

            // OnTapped only branches on the type: files go to the detail page, anything else goes
            // through openNode. node is dereferenced without a check, so a tap before a BranoVikNode
            // binding context arrives would throw inside an async void.
            if (node.type == "file")
                await OpenDetailPage();
            else
                await openNode();
        }


        /// <summary>
        /// Opens the detail page that fits the node's type and the cell's mode, holding the page
        /// lock throughout. The finally block unlocks even on the early return when the refetch
        /// yields null. Exceptions are not caught here and pass to the caller.
        /// </summary>
        private async Task OpenDetailPage()
        {
            try
            {
                page.Lock();

                ContentPage nodeDetailPage = null;
                // Offline nodes are never refetched, because they must work without a network. In
                // other modes the field is replaced by the server copy, so later actions from this
                // cell use the refreshed data. If the server returns null, the field keeps its node
                // and nothing opens.
                if (mode != BranoVikNodeViewMode.BranoVikNodeOffline)
                {
                    BranoVikNode tmpNode = await BranoVikClientController.GetInstance().GetNodeById(page, node.id);
                    if (tmpNode == null)
                    {
                        return;
                    }
                    node = tmpNode;
                }

                if (node != null)
                {
                    // Files have a page for each of the three modes. Non-files have one only
                    // online or offline, so in download mode a folder leaves nodeDetailPage null
                    // and nothing is pushed.
                    if (node.type == "file")
                    {
                        switch (mode)
                        {
                            case BranoVikNodeViewMode.BranoVikNodeDownload:
                                nodeDetailPage = new DetailDownloadFilePage(node);
                                break;
                            case BranoVikNodeViewMode.BranoVikNodeOnline:
                                nodeDetailPage = new DetailFilePage(node, this); 
                                break;
                            case BranoVikNodeViewMode.BranoVikNodeOffline:
                                nodeDetailPage = new DetailOfflineFilePage(node, this);
                                break;
                        }
                    }
                    else
                    {
                        switch (mode)
                        {
                            case BranoVikNodeViewMode.BranoVikNodeOnline: 
                                nodeDetailPage = new DetailFolderPage(node);
                                break;
                            case BranoVikNodeViewMode.BranoVikNodeOffline:
                                nodeDetailPage = new DetailOfflineFolderPage(node);
                                break;
                        }
                    }

                    if (nodeDetailPage != null)
                    {
                        await page.Navigation.PushAsync(nodeDetailPage);
                    }
                }
            }
            finally
            {
                page.Unlock();
            }
        }

        /// <summary>
        /// Shares the downloaded local copy under the node's name and MIME type, anchored at the
        /// given bounds. The int casts truncate, so an X of 10.7 becomes 10 and a Width of 99.9
        /// becomes 99. Returns true once the request completes, or false after a cannot-open alert
        /// for any exception.
        /// </summary>
        public async Task<bool> LaunchShareFile(Rectangle bounds)
        {
            try
            {
                // The file you want to share
                await Share.RequestAsync(new ShareFileRequest
                {
                    Title = node.name,
                    File = new ShareFile(BranoVikDownloader.GetInstance().GetNodeLocalFilename(node), node.mimeType),
                    PresentationSourceBounds = new System.Drawing.Rectangle((int)bounds.X, (int)bounds.Y, (int)bounds.Width, (int)bounds.Height)

                });
                return true;
            }
            catch (Exception)
            {                
                await page.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.CannotOpenFile, Translation.BranoVikLoc.Cancel);
                return false;
            }
        }

        /// <summary>
        /// Hands the local copy to the platform launcher without giving a MIME type. Returns true
        /// when the request completes, or false after the same cannot-open alert if it throws.
        /// </summary>
        public async Task<bool> LaunchOpenFile()
        {
            try
            {
                await Launcher.OpenAsync(new OpenFileRequest
                {
                    File = new ReadOnlyFile(BranoVikDownloader.GetInstance().GetNodeLocalFilename(node))
                });
                return true;
            }
            catch (Exception)
            {
                await page.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.CannotOpenFile, Translation.BranoVikLoc.Cancel);
                return false;
            }
        }

        public async Task openNode()
        {
            // This is a reentrancy guard against double taps. A second call while the first is
            // still awaiting returns at once, before the try, so it neither unlocks the page nor
            // resets the flag while the first call is running.
            if (isActionLocked)
            {
                return;
            }
            try
            {
                isActionLocked = true;
                page.Lock();

                // Download mode only locks and unlocks the page. Online and offline differ only in
                // the offline flag that is passed to doOpenNode.
                switch (mode)
                {
                    case BranoVikNodeViewMode.BranoVikNodeDownload:
                        break;
                    case BranoVikNodeViewMode.BranoVikNodeOnline:
                        await doOpenNode(node, false);
                        break;
                    case BranoVikNodeViewMode.BranoVikNodeOffline:
                        await doOpenNode(node, true);
                        break;
                }
                
            }
            catch (BranoVikErrorNoNetwork)
            {
                // Errors from doOpenNode are shown against the hosting page, and the finally block
                // still clears the guard and unlocks afterwards.
                BranoVikClientController.DisplayNoNetworkAlert(page);
                return;
            }
            catch (Exception ex)
            {
                BranoVikClientController.DisplayUnknownError(page, ex);
                return;
            }
            finally
            {
                isActionLocked = false;
                page.Unlock();
            }
            
        }

        /// <summary>
        /// Returns false without doing anything for a null node or a size of 0. The parameter
        /// shadows the field, so a refreshed copy lives only in the parameter for this call, while
        /// the Launch helpers below read the field node.
        /// </summary>
        private async Task<bool> doOpenNode(BranoVikNode node, bool offline)
        {
            if (node == null || node.size == 0)
            {
                return false;
            }

            if (offline == false)
            // check if can get latest data
            {
                try
                {
                    // A failed refresh is logged remotely and swallowed, and the old node is used.
                    // A network error from this refresh therefore never reaches openNode's alert.
                    BranoVikNode tmpNode = await BranoVikClientController.GetInstance().GetNodeById(page, node.id);
                    if (tmpNode != null)
                    {
                        node = tmpNode;
                    }
                }
                catch (Exception ex)
                {
                    BranoVikClientController.DistantLog(ex);

                }
                
            }


            BranoVikNodePreview preview;
            // Any type other than exactly "file" is treated as a folder. The local variables named
            // page shadow the field, so navigation goes through this.page.
            if (node.type != "file")
            {
                if (offline == true)
                {
                    OnThisDevicePage page = new OnThisDevicePage(node);
                    await this.page.Navigation.PushAsync(page);
                    return true;
                }
                else
                {
                    BranoVikNodePage page = new BranoVikNodePage(node, null);
                    await this.page.Navigation.PushAsync(page);
                    return true;
                    
                }
                    
            }

            // Offline files are routed by MIME type: prefixes pick video, audio or image, an exact
            // match picks PDF, and everything else goes to the system launcher. For example,
            // "audio/mpeg" goes to LaunchOfflineAudio and "application/zip" goes to
            // LaunchOpenFile. Every branch returns true, even when the launcher only showed an
            // error.
            if (offline == true)
            {
                string mimeType = node.mimeType;
                if (mimeType.StartsWith("video/"))
                {
                    await LaunchOfflineVideo();
                    return true;
                }
                if (mimeType.StartsWith("audio/"))
                {
                    await LaunchOfflineAudio();
                    return true;
                }
                if (mimeType.StartsWith("image/"))
                {
                    await LaunchOfflineImage();
                    return true;
                }
                if (mimeType == "application/pdf")
                {
                    await LaunchOfflinePdf();
                    return true;
                }
                await LaunchOpenFile();
                return true;
            }
            else
            {
                // Online files need an authorized preview. Both "image" and "images" open the
                // picture browser. Any other type returns false, and a null or unauthorized
                // preview falls through to the final false.
                preview = await BranoVikClientController.GetInstance().GetNodePreviewById(node.id);
                if (preview != null && preview.authorized)
                {
                    
                    switch (preview.preview.type)
                    {
                        case "video":
                            await LaunchVideoPreview(preview);
                            return true;
                        case "image":
                            await LaunchImagePreview(preview);
                            return true;
                        case "images":
                            await LaunchImagePreview(preview);
                            return true;
                        case "audio":
                            await LaunchAudioPreview(preview);
                            return true;
                        case "pdf":
                            await LaunchPdfPreview(preview);
                            return true;
                        default:
                            return false;
                    }
                }
            }

            return false;
            

        }

        /// <summary>
        /// URLs are fixed up first through FixNodePreviewUrls. A list of images takes precedence
        /// and opens all of them in the order given. Otherwise the single image, or preview.url in
        /// its place, opens alone, and when there is neither an error alert is shown.
        /// </summary>
        private async Task LaunchImagePreview(BranoVikNodePreview preview)
        {
            string url = null;
            if (node != null && preview != null)
            {
                BranoVikClientController.FixNodePreviewUrls(node, preview);
                if (preview.preview != null && preview.preview.image != null)
                {
                    url = preview.preview.image;
                }
                else
                {
                    url = preview.url;
                }
                
            }
            
            // A non-null but empty images list still takes this branch and opens the browser with
            // no pictures.
            if (preview.preview != null && preview.preview.images != null)
            {
                List<string> imageUrlStrings = new List<string>();
                foreach (BranoVikPreviewImage branoVikPreviewImage in preview.preview.images)
                {
                    imageUrlStrings.Add(branoVikPreviewImage.url);
                }
                Page pictureBrowserPage = new PictureBrowserPage(imageUrlStrings.ToArray());
                await page.Navigation.PushAsync(pictureBrowserPage);

            }
            else if (url != null)
            {
                Page pictureBrowserPage = new PictureBrowserPage(new string[] { url });
                await page.Navigation.PushAsync(pictureBrowserPage);
            }
            else
            {
                await page.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.NoAvailablePreview, Translation.BranoVikLoc.OK);
            }
        }

        /// <summary>
        /// Plays the stream through LaunchVideoPlayer in audio mode. The album art is written to
        /// node.AlbumArt, which LaunchOfflineAudio later reads as the picture for local playback.
        /// </summary>
        private async Task LaunchAudioPreview(BranoVikNodePreview preview)
        {
            string url = null;
            string pictureUrl = null; 
            if (node != null && preview != null)
            {
                BranoVikClientController.FixNodePreviewUrls(node, preview);

                var previewMedia = preview.preview;
                if (previewMedia != null)
                {
                    // GetAudioStream chooses one entry from streams, and only its url is used.
                    var audioStream = BranoVikClientController.GetAudioStream(previewMedia.streams);
                    pictureUrl = previewMedia.albumart;
                    url = audioStream.url;

                    node.AlbumArt = pictureUrl;
                }
            }

            if (url != null) {       
                
                await LaunchVideoPlayer(true, url, pictureUrl);
            }
            else
            {
                await page.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.NoAvailablePreview, Translation.BranoVikLoc.OK);
            }
        }

        /// <summary>
        /// Unlike the other preview launchers, this one ends silently with no alert when there is
        /// no pdf URL.
        /// </summary>
        private async Task LaunchPdfPreview(BranoVikNodePreview preview)
        {
            string url = null;
            if (node != null && preview != null)
            {
                BranoVikClientController.FixNodePreviewUrls(node, preview);

                var previewMedia = preview.preview;
                if (previewMedia != null)
                {
                    url = previewMedia.pdf;
                }
            }

            if (url != null)
            {
                PdfViewer page = new PdfViewer(url);
                await this.page.Navigation.PushAsync(page);
            }
        }

        /// <summary>
        /// The chosen stream's url is played as video. videocover is saved to node.VideoCover, so
        /// LaunchOfflineVideo can show the same picture later.
        /// </summary>
        private async Task LaunchVideoPreview(BranoVikNodePreview preview)
        {
            string url = null;
            if (node != null && preview != null)
            {
                BranoVikClientController.FixNodePreviewUrls(node, preview);

                var previewVideo = preview.preview;
                if (previewVideo != null)
                {
                    var videoStream = BranoVikClientController.GetVideoStream(previewVideo.streams);
                    url = videoStream.url;

                    node.VideoCover = previewVideo.videocover;
                }
            }

            if (url != null)
            {
                await LaunchVideoPlayer(false, url, node.VideoCover);                
            }
            else
            {
                await page.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.NoAvailablePreview, Translation.BranoVikLoc.OK);
            }
        }


        private async Task LaunchOfflinePdf()
        {
            PdfViewer page = new PdfViewer("file://" + BranoVikDownloader.GetInstance().GetNodeLocalFilename(node));
            await this.page.Navigation.PushAsync(page);
        }

        private async Task LaunchOfflineImage()
        {
            Page pictureBrowserPage = new PictureBrowserPage(new string[] { BranoVikDownloader.GetInstance().GetNodeLocalFilename(node) });
            await page.Navigation.PushAsync(pictureBrowserPage);
        }

        /// <summary>
        /// Plays the local copy as audio with any album art stored by an earlier online preview. If
        /// none was stored, LaunchVideoPlayer substitutes its default artwork. A null local
        /// filename shows the no-preview alert instead.
        /// </summary>
        private async Task LaunchOfflineAudio()
        {
            string url = null;
            string pictureUrl = null;

            url = BranoVikDownloader.GetInstance().GetNodeLocalFilename(node);
            pictureUrl = node.AlbumArt;

            if (url != null)
            {
                await LaunchVideoPlayer(true, url, pictureUrl);
            }
            else
            {
                await page.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.NoAvailablePreview, Translation.BranoVikLoc.OK);
            }
        }

        /// <summary>
        /// Works like the audio case, but plays as video with the stored VideoCover, which may be
        /// null.
        /// </summary>
        private async Task LaunchOfflineVideo()
        {
            string url = null;
            string pictureUrl = null;


            url = BranoVikDownloader.GetInstance().GetNodeLocalFilename(node);
            pictureUrl = node.VideoCover; 

            if (url != null)
            {

                await LaunchVideoPlayer(false, url, pictureUrl);
            }
            else
            {
                await page.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.NoAvailablePreview, Translation.BranoVikLoc.OK);
            }
        }

        /// <summary>
        /// Audio with no picture gets a fixed default artwork URL, while video keeps a null
        /// picture. The player is resolved through DependencyService on each call and receives the
        /// node's name as its title and an empty final argument. Nothing is awaited, so the task
        /// completes as soon as Start returns.
        /// </summary>
        private async Task LaunchVideoPlayer(bool isAudio, string mediaUrl, string pictureUrl = null)
        {
            if (isAudio == true && pictureUrl == null)
            {
                pictureUrl = "https://media.example/public/assets/img/255/music.png";
            }
            DependencyService.Get<IVideoPlayer>().Start(isAudio, mediaUrl, pictureUrl, node.name, "");
        }
    }

    /// <summary>
    /// Adds nothing to SearchBar; its constructor only runs the base constructor.
    /// </summary>
    public class BranoVikSearchBar : SearchBar
    {
        public BranoVikSearchBar()
        {
        }
    }
}
