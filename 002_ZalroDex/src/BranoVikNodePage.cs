/*
 * Shows the children of one node, or a list of search results, as a grouped pull-to-refresh list
 * split into folders and files, with an optional search bar and a notifications toolbar button.
 * Both constructors fill the same fields, then BuildData fills allNodes, nodes and groupNodes from
 * the given list, and ConstructPage binds the ListView to groupNodes, so later BuildData calls
 * redraw through that observable collection. A search pushes a new instance built from the
 * results, and a refresh reloads the root node from the controller and rebuilds the groups. Search
 * bar, list and notification button are bound to the inverse of IsBusy, so they are disabled while
 * the page is locked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Xamarin.Forms;

namespace ZalroDex
{
    public class BranoVikNodePage : BusyContentPage
    {
        /// <summary>
        /// The node whose children are listed; null on search-results pages, and replaced by the
        /// freshly fetched node on each successful refresh.
        /// </summary>
        private BranoVikNode rootNode;

        private List<BranoVikNode> allNodes;
        /// <summary>
        /// Receives the incoming list unsorted and supplies the sorted order through GetSortedData
        /// before the items are split into groups.
        /// </summary>
        private BranoVikNodeCollection nodes ;
        /// <summary>
        /// ItemsSource of the list; holds at most two groups, folders before files, and an empty
        /// group is never added, so no empty header is shown.
        /// </summary>
        private ObservableCollection<BranoVikNodeCollection> groupNodes;

        private ListView lstNodes;
		private ToolbarItem tbiNotifications;

        /// <summary>
        /// Initialised before either constructor body runs, false while no user is set; the
        /// search-results constructor then forces it to true.
        /// </summary>
        private Boolean hideSearchBar = BranoVikClientController.GetInstance().me?.IsOverloaded() == true;

        public BranoVikNodePage(BranoVikNode node, String forceTitle = null) : base(true)
        {
            BranoVikClientController clientController = BranoVikClientController.GetInstance();

            // Viewing the current user's own root node renames that node object in place and
            // overrides any caller-supplied title with the upper-cased label.
            if (clientController.me != null && clientController.me.node != null && node.id == clientController.me.node.id) 
            {
                node.name = Translation.BranoVikLoc.AllMyFiles;
                forceTitle = Translation.BranoVikLoc.AllMyFiles.ToUpper();
            }
   
            groupNodes = new ObservableCollection<BranoVikNodeCollection>();

            rootNode = node;
            // Title defaults to the node name; OverrideTitle replaces it only with a non-empty
            // forceTitle.
            Title = node.name;

            OverrideTitle(forceTitle);
            
            SetupToolbar();

            allNodes = new List<BranoVikNode>();
            // Must exist before BuildData runs, because BuildData clears it first.
            nodes = new BranoVikNodeCollection(node.name);

            // A node without a child list shows an empty page.
            BuildData(node.nodes ?? new List<BranoVikNode>(), false);

            ConstructPage();
        }

        public BranoVikNodePage(List<BranoVikNode> resultNodes, String forceTitle = null) : base(true)
        {
            groupNodes = new ObservableCollection<BranoVikNodeCollection>();

            // A null root makes RefreshData return at once, so pull-to-refresh on a results page
            // reloads nothing.
            rootNode = null;

            OverrideTitle(forceTitle);

            SetupToolbar();
            hideSearchBar = true;

            allNodes = new List<BranoVikNode>();
            nodes = new BranoVikNodeCollection(forceTitle);

            BuildData(resultNodes, false);

            ConstructPage();
        }

        private void OverrideTitle(String title)
        {
            // Null and "" both leave the current Title; for example a node page given "" keeps
            // node.name.
            if (title != null && !"".Equals(title))
            {
                Title = title;
            }
        }

		private void SetupToolbar()
		{
			// Empty back title so the page pushed on top shows a back button without text.
			NavigationPage.SetBackButtonTitle(this, "");
			NavigationPage.SetTitleIconImageSource(this, "blanc.png");
			addNotificationIconIfNeeded();
		}

        /// <summary>
        /// Clears all three collections before filling, so a second call such as the one in
        /// RefreshData replaces the groups rather than appending to them.
        /// </summary>
        private void BuildData(List<BranoVikNode> listNodes, Boolean forceRefresh = false)
        {
            allNodes.Clear();
            nodes.Clear();
            groupNodes.Clear();
            
            foreach (BranoVikNode n in listNodes)
            {
                allNodes.Add(n);
                nodes.Add(n);
            }

            BranoVikNodeCollection folders = new BranoVikNodeCollection(Translation.BranoVikLoc.Folders);
            BranoVikNodeCollection files = new BranoVikNodeCollection(Translation.BranoVikLoc.Files);

            // Sorting before the split means each group keeps the sorted order.
            List<BranoVikNode> sortedNodes = nodes.GetSortedData();

            foreach (BranoVikNode n in sortedNodes)
			{
                // Only the exact, case-sensitive string "folder" counts; types "folder", "Folder"
                // and "pdf" give one folder and two files.
                if (n.type == "folder")
                {
                    folders.Add(n);
                }
                else
                {
                    files.Add(n);
                }
			}

            if (folders.Count > 0)
            {
                groupNodes.Add(folders);
            }

            if (files.Count > 0)
            {
                groupNodes.Add(files);
            }
        }

        private void ConstructPage()
        {
			// Built once; later changes reach the screen because groupNodes is observable.
			lstNodes = new ListView
            {
                BindingContext = this,
                ItemsSource = groupNodes,
                GroupDisplayBinding = new Binding("Title"),
                GroupHeaderTemplate = new DataTemplate(typeof(ContactHeaderCell)),
                IsGroupingEnabled = true,
                IsPullToRefreshEnabled = true,
                BackgroundColor = BranovikColor.GrayLight,
                SeparatorColor = BranovikColor.GrayLight,
                SeparatorVisibility = SeparatorVisibility.Default,
                ItemTemplate = new DataTemplate(() =>
                {
                    return new BranoVikNodeViewCell(this,BranoVikNodeViewMode.BranoVikNodeOnline);
                })
            };
            lstNodes.Refreshing += RefreshData;
            lstNodes.HasUnevenRows = true;

            // Selection is cleared as soon as it happens, so no row stays highlighted and the same
            // row can be selected again.
            lstNodes.ItemSelected += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };

            var contentStack = new StackLayout 
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { lstNodes }
            };

            var searchBar = new BranoVikSearchBar
            {
                BindingContext = this,
                Placeholder = Translation.BranoVikLoc.PlaceholderSearchFiles,
                BackgroundColor = Color.Transparent
            };
            searchBar.SearchButtonPressed += OnSearchBarButtonPressed;
            searchBar.SetBinding(IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, BusyContentPage.NotConverter));
            searchBar.HeightRequest = SizeHelper.LineHeight;

            stckMain = new StackLayout 
            {
                BindingContext = this,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
				Spacing = 0,
                BackgroundColor = BranovikColor.GrayLight
            };

            StackLayout layout = stckMain as StackLayout;
            // The negative spacing pulls the list two units up under the search bar; without the
            // bar the spacing stays 0.
            if (!hideSearchBar) { 
                layout.Children.Add(searchBar);
                layout.Spacing = -2;
            }
            layout.Children.Add(contentStack);

            lstNodes.SetBinding(IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, BusyContentPage.NotConverter));

            Prepare();
        }

        /// <summary>
        /// Runs each time the page appears, so the invite lookup repeats and the notification icon
        /// is updated after returning from another page.
        /// </summary>
        protected override void OnAppearing()
        {
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetTitleIconImageSource(this, "blanc.png");
			addNotificationIconIfNeeded();
        }
			
		/// <summary>
		/// Errors are shown as alerts here because an async void caller cannot catch them;
		/// forceRefresh is passed on to GetInvites.
		/// </summary>
		private async void addNotificationIconIfNeeded(Boolean forceRefresh = false)
		{
            try 
            {
                List<BranoVikContact> invites = await BranoVikClientController.GetInstance().GetInvites(this,true, forceRefresh);

				// Clearing first keeps repeated calls from the constructor, OnAppearing and
				// refresh from stacking duplicate icons, and removes the icon once no invites
				// remain.
				ToolbarItems.Clear();
				if (invites.Count > 0)
				{
                    tbiNotifications = new ToolbarItem() { Text="", IconImageSource="white_notification.png" };
                    tbiNotifications.Clicked += OnButtonNotificationsClicked;
                    tbiNotifications.SetBinding(IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, BusyContentPage.NotConverter));
                    ToolbarItems.Add(tbiNotifications);
				}
            }
            catch (BranoVikErrorNoNetwork)
            {
                BranoVikClientController.DisplayNoNetworkAlert(this);
            }
            catch (Exception ex)
            {
                BranoVikClientController.DisplayUnknownError(this, ex);
            }
		}

        private async void OnSearchBarButtonPressed(object sender, EventArgs args)
        {
            try
			{
                // Lock before the request and Unlock in finally, so the page is re-enabled on
                // results, on no results and on errors.
                Lock();
                var searchBar = (SearchBar)sender;
                // Lower-cased text is sent and also used in the results title; a bar never typed
                // in searches for "".
                String searchText = (searchBar.Text ?? "").ToLower();
                List<BranoVikNode> nodes = await BranoVikClientController.GetInstance().SearchNodes(this, searchText);
                // A null or empty result shows an alert instead of pushing a page; a search for
                // "Report" sends "report" and titles the results page Search plus " report".
                if (nodes != null && nodes.Count > 0)
                {
                    var nextPage = new BranoVikNodePage(nodes, Translation.BranoVikLoc.Search + " " + searchText);
                    await Navigation.PushAsync(nextPage);
                }
                else
                {
					await DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.ContentNotFound, Translation.BranoVikLoc.OK);
                }
			}
			catch (BranoVikErrorNoNetwork)
			{
				BranoVikClientController.DisplayNoNetworkAlert(this);
			}
			catch (Exception ex)
			{
				BranoVikClientController.DisplayUnknownError(this, ex);
			}
			finally
			{
				Unlock();
			}
        }

        public void OnButtonNotificationsClicked(Object sender, EventArgs e)
        {
            // The push is not awaited, so the handler returns before navigation completes.
            Navigation.PushAsync(new NotificationsPage());
        }

        public async void RefreshData(Object sender, EventArgs e)
		{
			try
			{
				if (rootNode == null)
				{
					return;
				}
				Lock();
                rootNode = await BranoVikClientController.GetInstance().GetNodeById(this,rootNode.id, true);
                // With no children the previous list stays on screen; finally still stops the
                // spinner and unlocks.
                if (rootNode.nodes == null)
                {
                    return;
                }
                BuildData(rootNode.nodes);
				lstNodes.IsRefreshing = false;
				// A refresh also forces a fresh invite lookup for the toolbar icon.
				addNotificationIconIfNeeded(true);
			}
			catch (BranoVikErrorNoNetwork)
			{
				BranoVikClientController.DisplayNoNetworkAlert(this);
				return;
			}
			catch (Exception ex)
			{
				BranoVikClientController.DisplayUnknownError(this, ex);
				return;
			}
			finally
			{
				lstNodes.IsRefreshing = false;
				Unlock();
			}
		}
    }
}
