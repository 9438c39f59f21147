// Stands in for the Xamarin.Forms Android platform: the INavigation behind Application.NavigationProxy (modal stack),
// following the page shown (appearing/disappearing, renderers of its elements) and printing pages and alerts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class Platform : INavigation, MessageQueue.IIdleHandler
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static Platform active;
        readonly Context context;
        readonly ViewGroup root;
        readonly Application application;
        readonly List<Page> modals = new List<Page>();
        List<Page> shown = new List<Page>();

        // The page actually visible: top modal, else the main page, down through navigation/flyout/tabbed containers.
        public static Page CurrentPage { get; private set; }
        // Raised on the main thread each time another page becomes the one shown.
        public static event Action<Page> PageShown;

        public static IVisualElementRenderer GetRenderer(VisualElement element) => renderers.TryGetValue(element, out IVisualElementRenderer r) ? r : null;

        internal Platform(Context context, ViewGroup root, Application application)
        {
            this.context = context;
            this.root = root;
            this.application = application;
            active = this;
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) SetPage(); };
            application.DescendantAdded += (s, e) => { if (e.Element is VisualElement v && IsOnShownPage(v)) Render(v); };
            // Alerts and action sheets are only printed here and their arguments never get a
            // result, so an awaited DisplayAlert or DisplayActionSheet does not complete;
            // Xamarin.Forms shows an Android dialog and sets the result from the button tapped.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => Print("Alert: " + a.Title + ": " + a.Message));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => Print("ActionSheet: " + a.Title + ": " + string.Join(" | ", a.Buttons)));
            // Besides the changes seen directly, the shown page is checked each time the main looper goes idle.
            Looper.MainLooper.Queue.AddIdleHandler(this);
            SetPage();
        }

        // One Forms window per process: the platform of the activity destroyed (or replaced) stops following its app.
        internal void Dispose()
        {
            if (active == this) active = null;
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
        }

        void SetPage()
        {
            modals.Clear();
            application.NavigationProxy.Inner = this;
            Update();
        }

        void Print(string line) { if (active == this) Console.WriteLine(line); }

        bool MessageQueue.IIdleHandler.QueueIdle() { Update(); return active == this; }

        void Update()
        {
            if (active != this) return;
            var chain = new List<Page>();
            for (Page p = modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage; p != null;)
            {
                chain.Add(p);
                p = p is FlyoutPage f ? f.Detail : (p as IPageContainer<Page>)?.CurrentPage;
            }
            if (chain.SequenceEqual(shown)) return;
            List<Page> old = shown;
            shown = chain;
            foreach (Page p in Enumerable.Reverse(old)) if (!chain.Contains(p)) p.SendDisappearing();
            foreach (Page p in chain) { p.IsPlatformEnabled = true; if (!old.Contains(p)) p.SendAppearing(); }
            Page top = chain.LastOrDefault();
            if (top == CurrentPage) return;
            CurrentPage = top;
            root.RemoveAllViews();
            if (top == null) return;
            Console.WriteLine("Page: " + (string.IsNullOrEmpty(top.Title) ? top.GetType().Name : top.Title));
            Render(top);
            PageShown?.Invoke(top);
        }

        bool IsOnShownPage(Element e)
        {
            while (e != null && e != CurrentPage) e = e.Parent;
            return e != null;
        }

        // Creates (once per element) the exported renderer of each element of the tree and puts its view on screen.
        void Render(Element element)
        {
            if (element is VisualElement v)
            {
                // As when the element gets its native view: pending alerts of a page are sent from then on.
                v.IsPlatformEnabled = true;
                IVisualElementRenderer r = GetRenderer(v);
                Type type = r == null ? Registrar.Registered.GetHandlerType(v.GetType()) : null;
                if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
                {
                    r = (IVisualElementRenderer)Activator.CreateInstance(type, context);
                    renderers.Add(v, r);
                    r.SetElement(v);
                }
                // Every renderer's view is added straight to the activity's layout, side by side,
                // unlike Xamarin.Forms, which nests each child renderer's view inside its parent's
                // and lays them out by the Forms bounds.
                if (r != null && r.View.Parent == null) root.AddView(r.View);
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList()) Render(child);
        }

        IReadOnlyList<Page> INavigation.ModalStack => modals.ToList();
        IReadOnlyList<Page> INavigation.NavigationStack => new List<Page>();

        Task INavigation.PushModalAsync(Page modal) => ((INavigation)this).PushModalAsync(modal, true);
        Task INavigation.PushModalAsync(Page modal, bool animated)
        {
            // The task completes at once here, with no animation, even when animated is true;
            // Xamarin.Forms completes it after the modal's transition.
            modals.Add(modal);
            Update();
            return Task.CompletedTask;
        }

        Task<Page> INavigation.PopModalAsync() => ((INavigation)this).PopModalAsync(true);
        Task<Page> INavigation.PopModalAsync(bool animated)
        {
            if (modals.Count == 0) throw new InvalidOperationException("PopModal must not be called if ModalStack is empty");
            Page modal = modals[modals.Count - 1];
            modals.RemoveAt(modals.Count - 1);
            Update();
            return Task.FromResult(modal);
        }

        void INavigation.InsertPageBefore(Page page, Page before) => throw new InvalidOperationException("InsertPageBefore is not supported globally on Android, please use a NavigationPage.");
        Task<Page> INavigation.PopAsync() => ((INavigation)this).PopAsync(true);
        Task<Page> INavigation.PopAsync(bool animated) => throw new InvalidOperationException("PopAsync is not supported globally on Android, please use a NavigationPage.");
        Task INavigation.PopToRootAsync() => ((INavigation)this).PopToRootAsync(true);
        Task INavigation.PopToRootAsync(bool animated) => throw new InvalidOperationException("PopToRootAsync is not supported globally on Android, please use a NavigationPage.");
        Task INavigation.PushAsync(Page root) => ((INavigation)this).PushAsync(root, true);
        Task INavigation.PushAsync(Page root, bool animated) => throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        void INavigation.RemovePage(Page page) => throw new InvalidOperationException("RemovePage is not supported globally on Android, please use a NavigationPage.");
    }
}
