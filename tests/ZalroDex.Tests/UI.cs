using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ZalroDex.Tests
{
    // What a user sees and touches: the elements of the shown page.
    public static class UI
    {
        public static IEnumerable<Element> Tree(Element root) =>
            new[] { root }.Concat(((IElementController)root).LogicalChildren.SelectMany(Tree));

        public static T Find<T>(Func<T, bool> match = null) where T : Element =>
            AppHost.RunOnMain(() => Tree(Platform.CurrentPage).OfType<T>().FirstOrDefault(e => match == null || match(e)))
            ?? throw new InvalidOperationException("No " + typeof(T).Name + " on " + AppHost.RunOnMain(() => Platform.CurrentPage?.GetType().Name));

        public static Entry Entry(string placeholder) => Find<Entry>(e => e.Placeholder == placeholder);

        public static void Type(string placeholder, string text) { Entry entry = Entry(placeholder); AppHost.RunOnMain(() => entry.Text = text); }

        public static void Tap(string text) { Button button = Find<Button>(b => b.Text?.Trim() == text); AppHost.RunOnMain(() => button.SendClicked()); }

        // A tap on the view (DetailAction, tappable row) holding a label of that text, once it is shown.
        public static void TapText(string text)
        {
            View view = null;
            AppHost.WaitFor(() => (view = Tree(Platform.CurrentPage).OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
                && Tree(v).OfType<Label>().Any(l => l.Text == text))) != null, "tappable " + text);
            AppHost.RunOnMain(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));
        }

        public static void TapToolbar(Page page, Func<ToolbarItem, bool> match) =>
            AppHost.RunOnMain(() => ((IMenuItemController)page.ToolbarItems.First(match)).Activate());

        // A tap on the row of a (not grouped) list showing that item.
        public static void TapRow(ListView list, object item) =>
            AppHost.RunOnMain(() => list.NotifyRowTapped(list.ItemsSource.Cast<object>().ToList().IndexOf(item), null));

        // The cell the list makes from its template for the first item that matches (grouped or not).
        public static Cell Cell(ListView list, Func<object, bool> match) => AppHost.RunOnMain(() =>
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            IEnumerable<Cell> cells = list.IsGroupingEnabled ? Enumerable.Range(0, items.Count).SelectMany(g => items.GetGroup(g)) : items;
            return cells.First(c => match(c.BindingContext));
        });

        public static void TapButtonIn(Cell cell) => AppHost.RunOnMain(() => Tree(cell).OfType<Button>().First().SendClicked());

        // Opens a page of RootPage's menu by its title, as a tap on the menu row does.
        public static T OpenMenu<T>(string title) where T : Page
        {
            var menu = AppHost.RunOnMain(() => ((MenuPage)((RootPage)Application.Current.MainPage).Master).Menu);
            TapRow(menu, menu.Items.First(i => i.Title == title.ToUpper()));
            return WaitForPage<T>();
        }

        public static void Search(SearchBar bar, string text) => AppHost.RunOnMain(() => { bar.Text = text; ((ISearchBarController)bar).OnSearchButtonPressed(); });

        // The message of an alert that AppHost.AnswerNextAlert answers, once shown.
        public static string Message(System.Threading.Tasks.Task<Xamarin.Forms.Internals.AlertArguments> alert) =>
            alert.Wait(AppHost.Timeout) ? alert.Result.Message : throw new TimeoutException("No alert shown");

        // Answers the next n alerts; the task gives their messages once all were shown.
        public static System.Threading.Tasks.Task<string[]> AnswerAlerts(int n, bool accept = true)
        {
            var messages = new List<string>();
            var done = new System.Threading.Tasks.TaskCompletionSource<string[]>(System.Threading.Tasks.TaskCreationOptions.RunContinuationsAsynchronously);
            var subscriber = new object();
            lock (answerers) answerers.Add(subscriber);
            AppHost.RunOnMain(() => MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(subscriber, Page.AlertSignalName, (p, a) =>
            {
                messages.Add(a.Message);
                if (messages.Count == n)
                {
                    MessagingCenter.Unsubscribe<Page, Xamarin.Forms.Internals.AlertArguments>(subscriber, Page.AlertSignalName);
                    lock (answerers) answerers.Remove(subscriber);
                    done.TrySetResult(messages.ToArray());
                }
                a.SetResult(accept);
            }));
            return done.Task;
        }
        static readonly List<object> answerers = new List<object>();

        public static string[] Messages(System.Threading.Tasks.Task<string[]> alerts) =>
            alerts.Wait(AppHost.Timeout) ? alerts.Result : throw new TimeoutException("Alerts not shown");

        public static T WaitForPage<T>() where T : Page
        {
            T page = null;
            AppHost.WaitFor(() => (page = Platform.CurrentPage as T) != null, typeof(T).Name);
            return page;
        }
    }
}
