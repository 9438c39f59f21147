/*
 * Provides a base page that lays a half-transparent busy overlay over the page's main layout and
 * shows it while lock requests are outstanding. Subclasses assign stckMain and then call Prepare,
 * which stacks stckMain and the overlay full-size in absLayout and binds the overlay and spinner
 * to IsBusy. Lock raises a counter and re-checks the busy state only after a delay, while Unlock
 * lowers it and re-checks at once, so a lock released within that delay never shows the overlay.
 * The overlay's progress bar follows the shared client controller's Loading value, and an optional
 * toolbar item changes its icon with the shared transfer instance's upload and download state.
 */
using Xamarin.Forms;

namespace ZalroDex
{
    public class BusyContentPage : ContentPage
    {
        /// <summary>
        /// Static converters shared by every page for subclass bindings; TypeConverter maps "file"
        /// to the file label and any other string to the folder label.
        /// </summary>
        protected static readonly IValueConverter NotConverter
                = new BooleanNegationConverter();
        protected static readonly IValueConverter TypeConverter
                = ValueConverter.OneWay((string type) => (type == "file") ? Translation.BranoVikLoc.file : Translation.BranoVikLoc.folder);
        protected static readonly IValueConverter ImageConverter
                = new ImageCacheConverter();
        protected static readonly IValueConverter SizeConverter
                = ValueConverter.OneWay((long s) => ValueConverter.SizeToString(s));
        protected static readonly IValueConverter NumFilesConverter
                = ValueConverter.OneWay((int s) => ValueConverter.NumFilesToString(s));
        protected static readonly IValueConverter MoreZeroConverter
                = new MoreThanZeroConverter();
        protected static readonly IValueConverter UserColorConverter
                = new UserToColorConverter();
        protected static readonly IValueConverter NodeColorConverter
                = new NodeToColorConverter();
        protected Xamarin.Forms.ActivityIndicator actIdRunning;
        protected Xamarin.Forms.Layout stckMain;
        protected StackLayout stckBusy;
        protected AbsoluteLayout absLayout;
        private int lockCount = 0;
        private static readonly string transfersIcon = "white_downloading_uploading.png";
        private static readonly string downloadIcon = "white_downloading.png";
        private static readonly string uploadIcon = "white_uploading.png";
        private ToolbarItem itmTransfers;

        public BusyContentPage(bool showTransferIcon = true)
        {
            // IsRunning stays true, so only visibility matters; Prepare binds IsVisible to IsBusy
            // through this BindingContext.
            actIdRunning = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Scale = 2,
                Color = Color.White,
                BindingContext = this
            };

            ProgressBar prgTransfer = new ProgressBar
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            // Progress follows the controller's Loading value, and LoadingToVisibility hides the
            // bar unless that value is a double above 0.01 and at most 0.999.
            prgTransfer.BindingContext = BranoVikClientController.GetInstance();
            prgTransfer.SetBinding(ProgressBar.ProgressProperty, new Binding("Loading"));
            prgTransfer.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Loading", BindingMode.OneWay, converter: new LoadingToVisibility()));

            // Starts hidden; Prepare binds its visibility to IsBusy, and the 0.7 opacity lets the
            // page show through.
            stckBusy = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.Black,
                Opacity = 0.7,
                IsVisible = false,
                Children = {
                new StackLayout {
                    Spacing= SizeHelper.MarginBig*2,
                    Orientation=StackOrientation.Vertical,
                    HorizontalOptions= LayoutOptions.FillAndExpand,
                    VerticalOptions=LayoutOptions.CenterAndExpand,
                    Padding = new Thickness(SizeHelper.Margin,0),
                    Children = {
                        actIdRunning,
                        prgTransfer,
                        new StackLayout()
                    }}
                }
            };
            absLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            IsBusy = false;

            if (showTransferIcon)
            {
                // The item has no text and no icon yet; UpdateTransfersToolbarItem sets the icon
                // and adds the item to ToolbarItems only while a transfer exists.
                itmTransfers = new ToolbarItem
                {
                    Text = "",
                    Command = new Command(async () =>
                    {
                        var page = new TransfersPage();
                        await Navigation.PushAsync(page);
                        // finish runs only after the push has completed.
                        page.finish();
                    })
                };
                BranoVikTransfer.GetInstance().OnHasUploadOrDownloadsChanged(UpdateTransfersToolbarItem);
                // Only a shown page follows the transfers: the shared instance lets go of it when it
                // disappears and takes it back, with the current state, when it appears again.
                Disappearing += (sender, e) => BranoVikTransfer.GetInstance().removeAction(UpdateTransfersToolbarItem);
                Appearing += (sender, e) =>
                {
                    // Removing first keeps a single registration even if Disappearing did not run
                    // before this Appearing.
                    BranoVikTransfer.GetInstance().removeAction(UpdateTransfersToolbarItem);
                    BranoVikTransfer.GetInstance().OnHasUploadOrDownloadsChanged(UpdateTransfersToolbarItem);
                };
            }
        }
        //needed, because BusyContentPage gets instantiated all the time an additional method gets added
        ~BusyContentPage()
        {
            // Each page that shows the transfer icon registers UpdateTransfersToolbarItem with the
            // shared transfer instance, so the finalizer removes it again, for a page built but
            // never shown and left.
            BranoVikTransfer.GetInstance().removeAction(UpdateTransfersToolbarItem);
        }

        /// <summary>
        /// Picks the icon by elimination: with hasUp true and hasDown false, it starts as the
        /// combined icon and the second test switches it to the upload icon; with both true, the
        /// combined icon stays. The work is posted to the main thread because toolbar items are UI
        /// state.
        /// </summary>
        private void UpdateTransfersToolbarItem(bool hasUpOrDl, bool hasUp, bool hasDown)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                itmTransfers.IconImageSource = transfersIcon;
                if (hasUp || hasDown)
                {
                    if (!hasUp) itmTransfers.IconImageSource = downloadIcon;
                    if (!hasDown) itmTransfers.IconImageSource = uploadIcon;
                    // The check keeps repeated updates from adding the item twice.
                    if (!ToolbarItems.Contains(itmTransfers))
                        ToolbarItems.Add(itmTransfers);
                }
                else
                {
                    ToolbarItems.Remove(itmTransfers);
                }
            });
        }
        /// <summary>
        /// Requires stckMain to be set first; the All flag with bounds (0,0,1,1) makes both layouts
        /// fill the whole absolute layout. stckBusy is added after stckMain, so it is drawn on top
        /// and covers the content while visible.
        /// </summary>
        protected void Prepare()
        {
            AbsoluteLayout.SetLayoutFlags(stckMain,
                AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(stckMain,
                new Rectangle(0, 0, 1, 1));

            AbsoluteLayout.SetLayoutFlags(stckBusy,
                AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(stckBusy,
                new Rectangle(0, 0, 1, 1));

            stckBusy.BindingContext = this;
            stckBusy.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsBusy", BindingMode.OneWay));
            actIdRunning.SetBinding(ActivityIndicator.IsVisibleProperty,
                new Binding("IsBusy", BindingMode.OneWay));

            absLayout.Children.Add(stckMain);
            absLayout.Children.Add(stckBusy);
            Content = absLayout;
        }

        /// <summary>
        /// Example: Lock, Lock, Unlock leaves the count at 1, so the overlay appears about 800 ms
        /// after the first Lock.
        /// </summary>
        public virtual void Lock()
        {
            lockCount++;
            AsyncHelper.execAsync(async (Page) =>
            {
                await refreshLockStateLater();
            }, this);
        }

        public virtual void Unlock()
        {
            // The count can go below zero if Unlock is called more often than Lock;
            // refreshLockState treats any value of zero or less as not busy.
            lockCount--;
            refreshLockState();
        }

        private void refreshLockState()
        {
            // IsBusy is changed only when it disagrees with the count, so repeated calls with no
            // change do no layout work.
            if (IsBusy && lockCount <= 0)
            {
                IsBusy = false;
                ForceLayout();
            }
            else if (!IsBusy && lockCount > 0)
            {
                IsBusy = true;
                ForceLayout();
            }
        }

        private async System.Threading.Tasks.Task refreshLockStateLater()
        {
            //wait, there could be odd lockstate somewhere, because of different speeds
            await System.Threading.Tasks.Task.Delay(800);
            // Reads lockCount as it is after the delay, not as it was when Lock ran.
            refreshLockState();
        }
    }
    /// <summary>
    /// Example: 0.5 shows the bar, while 0, 1.0 and any non-double value hide it; ConvertBack
    /// always returns 1.
    /// </summary>
    public sealed class LoadingToVisibility : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            return (value is double d && d > 0.01 && d <= 0.999);
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            return 1d;
        }
    }
}
