using System;
using System.Collections;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ZalroDex.Tests
{
    // Shared steps of the file tests: files on the server and on the device, rows of grouped lists.
    public static class Files
    {
        static readonly HttpClient http = new HttpClient();

        // Stores a file (path under the root) for the user the controller is signed in as, over the server's upload protocol
        // with the user key the app holds.
        public static byte[] Upload(string path, int size = 3000)
        {
            byte[] data = Enumerable.Range(0, size).Select(i => (byte)(i * 7 + size)).ToArray();
            var ctrl = BranoVikClientController.GetInstance();
            string url = Environment.GetEnvironmentVariable("ZALRODEX_API_URL") + "/upload?k=" + Uri.EscapeDataString(BranoVikCrypto.GetUserKey(ctrl.me.id))
                + "&access_token=" + Uri.EscapeDataString(ctrl.GetOAuth2Token()) + "&p=" + Uri.EscapeDataString(System.IO.Path.GetDirectoryName(path));
            var content = new ByteArrayContent(data);
            content.Headers.ContentRange = new ContentRangeHeaderValue(0, size - 1, size);
            content.Headers.TryAddWithoutValidation("Content-Disposition", "attachment, filename=\"" + System.IO.Path.GetFileName(path) + "\"");
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
            request.Headers.Add("Session-Id", ctrl.me.id + "-" + Guid.NewGuid().ToString("N"));
            Assert.StartsWith("[", http.Send(request).Content.ReadAsStringAsync().Result);
            return data;
        }

        public static byte[] Fetch(string url) => http.GetByteArrayAsync(url).Result;

        // An owner with files and a viewer with (optional) files become contacts; the app ends logged in as the viewer.
        public static (TestUser Owner, TestUser Viewer, MyNetworkPage Page) Contacts(Action ownerFiles, Action viewerFiles = null)
        {
            TestUser viewer = Users.New("view");
            viewerFiles?.Invoke();
            TestUser owner = Users.New("own");
            ownerFiles();
            Users.MakeContacts(owner, viewer);
            return (owner, viewer, Users.LogIn(viewer));
        }

        // Keeps a file of my root on the device through the downloader, without the confirmation, and waits for it.
        public static BranoVikNode Keep(string name)
        {
            BranoVikNode node = AppHost.RunOnMain(() => BranoVikClientController.GetInstance().me.node.nodes.Single(n => n.name == name));
            AppHost.RunOnMain(() => BranoVikDownloader.GetInstance().DownloadFile(Platform.CurrentPage, node, false));
            AppHost.WaitFor(() => BranoVikDownloader.GetInstance().GetOfflineFile(node.id) != null, "kept " + name);
            return BranoVikDownloader.GetInstance().GetOfflineFile(node.id);
        }

        public static string DeviceFile(string name) => System.IO.Path.Combine(Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath, name);

        // Waits for the shown page to list the row (grouped or not), then taps it as the platform does, or the info button on it.
        public static void TapRow(string text, bool infoButton = false)
        {
            AppHost.WaitFor(() => ShownRows().Contains(text), "row " + text);
            ListView list = UI.Find<ListView>();
            if (infoButton) { UI.TapButtonIn(UI.Cell(list, o => Name(o) == text)); return; }
            AppHost.RunOnMain(() =>
            {
                var groups = list.IsGroupingEnabled ? ((IEnumerable)list.ItemsSource).Cast<IEnumerable>().ToList() : new() { (IEnumerable)list.ItemsSource };
                int g = groups.FindIndex(x => x.Cast<object>().Any(o => Name(o) == text));
                list.NotifyRowTapped(g, groups[g].Cast<object>().ToList().FindIndex(o => Name(o) == text), null);
            });
        }

        static string Name(object row) => row is BranoVikNode n ? n.name : ((BranoVikContactUser)row).login;

        // The rows of the shown page's list (on the main thread, e.g. in a WaitFor condition).
        public static string[] ShownRows()
        {
            ListView list = UI.Tree(Platform.CurrentPage).OfType<ListView>().FirstOrDefault();
            return list?.ItemsSource == null ? new string[0] : (list.IsGroupingEnabled ? ((IEnumerable)list.ItemsSource).Cast<IEnumerable>().SelectMany(x => x.Cast<object>())
                : ((IEnumerable)list.ItemsSource).Cast<object>()).Select(Name).ToArray();
        }

        public static string[] Rows() => AppHost.RunOnMain(ShownRows);
    }
}
