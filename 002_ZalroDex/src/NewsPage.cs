/*
 * Shows a news feed as a grouped list: each news entry becomes one group of nodes, titled with the
 * login and avatar of the matching contact. The constructor builds the layout once and starts an
 * asynchronous load through RetrieveData. Pull-to-refresh clears the list, reloads news, forces a
 * contacts refresh and rebuilds the notification toolbar icon. Loading and searching are wrapped
 * in Lock/Unlock, and the interactive controls bind IsEnabled to IsBusy through
 * BusyContentPage.NotConverter. When the current user IsOverloaded, news is never fetched, the
 * search bar is hidden, and a recovery message with a reactivate button replaces the empty-list
 * label.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Clipboard;
using Translation;
using Xamarin.Forms;

namespace ZalroDex
{
    public class NewsPage : BusyContentPage
    {
        /// <summary>
        /// Each constructor overwrites this, so GetInstance returns the most recently constructed
        /// page, or null before any has been built.
        /// </summary>
        private static NewsPage instance;

        ObservableCollection<BranoVikNodeCollection> allNodes;
        
        ListView lstNews;
        ToolbarItem tbiNotifications;

        /// <summary>
        /// The parameterless constructor stores this value, and RetrieveData passes it to GetNews
        /// as the user id.
        /// </summary>
        const int NO_USERID = 0;
        int userId;

        BranoVikEntries news;

        public static NewsPage GetInstance() => instance;

        public int GetUserId() => userId;

        public NewsPage() : base(true)
        {
            instance = this;
            userId = NO_USERID;
            Construct();
        }

        public NewsPage(int userId) : base(true)
        {
            instance = this;
            this.userId = userId;
            Construct();
        }

        void Construct()
        {
            Title = BranoVikLoc.News.ToUpper();
            BackgroundColor = BranovikColor.GrayLight;
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetTitleIconImageSource(this, "blanc.png");
            addNotificationIconIfNeeded();

			// Created before the list and the empty label are built, because both bind to this
			// same collection.
			allNodes = new ObservableCollection<BranoVikNodeCollection>();

			SearchBar searchBar = new BranoVikSearchBar()
			{
				BindingContext = this,
				Placeholder = BranoVikLoc.PlaceholderSearchFiles,
				BackgroundColor = Color.Transparent,
			};
			searchBar.SearchButtonPressed += OnSearchBarButtonPressed;
			// While the page is busy the search bar is disabled, so a second search cannot start.
			searchBar.SetBinding(IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, BusyContentPage.NotConverter));
			searchBar.HeightRequest = SizeHelper.LineHeight;

			lstNews = new ListView()
			{
				BindingContext = this,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = BranovikColor.GrayLight,
				IsPullToRefreshEnabled = true,
				ItemsSource = allNodes,
				ItemTemplate = new DataTemplate(() => {
					// Every row is a node cell in online mode that receives this page.
					return new BranoVikNodeViewCell(this, BranoVikNodeViewMode.BranoVikNodeOnline);
				}),
				SeparatorVisibility = SeparatorVisibility.Default,
				SeparatorColor = BranovikColor.GrayLight,

				GroupDisplayBinding = new Binding { Path = "Title" },
				IsGroupingEnabled = true,
				GroupHeaderTemplate = new DataTemplate(typeof(NewsHeaderCell)),

				HasUnevenRows = true,
			};
			// Clearing the selection lets the same row fire ItemSelected again on a later tap, and
			// leaves no row highlighted.
			lstNews.ItemSelected += (sender, e) => {
				((ListView)sender).SelectedItem = null;
			};

			Label label = new Label()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				HeightRequest = SizeHelper.LineHeight,
				VerticalTextAlignment = TextAlignment.End,
				Text = BranoVikLoc.NoNews,
				BindingContext = allNodes,
			};
			// ObservableCollection raises a change notification for Count, so the label shows only
			// while allNodes is empty and hides as soon as a group is added.
			label.SetBinding(IsVisibleProperty, new Binding("Count", BindingMode.Default,
				ValueConverter.OneWay((int count) => count == 0)));

            BranoVikUser user = BranoVikClientController.GetInstance().me;
            DateTime epoch = new DateTime(1970, 1, 1);
            // unlimitedUntil counts seconds from 1970-01-01. For example, 86400 gives 2 January
            // 1970, and a null value falls back to 0, which gives the epoch itself; "D" formats it
            // as a long date.
            DateTime date = epoch.AddSeconds(user.unlimitedUntil.GetValueOrDefault());
            Label overload = new Label()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = String.Format(BranoVikLoc.IsRecoveryMessage, date.ToString("D"))
            };

            Button reactivate = new Button()
            {
                Text = BranoVikLoc.Reactivate,
                Font = Font.SystemFontOfSize(NamedSize.Large),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            reactivate.Clicked += async (object sender, EventArgs e) => {
                BuyPage page = new BuyPage();
                await Navigation.PushAsync(page);
            };

			StackLayout overloadSublayout = new StackLayout()
			{
                BindingContext = this,
				Orientation = StackOrientation.Vertical,
			    HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = BranovikColor.GrayLight,
                Padding = 0
			};

            // Overloaded users get the recovery message and the reactivate button in place of the
            // no-news label, and they cannot search.
            if (BranoVikClientController.GetInstance().me.IsOverloaded()) {
                overloadSublayout.Children.Add(overload);
                overloadSublayout.Children.Add(reactivate);
                searchBar.IsVisible = false;
            }
            else {
                overloadSublayout.Children.Add(label);
            }

			StackLayout overallLayout = new StackLayout()
			{
				BindingContext = this,
				Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = BranovikColor.GrayLight
			};
            overallLayout.Children.Add(overloadSublayout);
            overallLayout.Children.Add(lstNews);

			// Spacing of -2 makes the search bar and the content below it overlap by two units.
			stckMain = new StackLayout()
            {
                BindingContext = this,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = -2,
                Children =
                {
                    searchBar,
                    overallLayout
                }
			};

			lstNews.Refreshing += RefreshData;
			lstNews.SetBinding(IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, BusyContentPage.NotConverter));
			searchBar.SetBinding(IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, BusyContentPage.NotConverter));

			// Prepare runs only after stckMain has been assigned.
			Prepare();

            // The load is started without awaiting it, so the page can appear before the news
            // arrives.
            AsyncHelper.execAsync(async (Page page) => {
                await RetrieveData();
            }, this, false);
		}

        /// <summary>
        /// Because this is async void, every exception has to be handled here; callers cannot
        /// observe a failure.
        /// </summary>
        async void addNotificationIconIfNeeded(bool forceRefresh = false)
        {
			try
			{
				List<BranoVikContact> contacts = await BranoVikClientController.GetInstance().GetInvites(this, true, forceRefresh);
				// The toolbar is cleared before the icon is re-added, so repeated calls from
				// OnAppearing never stack duplicate icons.
				ToolbarItems.Clear();
				// The notification icon exists only while there is at least one invite.
				if (contacts.Count > 0)
				{
					tbiNotifications = new ToolbarItem() { Text = "" };
					tbiNotifications.IconImageSource = "white_notification.png";
					tbiNotifications.Clicked += OnButtonNotificationsClicked;
					tbiNotifications.SetBinding(IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, BusyContentPage.NotConverter));
					ToolbarItems.Add(tbiNotifications);
				}
			}
			catch (BranoVikErrorNoNetwork)
            {
                BranoVikClientController.DisplayNoNetworkAlert(this, false);
            }
			catch (Exception exn)
			{
				BranoVikClientController.DisplayUnknownError(this, exn);
			}
        }

		protected override void OnAppearing()
        {
            base.OnAppearing();
            addNotificationIconIfNeeded();
        }

		public async void RefreshData(object sender, EventArgs e)
		{
			try
			{
                // RetrieveData only appends groups, so without this clear a refresh would
                // duplicate every entry.
                allNodes.Clear();
                await RetrieveData(true);
                // Contacts are refreshed with force only after the news groups are built; those
                // groups used whatever contacts were already available.
                await BranoVikClientController.GetInstance().GetContacts(this, true);
                addNotificationIconIfNeeded(true);
			}
            catch (BranoVikErrorNoNetwork)
            {
                BranoVikClientController.DisplayNoNetworkAlert(this, false);
            }
			catch (Exception exn)
			{
				BranoVikClientController.DisplayUnknownError(this, exn);
			}
			finally
			{
				// Also after an exception, so the pull-to-refresh spinner always stops.
				lstNews.IsRefreshing = false;
			}
		}

		public async Task RetrieveData(bool forceRefresh = false)
		{
			try
			{
                // Unlock in the finally block balances this Lock on every path, including when an
                // exception is caught.
                Lock();

				if (BranoVikClientController.GetInstance().me.IsOverloaded())
				{
					// With news set to null nothing is added, and the list stays as it was.
					news = null;
				}
				else
				{
					news = await BranoVikClientController.GetInstance().GetNews(this, userId, forceRefresh);
				}

                if (news != null)
                {
                    List<BranoVikEntry> entries = news.entries;
					if (entries != null)
					{
                        // The list is detached while groups are added and reattached afterwards,
                        // so it does not react to each individual insert.
                        lstNews.ItemsSource = null;
						// Newest first: an entry with start 300 is listed before one with start
						// 100.
						entries = entries.OrderByDescending(x => x.start).ToList();
						foreach (BranoVikEntry entry in entries)
						{
							string username = "";
							string imageUrl = null;
                            // Contacts are requested once per entry without forcing a refresh. If
                            // no contact matches ownerId, the group gets an empty title and a null
                            // image; if several match, the last one wins.
                            List<BranoVikContact> contacts = await BranoVikClientController.GetInstance().GetContacts(this, false);
							foreach (BranoVikContact contact in contacts)
							{
								if (entry.ownerId == contact.user.id)
								{
									username = contact.user.login;
									imageUrl = contact.user.bigAvatarUrl;
								}
							}
                            BranoVikNodeCollection nodeCollection = new BranoVikNodeCollection(username, imageUrl);
							foreach (BranoVikNode node in entry.nodes) {
                                nodeCollection.Add(node);
                            }
                            allNodes.Add(nodeCollection);
						}
                        lstNews.ItemsSource = allNodes;

						// These settings repeat the grouping configuration from the constructor
						// after ItemsSource has been reassigned.
						lstNews.GroupDisplayBinding = new Binding { Path = "Title" };
						lstNews.IsGroupingEnabled = true;
						lstNews.GroupHeaderTemplate = new DataTemplate(typeof(NewsHeaderCell));
						lstNews.HasUnevenRows = true;
					}
                }
			}
			catch (BranoVikErrorNoNetwork)
			{
				BranoVikClientController.DisplayNoNetworkAlert(this, false);
			}
			catch (Exception exn)
			{
				BranoVikClientController.DisplayUnknownError(this, exn);
			}
			finally
			{
                Unlock();
			}
		}

        async void OnSearchBarButtonPressed(object sender, EventArgs args)
        {
			try
			{
                Lock();
				SearchBar searchBar = (SearchBar)sender;
				// Search text is lowercased before it is sent and before it appears in the results
				// page title; a bar never typed in searches for "".
				string searchText = (searchBar.Text ?? "").ToLower();
                // The page stays locked during the request, which disables the search bar through
                // its IsBusy binding.
                List<BranoVikNode> searchResults = await BranoVikClientController.GetInstance().SearchNodes(this, searchText);
				// A null result and an empty result both lead to the "content not found" alert,
				// and no page is pushed.
				if (searchResults != null && searchResults.Count > 0)
				{
                    // For example, a search for "cats" produces a results page titled with the
                    // localized Search text followed by "cats".
                    await Navigation.PushAsync(new BranoVikNodePage(searchResults, BranoVikLoc.Search + " " + searchText));
				}
				else
				{
					await DisplayAlert(BranoVikLoc.Error, BranoVikLoc.ContentNotFound, BranoVikLoc.OK);
				}
			}
			catch (BranoVikErrorNoNetwork)
			{
				BranoVikClientController.DisplayNoNetworkAlert(this, false);
			}
			catch (Exception exn)
			{
				BranoVikClientController.DisplayUnknownError(this, exn);
			}
			finally
			{
				Unlock();
			}
        }

        /// <summary>
        /// The returned navigation task is not awaited.
        /// </summary>
        public void OnButtonNotificationsClicked(object sender, EventArgs e) => Navigation.PushAsync(new NotificationsPage());
    }
}
