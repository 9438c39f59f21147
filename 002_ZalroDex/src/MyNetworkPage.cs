/*
 * Shows the signed-in user and their contacts in a grouped list, with a search bar that looks up
 * nodes and a toolbar bell that appears only while invites exist. The constructor builds the
 * search bar and outer layouts, then starts the data load and the invite check in the background;
 * OnAppearing runs both again. RetrieveData fetches contacts, splits the sorted users into a "Me"
 * group and a contacts group, and calls BuildList, which throws away and rebuilds the ListView on
 * every load. Pull-to-refresh goes through RefreshData, which reloads the user first and forces
 * fresh fetches. Most handlers hold Lock until a finally block calls Unlock, and they turn
 * failures into alerts instead of letting them escape.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace ZalroDex
{
	/// <summary>
	/// Page allowing users to view their networks and notifications
	/// </summary>
    public class MyNetworkPage : BusyContentPage
    {
		/// <summary>
		/// Last fetched contacts; replaced by an empty list when the user is overloaded, so only
		/// the user's own row is shown.
		/// </summary>
		List<BranoVikContact> contacts;
		/// <summary>
		/// Rebuilt on every load as the user followed by each contact's user.
		/// </summary>
		List<BranoVikContactUser> myNetworkUsers;
		/// <summary>
		/// Flat collection of the same users, used only to get the sort order before they are split
		/// into display groups.
		/// </summary>
		BranoVikContactUserCollection users;

		SearchBar searchBar;
		/// <summary>
		/// Recreated by each BuildList call, so code touching it after a load reaches the newest
		/// list.
		/// </summary>
		ListView lstContacts;
		ToolbarItem tbiNotifications;
		/// <summary>
		/// Holds the list and, for an overloaded user, the notice and reactivate button; it is
		/// emptied at the start of each build.
		/// </summary>
		StackLayout stckInner;

		/// <summary>
		/// Constructor
		/// </summary>
		public MyNetworkPage() : base(true)
        {
			this.Title = Translation.BranoVikLoc.MyNetwork.ToUpper();
			BackgroundColor = BranovikColor.GrayLight;
		
			NavigationPage.SetBackButtonTitle(this, "");
			NavigationPage.SetTitleIconImageSource(this, "blanc.png");

			// Not awaited, so the constructor returns before invites are known and the toolbar
			// fills in later.
			AsyncHelper.execAsync(async (page) =>
			{
				await addNotificationIconIfNeeded();
			}, this);

			myNetworkUsers = new List<BranoVikContactUser>();
			// Its title is never displayed because this collection is never used as a list source.
			users = new BranoVikContactUserCollection("");

			stckInner = new StackLayout()
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// BindingContext is the page so the IsBusy binding below resolves against the page.
			searchBar = new BranoVikSearchBar
			{
				Placeholder = Translation.BranoVikLoc.PlaceholderSearchFiles,
				BackgroundColor = BranovikColor.GrayLight,
				BindingContext = this
			};
			searchBar.SearchButtonPressed += OnSearchBarButtonPressed;
			searchBar.HeightRequest = SizeHelper.LineHeight;

			stckMain = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				BackgroundColor = BranovikColor.GrayLight,
				Spacing = -2,
				Children = { searchBar, stckInner },
				BindingContext = this
			};

			searchBar.IsVisible = true;

			// Tracks the page's IsBusy through NotConverter, the same way the list and the bell
			// item do.
			searchBar.SetBinding(SearchBar.IsEnabledProperty,
									  new Binding
									  {
										  Path = "IsBusy",
										  Converter = BusyContentPage.NotConverter,
										  Mode = BindingMode.Default
									  });
			Prepare();

			// The first display also fires OnAppearing, so this load and the one there both run
			// when the page opens.
			AsyncHelper.execAsync(async (Page) =>
			{
				await this.RetrieveData();
			}, this);
		}

		/// <summary>
		/// Overloading the OnAppearing page event
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Runs on every appearance, so coming back from a pushed page reloads the list and the
			// bell, with refresh false unlike pull-to-refresh.
			AsyncHelper.execAsync(async (Page) =>
			{
				await this.RetrieveData();
				await addNotificationIconIfNeeded();
			}, this);
		}

		/// <summary>
		/// Bind to refresh event to call BranoVik method and refresh UI
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public async void RefreshData(object sender, EventArgs e)
		{
			try
			{
				// The user is refreshed first so the overload check in RetrieveData sees current
				// data; an exception in any step skips the steps after it.
				await BranoVikClientController.GetInstance().RefreshMe();
				await RetrieveData(true);
				await this.addNotificationIconIfNeeded(true);
			}
			catch (BranoVikErrorNoNetwork exp)
			{
				BranoVikClientController.DisplayNoNetworkAlert(this);
			}
			catch (Exception exp)
			{
				BranoVikClientController.DisplayUnknownError(this, exp);
			}
			finally
			{
				// A successful reload replaces the list; a failed one leaves it, so its spinner is
				// stopped here.
				lstContacts.IsRefreshing = false;
			}
		}

		/// <summary>
		/// Display Notifications icon in the top banner
		/// </summary>
		async Task addNotificationIconIfNeeded(bool forceRefresh = false)
		{
			// forceRefresh is true only for pull-to-refresh.
			List<BranoVikContact> invites = await BranoVikClientController.GetInstance().GetInvites(this, true, forceRefresh);

			// Clearing first means repeated calls never stack bells, and a call that finds no
			// invites removes a bell shown earlier.
			this.ToolbarItems.Clear();
			if (invites.Count > 0)
			{
				// A new item is made on each call, so its Clicked handler is attached only once.
				tbiNotifications = new ToolbarItem();
				tbiNotifications.Text = "";
				tbiNotifications.IconImageSource = "white_notification.png";
				tbiNotifications.Clicked += OnButtonNotificationsClicked;
				tbiNotifications.SetBinding(ToolbarItem.IsEnabledProperty,
											  new Binding
											  {
												  Path = "IsBusy",
												  Converter = BusyContentPage.NotConverter,
												  Mode = BindingMode.Default
											  });

				this.ToolbarItems.Add(tbiNotifications);
			}
		}

		/// <summary>
		/// Build the ListView before populating
		/// </summary>
		void BuildList()
		{
			// Also removes the previous ListView, so each load starts with a fresh list, and its
			// handlers are attached exactly once per instance.
			stckInner.Children.Clear();

			lstContacts = new ListView
			{
				IsPullToRefreshEnabled = true,
				BindingContext = this,
				BackgroundColor = BranovikColor.GrayLight,
				ItemTemplate = new DataTemplate(() =>
				{
					// Image
					CachedImage avatarImage = new CachedImage
					{
						HeightRequest = SizeHelper.LineHeight - 2 * SizeHelper.Margin,
						WidthRequest = SizeHelper.LineHeight - 2 * SizeHelper.Margin,
						DownsampleToViewSize = true,
						RetryCount = 1,
						RetryDelay = 250,
						Transformations = { new CircleTransformation() }
					};
					// bigAvatarUrl, login and node come from the bound BranoVikContactUser; the
					// converters map them to image, color and text.
					avatarImage.SetBinding(CachedImage.SourceProperty, new Binding
					{
						Path = "bigAvatarUrl",
						Converter = BusyContentPage.ImageConverter
					});

					// Login of the user
					Label labelLogin = new Label()
					{
						LineBreakMode = LineBreakMode.TailTruncation
					};
					labelLogin.SetBinding(Label.TextProperty, "login");
					labelLogin.SetBinding(Label.TextColorProperty, new Binding
					{
						Path = "node",
						Converter = BusyContentPage.NodeColorConverter
					});

					// Files count
					Label labelNbFiles = new Label { FontSize = SizeHelper.FontSmall, TextColor = BranovikColor.GrayTxt };
					labelNbFiles.SetBinding(Label.TextProperty, new Binding
					{
						Path = "node.nbFiles",
						Converter = BusyContentPage.NumFilesConverter
					});

					// Size
					Label labelSize = new Label { FontSize = SizeHelper.FontSmall };
					labelSize.SetBinding(Label.TextProperty, new Binding
					{
						Path = "node.size",
						Converter = BusyContentPage.SizeConverter
					});
					labelSize.TextColor = BranovikColor.GrayTxt;

					// Info Button
					Button buttonInfo = new Button
					{
						ImageSource = "blue_info.png",
						BackgroundColor = Color.Transparent,
						VerticalOptions = LayoutOptions.FillAndExpand,
						HorizontalOptions = LayoutOptions.CenterAndExpand
					};
					// Every row's button shares this handler, which finds its own row by walking
					// up the parent chain.
					buttonInfo.Clicked += OnUserInfoButtonClicked;

					return new ViewCell
					{
						View = new StackLayout
						{
							Children = {
								new StackLayout{
									VerticalOptions = LayoutOptions.CenterAndExpand,
									HorizontalOptions = LayoutOptions.Center,
									Orientation = StackOrientation.Horizontal,
									Padding = new Thickness(SizeHelper.Margin, SizeHelper.Margin),
									Children = {avatarImage}
								},
								new StackLayout{
									VerticalOptions = LayoutOptions.CenterAndExpand,
									HorizontalOptions = LayoutOptions.FillAndExpand,
									Spacing = 0,
									Children = {labelLogin,
												new StackLayout{
													Orientation = StackOrientation.Horizontal,
													Children = {
															labelNbFiles,
															labelSize,
														}
													}
									}
								},
								new StackLayout
								{
									Orientation = StackOrientation.Horizontal,
									HorizontalOptions = LayoutOptions.EndAndExpand,
									VerticalOptions = LayoutOptions.FillAndExpand,
									BackgroundColor = Color.White,
									Children = {
										buttonInfo
									}
								}
							},
							HeightRequest = SizeHelper.LineHeight,
							Orientation = StackOrientation.Horizontal,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.FillAndExpand,
							BackgroundColor = Color.White
						}
					};
				})
			};

			// Selection is cleared at once so the same row can be tapped again; taps are handled
			// through ItemTapped.
			lstContacts.ItemSelected += (sender, e) => {
				((ListView)sender).SelectedItem = null;
			};

			lstContacts.Refreshing += RefreshData;
			lstContacts.ItemTapped += NavigateTo;
			lstContacts.HasUnevenRows = true;
			// The source is a collection of BranoVikContactUserCollection groups, and each group's
			// Title is shown through ContactHeaderCell.
			lstContacts.GroupDisplayBinding = new Binding { Path = "Title" };
			lstContacts.IsGroupingEnabled = true;
			lstContacts.GroupHeaderTemplate = new DataTemplate(typeof(ContactHeaderCell));
			lstContacts.SetBinding(ListView.IsEnabledProperty,
									  new Binding
									  {
										  Path = "IsBusy",
										  Converter = BusyContentPage.NotConverter,
										  Mode = BindingMode.Default
									  });
			lstContacts.SeparatorColor = BranovikColor.GrayLight;
			lstContacts.SeparatorVisibility = SeparatorVisibility.Default;

			stckInner.Children.Add(lstContacts);

			// RetrieveData has already emptied the contacts for an overloaded user, so here only
			// the "Me" group sits above the notice and button.
			if (BranoVikClientController.GetInstance().me.IsOverloaded())
			{
				// user is overloaded
				BranoVikUser user = BranoVikClientController.GetInstance().me;
				DateTime epoch = new DateTime(1970, 1, 1);
				// unlimitedUntil counts seconds since the Unix epoch; 86400 gives 2 January 1970,
				// and a null value gives the epoch itself.
				DateTime unlimitedUntil = epoch.AddSeconds(user.unlimitedUntil.GetValueOrDefault());

				Label lblPurge = new Label
				{
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.Start,
					HorizontalTextAlignment = TextAlignment.Center,
					Text = string.Format(Translation.BranoVikLoc.IsRecoveryMessage, unlimitedUntil.ToString("D"))
				};
				stckInner.Children.Add(lblPurge);

				Button reactivateButton = new Button
				{
					Text = Translation.BranoVikLoc.Reactivate,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					Font = Font.SystemFontOfSize(NamedSize.Large)
				};
				reactivateButton.Clicked += async (sender, e) =>
				{
					BuyPage buyPage = new BuyPage();
					await this.Navigation.PushAsync(buyPage);
				};

				stckInner.Children.Add(reactivateButton);
			}
			else
			{
				searchBar.IsVisible = true;
			}
		}

		/// <summary>
		/// Method to retrieve data from BranoVik and refresh the UI
		/// </summary>
		/// <param name="refresh"></param>
		/// <returns></returns>
		public async Task RetrieveData(bool refresh = false)
		{
			try
			{
				// Lock comes before any awaited fetch, and Unlock sits in finally so every exit
				// path, including errors, releases it.
				this.Lock();

				BranoVikUser me = BranoVikClientController.GetInstance().me;

				contacts = await BranoVikClientController.GetInstance().GetContacts(this, refresh);

				if (me.IsOverloaded())
				{
					contacts = new List<BranoVikContact>();
				}

				myNetworkUsers.Clear();
				users.Clear();

				// The user is added first, then each contact's user; the order shown to the user
				// comes from GetSortedData below.
				myNetworkUsers.Add(me);
				users.Add(me);
				foreach (BranoVikContact contact in contacts)
				{
					myNetworkUsers.Add(contact.user);
					users.Add(contact.user);
				}

				ObservableCollection<BranoVikContactUserCollection> userCollection = new ObservableCollection<BranoVikContactUserCollection>();
				BranoVikContactUserCollection myAccount = new BranoVikContactUserCollection(Translation.BranoVikLoc.Me);
				BranoVikContactUserCollection contactsCollection = new BranoVikContactUserCollection(Translation.BranoVikLoc.MyContacts);

				List<BranoVikContactUser> data = users.GetSortedData();
				foreach (BranoVikContactUser user in data)
				{
					// Rows are split by id, so within each group they keep the sorted order.
					if (user.id == me.id)
						myAccount.Add(user);
					else
						contactsCollection.Add(user);
				}

				userCollection.Add(myAccount);
				// The "Me" group is always present, but the contacts group is added only if it has
				// members, so no empty header appears.
				if (contactsCollection.Count > 0)
					userCollection.Add(contactsCollection);

				// BuildList replaces lstContacts, so the source must be set afterwards; setting it
				// first would fill the list that is about to be discarded.
				BuildList();
				lstContacts.ItemsSource = userCollection;
			}
			catch (BranoVikErrorNoNetwork exp)
			{
				BranoVikClientController.DisplayNoNetworkAlert(this);
			}
			catch (Exception exp)
			{
				BranoVikClientController.DisplayUnknownError(this, exp);
			}
			finally
			{
				this.Unlock();
			}
		}

		/// <summary>
		/// Bind to tap event to navigate to files page
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public async void NavigateTo(object sender, ItemTappedEventArgs args)
		{

			try
			{
				this.Lock();

				// A tapped item that is not a contact gives null; the return still passes through
				// finally, so Unlock runs.
				BranoVikContactUser contact = args.Item as BranoVikContactUser;

				// A contact with no node, or with a node whose size is 0, is ignored without any
				// alert.
				if (contact == null || contact.node == null || contact.node.size == 0) return;

				BranoVikNode node = null;
				// The signed-in user already carries its node; any other contact's node is fetched
				// by id.
				BranoVikUser user = contact as BranoVikUser;
				if (user != null)
				{
					node = user.node;
				}
				else
				{
					try
					{
						// A failed fetch is only logged, and node stays null, so the user sees the
						// "shares nothing" alert instead of an error.
						node = await BranoVikClientController.GetInstance().GetNodeById(this, contact.id.ToString());
					}
					catch (Exception exp)
					{
						BranoVikClientController.DistantLog(exp);
					}
				}

				// A node without child nodes counts as sharing nothing.
				if (node != null && node.nodes != null && node.nodes.Count > 0)
				{

					BranoVikNodePage nextPage = new BranoVikNodePage(node, contact.login);
					NavigationPage.SetBackButtonTitle(nextPage, "");
					NavigationPage.SetTitleIconImageSource(nextPage, "blanc.png");
					await this.Navigation.PushAsync(nextPage);
				}
				else
				{
					await this.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.UserSharesNothing, Translation.BranoVikLoc.OK);
				}
			}
			catch (BranoVikErrorNoNetwork exp)
			{
				BranoVikClientController.DisplayNoNetworkAlert(this);
			}
			catch (Exception exp)
			{
				BranoVikClientController.DisplayUnknownError(this, exp);
			}
			finally
			{
				this.Unlock();
			}
		}

		/// <summary>
		/// Bind to tap event to navigate to contact page
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public async void OnUserInfoButtonClicked(Object sender, EventArgs e)
		{
			try
			{
				this.Lock();

				if (sender is Button)
				{
					// Climbs from the button until the direct parent is a ViewCell, whose
					// BindingContext is the row's contact.
					Element parent = (Element)sender;
					ViewCell viewCell = null;
					while (parent.Parent != null)
					{
						if (parent.Parent is ViewCell)
						{
							viewCell = (ViewCell)parent.Parent;
							break;
						}

						parent = parent.Parent;
					}

					if (viewCell != null)
					{
						// If the context is not a contact, the cast throws and the general catch
						// shows the unknown-error alert.
						BranoVikContactUser contact = (BranoVikContactUser)viewCell.BindingContext;

						ContentPage nextPage = null;
						// Matching by id sends the user's own row to DetailMePage with the
						// controller's user object instead of the row item.
						if (contact.id == BranoVikClientController.GetInstance().me.id)
						{
							nextPage = new DetailMePage(BranoVikClientController.GetInstance().me);
						}
						else
						{
							nextPage = new DetailContactPage(contact);
						}

						await this.Navigation.PushAsync(nextPage);
					}
				}
			}
			catch (BranoVikErrorNoNetwork exp)
			{
				BranoVikClientController.DisplayNoNetworkAlert(this);
			}
			catch (Exception exp)
			{
				BranoVikClientController.DisplayUnknownError(this, exp);
			}
			finally
			{
				this.Unlock();
			}
		}

		#region Events

		/// <summary>
		/// Bind to search event to perform a search after pressing the search button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private async void OnSearchBarButtonPressed(object sender, EventArgs args)
		{
			try
			{
				this.Lock();

				SearchBar searchBar = (SearchBar)sender;
				// Search terms are lowercased before the query and in the page title; a bar never
				// typed in searches for "".
				string searchText = (searchBar.Text ?? "").ToLower();

				// A null or empty result shows a not-found alert; otherwise results open in a node
				// page titled with the search word and the terms.
				List<BranoVikNode> nodes = await BranoVikClientController.GetInstance().SearchNodes(this, searchText);

				if (nodes != null && nodes.Count > 0)
				{
					ContentPage nextPage = new BranoVikNodePage(nodes, Translation.BranoVikLoc.Search + " " + searchText);

					await this.Navigation.PushAsync(nextPage);
				}
				else
				{
					await this.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.ContentNotFound, Translation.BranoVikLoc.OK);
				}
			}
			catch (BranoVikErrorNoNetwork exp)
			{
				BranoVikClientController.DisplayNoNetworkAlert(this);
			}
			catch (Exception exp)
			{
				BranoVikClientController.DisplayUnknownError(this, exp);
			}
			finally
			{
				this.Unlock();
			}
		}


		/// <summary>
		/// Bind to click event to navigate to notifications page
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void OnButtonNotificationsClicked(object sender, EventArgs e)
		{
			// Unlike the other handlers, this pushes without Lock and without awaiting.
			Navigation.PushAsync(new NotificationsPage());
		}
        #endregion
    }
}
