/*
 * Exercises the app's file features end to end on the device: browsing one's own and a contact's
 * folders, opening pictures, videos and PDFs online, keeping files and folders on the device,
 * camera backup, news and search. Each test builds its data with the Files helpers (uploads over
 * the server's upload protocol, contact pairs), logs in, then taps rows and texts and polls with
 * AppHost.WaitFor until the expected page or row state shows. xUnit builds a new instance per
 * test, so the constructor runs Users.FreshStart before each one. Some tests hold
 * TestServer.Store's lock to keep a server answer pending while they act on the UI.
 */
using System;
using System.IO;
using System.Linq;
using Translation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ZalroDex.Tests
{
    public class FileTests
    {
        public FileTests()
        {
            Users.FreshStart();
        }

        [Fact]
        public void BrowseMyFoldersWithRefreshAndAContactsSharedRoot()
        {
            // Contacts creates the viewer first and runs the second action for it (Music/a.ogg),
            // then the owner with Trips/rome.txt and a 500-byte plan.txt. It makes the two
            // contacts and logs in as the viewer, so the page it returns is not needed here.
            var (owner, viewer, _) = Files.Contacts(() => { Files.Upload("Trips/rome.txt"); Files.Upload("plan.txt", 500); },
                () => Files.Upload("Music/a.ogg"));
            // Only the first two rows are compared, the viewer's own login before the contact's,
            // so any rows after them do not matter.
            AppHost.WaitFor(() => Files.ShownRows().Take(2).SequenceEqual(new[] { viewer.Login, owner.Login }), "network rows");
            Files.TapRow(viewer.Login);
            // One's own root is titled with the upper-cased localized all-my-files text, whereas
            // the contact's root opened later is titled with the owner's login.
            Assert.Equal(BranoVikLoc.AllMyFiles.ToUpper(), UI.WaitForPage<BranoVikNodePage>().Title);
            Files.TapRow("Music");
            AppHost.WaitFor(() => Platform.CurrentPage.Title == "Music", "folder page");
            // b.ogg reaches the server after the Music page has loaded, so it can only appear
            // through the refresh below.
            Files.Upload("Music/b.ogg");
            // The refresh is started as the platform would start it, through
            // IListViewController.SendRefreshing on the page's first ListView, on the main thread.
            AppHost.RunOnMain(() => ((IListViewController)UI.Tree(Platform.CurrentPage).OfType<ListView>().First()).SendRefreshing());
            AppHost.WaitFor(() => Files.ShownRows().SequenceEqual(new[] { "a.ogg", "b.ogg" }), "refreshed rows");
            Files.TapRow("b.ogg");
            var detail = UI.WaitForPage<DetailFilePage>();
            // The owner line fills in after the page shows, hence the wait; it names the viewer
            // because Music is the viewer's own folder.
            AppHost.WaitFor(() => UI.Tree(detail).OfType<Label>().Any(l => l.Text == viewer.Login), "owner line");

            AppHost.RunOnMain(() => Platform.CurrentPage.Navigation.PopToRootAsync());
            UI.WaitForPage<MyNetworkPage>();
            Files.TapRow(owner.Login);
            var root = UI.WaitForPage<BranoVikNodePage>();
            Assert.Equal(owner.Login, root.Title);
            // The contact's root lists the folder before the file, and Rows reads the list on the
            // main thread.
            Assert.Equal(new[] { "Trips", "plan.txt" }, Files.Rows());
            lock (TestServer.Store) // the first open waits for the server meanwhile: the taps after it are ignored
            {
                // The three taps are sent back to back from inside the lock, so all of them arrive
                // while the first folder request is still unanswered.
                for (int tap = 0; tap < 3; tap++) Files.TapRow("Trips");
            }
            AppHost.WaitFor(() => Files.ShownRows().SequenceEqual(new[] { "rome.txt" }), "contact's folder");
            // The pause gives any extra push a chance to land before the stack is read, so a
            // second or third Trips page would be caught.
            System.Threading.Thread.Sleep(500);
            // Skip(1) drops the network root. The stack must then hold exactly the owner's root
            // and one Trips page; three accepted taps would have left owner, Trips, Trips, Trips.
            Assert.Equal(new[] { owner.Login, "Trips" }, AppHost.RunOnMain(() => root.Navigation.NavigationStack.Skip(1).Select(p => p.Title).ToArray()));
        }

        [Fact]
        public void OpenAPictureAVideoAndAPdfOnline()
        {
            var u = Users.New("open");
            // Upload returns the bytes it sent, each byte (byte)(i * 7 + size), so files of
            // different sizes differ in content. For the 3000-byte picture the first byte is 3000
            // mod 256 = 184. Each opened source is compared with these bytes.
            byte[] pic = Files.Upload("pic.jpg"), clip = Files.Upload("clip.mp4", 4000), doc = Files.Upload("doc.pdf", 2000);
            Users.LogIn(u);
            Files.TapRow(u.Login);
            var files = UI.WaitForPage<BranoVikNodePage>();

            Files.TapRow("pic.jpg");
            UI.WaitForPage<DetailFilePage>();
            UI.TapText(BranoVikLoc.Open);
            var pictures = UI.WaitForPage<PictureBrowserPage>();
            // The view tree is read on the main thread; the picture browser holds exactly one
            // CarouselView.
            var carousel = AppHost.RunOnMain(() => UI.Tree(pictures).OfType<CarouselView>().Single());
            // ItemsSource is a string array with a single picture URL, and fetching that URL must
            // return the uploaded bytes.
            Assert.Equal(pic, Files.Fetch(((string[])carousel.ItemsSource).Single()));
            AppHost.RunOnMain(() => // a pinch zooms the picture pinched, not the carousel
            {
                // CreateContent builds a new instance of the item template, a StackLayout holding
                // one CachedImage, whose pinch recognizer is then driven directly.
                var image = ((StackLayout)carousel.ItemTemplate.CreateContent()).Children.OfType<FFImageLoading.Forms.CachedImage>().Single();
                IPinchGestureController pinch = image.GestureRecognizers.OfType<PinchGestureRecognizer>().Single();
                // A full pinch (start, scale 2 at the centre, end) must scale the image to 2.0 and
                // leave the carousel at 1.0.
                pinch.SendPinchStarted(image, new Point(0.5, 0.5));
                pinch.SendPinch(image, 2, new Point(0.5, 0.5));
                pinch.SendPinchEnded(image);
                Assert.Equal((1.0, 2.0), (carousel.Scale, image.Scale));
            });

            // The file list is left through the root and reopened, to reach clip.mp4 from a fresh
            // list.
            AppHost.RunOnMain(() => files.Navigation.PopToRootAsync());
            UI.WaitForPage<MyNetworkPage>();
            Files.TapRow(u.Login);
            Files.TapRow("clip.mp4");
            UI.WaitForPage<DetailFilePage>();
            UI.TapText(BranoVikLoc.Open);
            // The video opens in its own Android activity rather than a Forms page, so the test
            // waits for PlayerActivity to be the last activity.
            AppHost.WaitFor(() => Android.App.ActivityThread.Activities.LastOrDefault() is Droid.PlayerActivity, "PlayerActivity");
            var player = Android.App.ActivityThread.Activities.Last();
            // The intent's data URI is fetched over HTTP and must match the uploaded clip byte for
            // byte.
            Assert.Equal(clip, Files.Fetch(player.Intent.Data.ToString()));
            // Finishing the player activity returns to the Forms detail page, which the next step
            // pops to reach the file list.
            AppHost.RunOnMain(player.Finish);

            AppHost.RunOnMain(() => Platform.CurrentPage.Navigation.PopAsync());
            Files.TapRow("doc.pdf");
            UI.WaitForPage<DetailFilePage>();
            UI.TapText(BranoVikLoc.Open);
            var viewer = UI.WaitForPage<PdfViewer>();
            // The PDF viewer's content is a WebView whose URL source carries the document's
            // address in a file query parameter.
            string source = AppHost.RunOnMain(() => ((UrlWebViewSource)((WebView)viewer.Content).Source).Url);
            Assert.Equal(doc, Files.Fetch(Uri.UnescapeDataString(source.Substring(source.IndexOf("?file=") + 6))));
        }

        [Fact]
        public void KeepAFileOnTheDeviceDeleteItAndCancelAnother()
        {
            var u = Users.New("keep");
            // keep.bin is 70000 bytes, while later.bin keeps the default 3000 bytes that the final
            // size check expects.
            byte[] kept = Files.Upload("keep.bin", 70000);
            Files.Upload("later.bin");
            Users.LogIn(u);
            Files.TapRow(u.Login);
            Files.TapRow("keep.bin");
            UI.WaitForPage<DetailFilePage>();
            // AnswerNextAlert is armed before the tap that raises the alert; the handle it returns
            // gives the alert's message afterwards.
            var confirm = AppHost.AnswerNextAlert(true);
            UI.TapText(BranoVikLoc.Download);
            Assert.Equal(string.Format(BranoVikLoc.DoYouWantToDownload, "keep.bin"), UI.Message(confirm));
            // The download counts as done once the downloader's queue is empty and the file exists
            // in the app's external files directory.
            AppHost.WaitFor(() => BranoVikDownloader.GetInstance().GetDownloads().Count == 0 && File.Exists(Files.DeviceFile("keep.bin")), "download");
            Assert.Equal(kept, File.ReadAllBytes(Files.DeviceFile("keep.bin")));
            // Asking again for a file already on the device brings the already-downloaded message
            // instead of the confirmation.
            var again = AppHost.AnswerNextAlert(true);
            UI.TapText(BranoVikLoc.Download);
            Assert.Equal(BranoVikLoc.AlreadyDownloaded, UI.Message(again));

            UI.OpenMenu<OnThisDevicePage>(BranoVikLoc.OnThisDevice);
            // On this device lists only the kept file; later.bin was never downloaded.
            Assert.Equal(new[] { "keep.bin" }, Files.Rows());
            Files.TapRow("keep.bin");
            // The offline detail page is held on to so that, after it is left, its toolbar can be
            // checked during the next download.
            var offlineDetail = UI.WaitForPage<DetailOfflineFilePage>();
            // Deleting is confirmed with yes, which must return to the device list and remove both
            // the row and the file on disk.
            AppHost.AnswerNextAlert(true);
            UI.TapText(BranoVikLoc.Delete);
            UI.WaitForPage<OnThisDevicePage>();
            Assert.Empty(Files.Rows());
            Assert.False(File.Exists(Files.DeviceFile("keep.bin")));

            UI.OpenMenu<MyNetworkPage>(BranoVikLoc.MyNetwork);
            Files.TapRow(u.Login);
            Files.TapRow("later.bin");
            var detail = UI.WaitForPage<DetailFilePage>();
            lock (TestServer.Store) // the server's state lock: it answers nothing meanwhile, so the download stays in flight
            {
                AppHost.AnswerNextAlert(true);
                UI.TapText(BranoVikLoc.Download);
                // While a download runs, the detail page gains a toolbar item with a command, the
                // way to the transfers page.
                AppHost.WaitFor(() => detail.ToolbarItems.Any(t => t.Command != null), "transfers button");
                Assert.DoesNotContain(AppHost.RunOnMain(() => offlineDetail.ToolbarItems.ToList()), t => t.Command != null); // a page left no longer follows
                // The item is activated through IMenuItemController, as a tap on the toolbar
                // would.
                AppHost.RunOnMain(() => ((IMenuItemController)detail.ToolbarItems.First(t => t.Command != null)).Activate());
                UI.WaitForPage<TransfersPage>();
                // With the server held, later.bin is still running and so listed as the only
                // transfer.
                AppHost.WaitFor(() => Files.ShownRows().SequenceEqual(new[] { "later.bin" }), "running download listed");
                Files.TapRow("later.bin");
                UI.WaitForPage<DetailDownloadFilePage>();
                // Cancelling raises two alerts in turn, the warning and then the cancelled notice,
                // both answered yes.
                var alerts = UI.AnswerAlerts(2);
                UI.TapText(BranoVikLoc.CancelDownload);
                Assert.Equal(new[] { BranoVikLoc.WarnCancelDownload, BranoVikLoc.DownloadCanceled }, UI.Messages(alerts));
            }
            // Once the lock is released, the cancelled download must leave the transfers list
            // empty.
            AppHost.WaitFor(() => Files.ShownRows().Length == 0, "transfers emptied");
            AppHost.RunOnMain(() => Platform.CurrentPage.Navigation.PopAsync());
            UI.WaitForPage<DetailFilePage>();
            confirm = AppHost.AnswerNextAlert(true); // nothing of the cancelled one is kept or queued: it downloads anew
            UI.TapText(BranoVikLoc.Download);
            Assert.Equal(string.Format(BranoVikLoc.DoYouWantToDownload, "later.bin"), UI.Message(confirm));
            // Only one offline file is expected: keep.bin was deleted earlier, so the count is
            // later.bin alone.
            AppHost.WaitFor(() => BranoVikDownloader.GetInstance().GetOfflineFiles().Count == 1, "download again");
            // The file on disk has the full default size of 3000 bytes, not the size of anything
            // left from the cancelled attempt.
            Assert.Equal(3000, new FileInfo(Files.DeviceFile("later.bin")).Length);
        }

        [Fact]
        public void KeepAFolderBrowseItOnTheDeviceAndDeleteIt()
        {
            var u = Users.New("folder");
            // a.txt and b.txt total 4000 + 65000 = 69000 bytes, the size the kept Album must
            // report once Inner with its 5000-byte c.txt is deleted.
            byte[] a = Files.Upload("Album/a.txt", 4000), b = Files.Upload("Album/b.txt", 65000);
            Files.Upload("Album/Inner/c.txt", 5000);
            Users.LogIn(u);
            // Without contacts (the bot's deleted) the owner is looked up on the server, after the page is built.
            AppHost.RunOnMain(() => BranoVikClientController.GetInstance().DeleteContactById(null, ZalroDex.Server.Store.BotId));
            Files.TapRow(u.Login);
            // The info button opens the folder's detail page instead of browsing into the folder.
            Files.TapRow("Album", infoButton: true);
            var folder = UI.WaitForPage<DetailFolderPage>();
            AppHost.WaitFor(() => UI.Tree(folder).OfType<Label>().Any(l => l.Text == u.Login), "owner line");
            var confirm = AppHost.AnswerNextAlert(true);
            UI.TapText(BranoVikLoc.Download);
            Assert.Equal(BranoVikLoc.DoYouWantToDownloadFolder, UI.Message(confirm));
            // The folder's files are written side by side in the app's external files directory,
            // so each is found by its bare name.
            AppHost.WaitFor(() => BranoVikDownloader.GetInstance().GetDownloads().Count == 0 && File.Exists(Files.DeviceFile("b.txt")), "folder download");
            Assert.Equal(a, File.ReadAllBytes(Files.DeviceFile("a.txt")));
            Assert.Equal(b, File.ReadAllBytes(Files.DeviceFile("b.txt")));

            UI.OpenMenu<OnThisDevicePage>(BranoVikLoc.OnThisDevice);
            Files.TapRow("Album");
            // The kept folder lists its files before its inner folder.
            AppHost.WaitFor(() => Files.ShownRows().SequenceEqual(new[] { "a.txt", "b.txt", "Inner" }), "kept folder's files");
            Files.TapRow("Inner", infoButton: true);
            UI.WaitForPage<DetailOfflineFolderPage>();
            AppHost.AnswerNextAlert(true);
            UI.TapText(BranoVikLoc.Delete);
            // Deleting Inner from its detail page must leave only the two files in the list.
            AppHost.WaitFor(() => Files.ShownRows().SequenceEqual(new[] { "a.txt", "b.txt" }), "inner folder gone");
            BranoVikNode album = AppHost.RunOnMain(() => BranoVikDownloader.GetInstance().GetOfflineFiles().Single(n => n.name == "Album"));
            // The kept Album node, read on the main thread, now sums 69000 bytes over 2 files, so
            // c.txt no longer counts.
            Assert.Equal((69000L, 2), (album.size, album.nbFiles));
            AppHost.RunOnMain(() => Platform.CurrentPage.Navigation.PopAsync());
            Files.TapRow("Album", infoButton: true);
            UI.WaitForPage<DetailOfflineFolderPage>();
            AppHost.AnswerNextAlert(true);
            UI.TapText(BranoVikLoc.Delete);
            // Deleting the whole Album returns to the device list, which must then be empty and
            // the files gone from disk.
            AppHost.WaitFor(() => Platform.CurrentPage is OnThisDevicePage && Files.ShownRows().Length == 0, "folder gone");
            Assert.False(File.Exists(Files.DeviceFile("a.txt")) || File.Exists(Files.DeviceFile("b.txt")));
        }

        [Fact]
        public void BacksUpANewCameraPhotoToTheUploadFolder()
        {
            var u = Users.New("backup");
            // A 100000-byte photo is placed in the camera folder under the device directory before
            // the user logs in.
            string camera = Path.Combine(AppHost.DeviceDir, "sdcard", "DCIM", "Camera");
            Directory.CreateDirectory(camera);
            File.WriteAllBytes(Path.Combine(camera, "IMG_0001.jpg"), new byte[100000]);
            // The action sheet is answered before login because the backup question comes up
            // during it; the returned task is then awaited with AppHost.Timeout.
            var sheet = AppHost.AnswerNextActionSheet(BranoVikLoc.ActionSaveAll);
            Users.LogIn(u);
            Assert.True(sheet.Wait(AppHost.Timeout));
            Assert.Equal(BranoVikLoc.AskSavePopupTitle, sheet.Result.Title);
            var store = TestServer.Store;
            // Only the end of the name is matched, since the stored name carries something before
            // -IMG_0001.jpg; the null check covers the upload folder not existing yet.
            AppHost.WaitFor(() => store.NodeByPath(u.Login, BranoVikLoc.UploadFolderName)?.Descendants().Any(n => n.Name.EndsWith("-IMG_0001.jpg")) == true, "backup on the server");
            var photo = store.NodeByPath(u.Login, BranoVikLoc.UploadFolderName).Descendants().Single(n => n.Type == "file");
            Assert.Equal(100000, photo.Size);
            // The photo sits two levels below a folder named after the device.
            Assert.Equal(BranovikApp.DeviceName, photo.Parent.Parent.Name);
            // The user's AutoSaveFolderId must point at the upload folder the photo was stored in.
            Assert.Equal(store.NodeByPath(u.Login, BranoVikLoc.UploadFolderName).Id, store.UserByLogin(u.Login).AutoSaveFolderId);
        }

        [Fact]
        public void BackupTurnedOffMidUploadSendsTheVideoWhenTurnedOnAgain()
        {
            var u = Users.New("resume");
            string camera = Path.Combine(AppHost.DeviceDir, "sdcard", "DCIM", "Camera"), video = Path.Combine(camera, "VID_0001.mp4");
            Directory.CreateDirectory(camera);
            // The 30,000,000-byte video is what must arrive whole after backup is turned back on;
            // it is dated an hour back and joined by a small photo.
            File.WriteAllBytes(video, new byte[30_000_000]);
            File.SetLastWriteTime(video, DateTime.Now.AddHours(-1));
            File.WriteAllBytes(Path.Combine(camera, "IMG_0002.jpg"), new byte[1000]);
            AppHost.AnswerNextActionSheet(BranoVikLoc.ActionSaveAll);
            Users.LogIn(u);
            var store = TestServer.Store;
            AppHost.WaitFor(() => BranoVikUploader.GetInstance().UploadCount() > 0, "upload running");
            Switch backup;
            lock (store) // the server's state lock: the chunk in flight waits meanwhile
            {
                // While the lock is held no upload has completed, so the upload folder does not
                // exist on the server yet.
                Assert.Null(store.NodeByPath(u.Login, BranoVikLoc.UploadFolderName));
                UI.OpenMenu<SettingsPage>(BranoVikLoc.Settings);
                // The backup switch is the one whose parent also holds the auto-upload label.
                backup = UI.Find<Switch>(s => UI.Tree(s.Parent).OfType<Label>().Any(l => l.Text == BranoVikLoc.AutoUpload));
                AppHost.RunOnMain(() => backup.IsToggled = false);
            }
            // Once the lock is released, switching off must drain the uploader to zero uploads.
            AppHost.WaitFor(() => BranoVikUploader.GetInstance().UploadCount() == 0, "upload stopped");
            // Switching back on asks whether to upload all files; the alert is armed first and
            // answered yes.
            var uploadAll = AppHost.AnswerNextAlert(true);
            AppHost.RunOnMain(() => backup.IsToggled = true);
            Assert.Equal(BranoVikLoc.UploadAllFilesTxt, UI.Message(uploadAll));
            // The video must end up on the server at its exact full size; the wait is raised to 60
            // seconds for the whole file.
            AppHost.WaitFor(() => store.NodeByPath(u.Login, BranoVikLoc.UploadFolderName)?.Descendants().Any(n => n.Name.EndsWith("-VID_0001.mp4") && n.Size == 30_000_000) == true,
                "video on the server", TimeSpan.FromSeconds(60));
        }

        [Fact]
        public void NewsListsAContactsNewFile()
        {
            // The contact owner uploads Holidays/beach.jpg, and the app ends logged in as the
            // viewer, whose news then shows that file.
            var (owner, _, _) = Files.Contacts(() => Files.Upload("Holidays/beach.jpg"));
            var news = UI.OpenMenu<NewsPage>(BranoVikLoc.News);
            AppHost.WaitFor(() => Files.ShownRows().SequenceEqual(new[] { "beach.jpg" }), "news rows");
            // The news list holds a single group, a BranoVikNodeCollection whose title is the
            // owner's login.
            Assert.Equal(owner.Login, AppHost.RunOnMain(() => ((BranoVikNodeCollection)UI.Tree(news).OfType<ListView>().First().ItemsSource.Cast<object>().Single()).Title));
        }

        [Fact]
        public void SearchFindsAFileByPartOfItsNameOrSaysNothingFound()
        {
            var u = Users.New("find");
            Files.Upload("Docs/holiday-report.txt");
            Users.LogIn(u);
            // The upper-case term REPORT must match part of holiday-report.txt, and the result
            // page's title shows the term in lower case.
            UI.Search(UI.Find<SearchBar>(), "REPORT");
            Assert.Equal(BranoVikLoc.Search + " report", UI.WaitForPage<BranoVikNodePage>().Title);
            Assert.Equal(new[] { "holiday-report.txt" }, Files.Rows());
            AppHost.RunOnMain(() => Platform.CurrentPage.Navigation.PopAsync());
            UI.WaitForPage<MyNetworkPage>();
            // After going back, a term with no match raises the content-not-found alert instead of
            // opening a result page.
            var alert = AppHost.AnswerNextAlert(true);
            UI.Search(UI.Find<SearchBar>(), "invoice");
            Assert.Equal(BranoVikLoc.ContentNotFound, UI.Message(alert));
        }
    }
}
