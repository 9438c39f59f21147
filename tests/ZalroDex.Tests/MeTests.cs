/*
 * Covers the signed-in user's own pages end to end: the profile with its offer and storage left,
 * settings (a toggle kept across logins, cache clearing, the version, the store link), the offers
 * page with an unpaid purchase and a cancelled subscription, offline mode, and local playback of a
 * kept video. The constructor runs Users.FreshStart before each test. Each test then builds server
 * data through TestServer.Store or Files.Upload, logs in and drives pages through the UI and
 * AppHost helpers, reading view trees on the main thread.
 */
using System;
using System.IO;
using System.Linq;
using Com.Google.Android.Exoplayer2;
using Com.Google.Android.Exoplayer2.Ext.Cast;
using Com.Google.Android.Exoplayer2.Source;
using Com.Google.Android.Exoplayer2.UI;
using Translation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ZalroDex.Tests
{
    // My profile and storage, settings, offers, offline mode, cast.
    public class MeTests
    {
        public MeTests()
        {
            Users.FreshStart();
        }

        [Fact]
        public void ProfileShowsOfferAndStorageLeftAndBrowsesMyFiles()
        {
            var u = Users.New("me");
            Files.Upload("cv.txt", 3000);
            Users.LogIn(u);
            var me = UI.OpenMenu<DetailMePage>(u.Login);
            // Collects the label texts of the current page and must run on the main thread, which
            // is why it goes through RunOnMain or a WaitFor condition.
            string[] Texts() => UI.Tree(Platform.CurrentPage).OfType<Label>().Select(l => l.Text).ToArray();
            string[] texts = AppHost.RunOnMain(Texts);
            Assert.Contains(BranoVikLoc.Offer1GB, texts);
            // Storage left is the 1 GB offer minus the 3000-byte cv.txt: (1L << 30) - 3000 =
            // 1073738824 bytes, formatted the way the profile formats it.
            Assert.Contains(ValueConverter.SizeToString((1L << 30) - 3000), texts);

            TestServer.Store.AddOrder(TestServer.Store.UserByLogin(u.Login).Id, 2); // 100 GB paid meanwhile: a pull shows it
            // The pull-to-refresh command is executed directly, as a pull on the layout would.
            AppHost.RunOnMain(() => UI.Tree(me).OfType<Refractored.XamForms.PullToRefresh.PullToRefreshLayout>().Single().RefreshCommand.Execute(null));
            AppHost.WaitFor(() => Texts().Contains(BranoVikLoc.Offer100GB), "refreshed profile");
            // After the refresh, storage left follows the new offer: (100L << 30) - 3000 bytes.
            Assert.Contains(ValueConverter.SizeToString((100L << 30) - 3000), AppHost.RunOnMain(Texts));
            // Browse leads from the profile to the user's file list, where cv.txt can be opened.
            UI.TapText(BranoVikLoc.Browse);
            Files.TapRow("cv.txt");
            UI.WaitForPage<DetailFilePage>();
        }

        [Fact]
        public void SettingsKeepAToggleClearTheCacheAndShowTheVersion()
        {
            var u = Users.New("set");
            Users.LogIn(u);
            UI.OpenMenu<SettingsPage>(BranoVikLoc.Settings);
            // The first Switch of the settings page is turned on, then a second login and a fresh
            // settings page must still show it on.
            Switch quality = UI.Find<Switch>();
            AppHost.RunOnMain(() => quality.IsToggled = true);
            Users.LogIn(u);
            var settings = UI.OpenMenu<SettingsPage>(BranoVikLoc.Settings);
            Assert.True(UI.Find<Switch>().IsToggled);

            // A file is planted in the image disk cache folder so that clearing the cache can be
            // seen as its removal.
            string cached = Path.Combine(Android.App.Application.Context.CacheDir.AbsolutePath, "FFSimpleDiskCache", "img");
            Directory.CreateDirectory(Path.GetDirectoryName(cached));
            File.WriteAllText(cached, "x");
            AppHost.RunOnMain(settings.OnCacheClear);
            AppHost.WaitFor(() => !File.Exists(cached), "cache cleared");

            // The shown version uses three parts of the assembly version, e.g. 1.2.3 for 1.2.3.0.
            string version = typeof(BranovikApp).Assembly.GetName().Version.ToString(3);
            UI.Find<Label>(l => l.Text == string.Format(BranoVikLoc.YouAreUsingAppVersion, version));
            UI.TapText(BranoVikLoc.GiveFiveStars);
            // Launcher.Opened records the URIs handed to the launcher; the rating link is the
            // market URI built from the package name.
            AppHost.WaitFor(() => Xamarin.Essentials.Launcher.Opened.Contains("market://details?id=" + Android.App.Application.Context.PackageName), "store page");
        }

        [Fact]
        public void OffersListTheCurrentOneAndAPurchaseComesBackUnpaid()
        {
            var u = Users.New("buy");
            Users.LogIn(u);
            AppHost.RunOnMain(UI.OpenMenu<SettingsPage>(BranoVikLoc.Settings).OnLicenseTapped);
            var buy = UI.WaitForPage<BuyPage>();
            // A new user's offers page names the 1 GB offer as the current one.
            AppHost.WaitFor(() => UI.Tree(buy).OfType<Label>().Any(l => l.Text == string.Format(BranoVikLoc.CurrentOffer, BranoVikLoc.Offer1GB)), "current offer");
            UI.Tap(BranoVikLoc.SeeAllOffers);
            // See all offers opens the offers web page with the user's login in the query.
            AppHost.WaitFor(() => Xamarin.Essentials.Launcher.Opened.Contains("https://shop.example/offers/?signup=login&login=" + u.Login), "offers site");

            var alert = AppHost.AnswerNextAlert(true);
            // The buy handler is called directly; the purchase comes back not completed, so the
            // error alert carries the reason and the server records no order.
            AppHost.RunOnMain(() => buy.OnButtonBuyOneMonthClicked(null, EventArgs.Empty));
            Assert.Equal(BranoVikLoc.PaymentError + " (PaymentNotCompleted)", UI.Message(alert));
            Assert.Null(TestServer.Store.UserByLogin(u.Login).OrderId);
        }

        [Fact]
        public void APaidSubscriptionIsShownAndCancelled()
        {
            var u = Users.New("paid");
            var store = TestServer.Store;
            store.AddOrder(store.UserByLogin(u.Login).Id, 3); // the billing side records a payment
            Users.LogIn(u);
            AppHost.RunOnMain(UI.OpenMenu<SettingsPage>(BranoVikLoc.Settings).OnLicenseTapped);
            var buy = UI.WaitForPage<BuyPage>();
            // With an order recorded, the page asks to cancel before buying and names the current
            // offer.
            AppHost.WaitFor(() => UI.Tree(buy).OfType<Label>().Any(l => l.Text == string.Format(BranoVikLoc.CancelBeforeBuying, BranoVikLoc.Offer1TB)), "subscription");
            var alerts = UI.AnswerAlerts(2);
            UI.Tap(BranoVikLoc.CancelSubscription);
            // Cancelling raises two alerts in turn, the confirmation and then the request-done
            // notice.
            Assert.Equal(new[] { BranoVikLoc.CancelConfirmTxt, BranoVikLoc.SubscriptionCancelRequestDone }, UI.Messages(alerts));
            AppHost.WaitFor(() => UI.Tree(buy).OfType<Button>().Any(b => b.Text == BranoVikLoc.SeeAllOffers), "offers again");
            // After cancelling, the server holds no order and the user's offer id is back to 1.
            Assert.Null(store.UserByLogin(u.Login).OrderId);
            Assert.Equal(1, store.UserByLogin(u.Login).OfferId);
        }

        [Fact]
        public void OfflineShowsTheKeptFilesAndReconnects()
        {
            var u = Users.New("offline");
            Files.Upload("memo.txt");
            Files.Upload("other.txt");
            Users.LogIn(u);
            Files.TapRow(u.Login);
            Files.TapRow("memo.txt");
            var left = UI.WaitForPage<DetailFilePage>();
            // The detail page is left before the file is kept, so the later assertion checks that
            // a page already left does not react to the download.
            AppHost.RunOnMain(() => left.Navigation.PopAsync());
            UI.WaitForPage<BranoVikNodePage>();
            Files.Keep("memo.txt");
            Assert.DoesNotContain(BranoVikLoc.Share, AppHost.RunOnMain(() => UI.Tree(left).OfType<Label>().Select(l => l.Text).ToList())); // a page left no longer follows
            // Setting Offline must switch to the device page, which lists only the kept memo.txt
            // and not other.txt.
            AppHost.RunOnMain(() => BranovikApp.Instance.Offline = true);
            UI.WaitForPage<OnThisDevicePage>();
            Assert.Equal(new[] { "memo.txt" }, Files.Rows());
            UI.Tap(BranoVikLoc.Reconnect);
            // Reconnect must put RootPage back as the application's main page.
            AppHost.WaitFor(() => Application.Current.MainPage is RootPage, "back online");
        }

        [Fact]
        public void CastWithoutACastDevicePlaysAKeptVideoLocally()
        {
            var u = Users.New("cast");
            byte[] movie = Files.Upload("movie.mp4", 9000);
            Users.LogIn(u);
            // Keep downloads movie.mp4 without the confirmation and returns the offline node,
            // whose LocalFileName is compared below.
            var kept = Files.Keep("movie.mp4");
            UI.OpenMenu<OnThisDevicePage>(BranoVikLoc.OnThisDevice);
            Files.TapRow("movie.mp4");
            UI.WaitForPage<DetailOfflineFilePage>();
            UI.TapText(BranoVikLoc.Open);
            AppHost.WaitFor(() => Android.App.ActivityThread.Activities.LastOrDefault() is Droid.PlayerActivity, "PlayerActivity");
            var player = (Droid.PlayerActivity)Android.App.ActivityThread.Activities.Last();
            // The ExoPlayer instance is taken from the activity's PlayerView on the main thread.
            var local = (SimpleExoPlayer)AppHost.RunOnMain(() => player.FindViewById<PlayerView>(Droid.Resource.Id.player_view).Player);
            Assert.True(local.IsPlaying);
            // With no cast device the cast control view stays gone and the local player plays.
            Assert.Equal(Android.Views.ViewStates.Gone, AppHost.RunOnMain(() => player.FindViewById<PlayerControlView>(Droid.Resource.Id.cast_control_view).Visibility));
            string played = ((ProgressiveMediaSource)local.MediaSource).Uri.ToString();
            Assert.Equal(kept.LocalFileName, Path.GetFullPath(Uri.UnescapeDataString(played.Substring("file://".Length))));
            // What a cast device would be handed: the kept file served over HTTP by the app.
            Assert.Equal(movie, Files.Fetch(((IMediaItemConverter)player).ToMediaQueueItem(null).Media.ContentId));
            // Finishing the player activity closes playback before the next test's fresh start.
            AppHost.RunOnMain(player.Finish);
        }
    }
}
