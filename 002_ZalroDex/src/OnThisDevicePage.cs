/*
 * Shows a list of nodes: the downloaded offline files when no root node is given, otherwise the
 * children of the given node sorted by name. Construct builds the whole layout from scratch. It
 * runs once from the constructor and again in OnAppearing, after storage permission has been
 * requested and a relogin started. When the app is offline, the page adds a reconnect button and
 * shows the files as a single group headed by the current user. A label appears in place of the
 * list whenever the file collection is empty.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using ZalroDex.Droid;
using System.Collections.ObjectModel;

namespace ZalroDex
{
    public class OnThisDevicePage : BusyContentPage
    {
		/// <summary>
		/// A null value selects offline mode, where Construct loads the downloader's offline files
		/// instead of a node's children.
		/// </summary>
		private BranoVikNode rootNode;

        private Button btnGoOnline;

		private ListView lstNodes;
		/// <summary>
		/// This collection is the list's item source and the binding source for the empty-list
		/// label's Count.
		/// </summary>
		private ObservableCollection<BranoVikNode> lstFiles;

		public OnThisDevicePage(BranoVikNode node) : base(true)
        {
			rootNode = node;
			rootNode.FixNodeUrls();

			Title = node.name;

			Construct((!BranovikApp.Instance.Offline));
        }

		public OnThisDevicePage() : base(true)
		{
			rootNode = null;

			Title = Translation.BranoVikLoc.OnThisDevice.ToUpper();

			Construct((!BranovikApp.Instance.Offline));
		}

		~OnThisDevicePage()
        {
			
        }

		/// <summary>
		/// Lock and Unlock surround the whole sequence, and the finally block still unlocks when
		/// the catch returns early. If the permission request or the relogin throws, an alert is
		/// shown and the page is not rebuilt.
		/// </summary>
		protected async override void OnAppearing()
        {
			try
			{
				Lock();
				base.OnAppearing();

				try
				{
					IFileStorage storage = DependencyService.Get<IFileStorage>();
					await storage.AskPermission();
					BranoVikDownloader.GetInstance().relogin();
				}
				catch
				{
					await DisplayAlert("", Translation.BranoVikLoc.StorageAccessError,
									Translation.BranoVikLoc.OK);
					return;
				}

				// The page is rebuilt here so that it reflects the current Offline flag.
				Construct((!BranovikApp.Instance.Offline));
			}
			finally
			{
				Unlock();
			}

        }

		private void Construct(bool bOnline)
        {
			NavigationPage.SetBackButtonTitle(this, "");
			NavigationPage.SetTitleIconImageSource(this, "blanc.png");


			if (rootNode == null)
			{
				lstFiles = BranoVikDownloader.GetInstance().GetOfflineFiles();
			}
			else
			{
				// This sorts the node's own list in place by name, using culture-sensitive string
				// comparison, before copying it into a new collection.
				rootNode.nodes.Sort((BranoVikNode firstObj, BranoVikNode secondObj) => { return firstObj.name.CompareTo(secondObj.name); });
				lstFiles = new ObservableCollection<BranoVikNode>(rootNode.nodes);
			}

			BackgroundColor = BranovikColor.GrayLight;

			StackLayout mainStack = new StackLayout()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};


			Label lblNothingOnDevice = new Label()
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.End,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = Translation.BranoVikLoc.NothingOnDevice,
				HeightRequest = SizeHelper.LineHeight,
			};

			// The label is visible only when Count is 0; for example, with three files Count is 3
			// and the label is hidden.
			lblNothingOnDevice.BindingContext = lstFiles;
			lblNothingOnDevice.SetBinding(Label.IsVisibleProperty, new Binding("Count", BindingMode.Default,
																		  ValueConverter.OneWay<int, bool>(count => count == 0)));


			lstNodes = new ListView
			{
				RowHeight = SizeHelper.LineHeight,
				BindingContext = this,
				SeparatorColor = BranovikColor.GrayLight,
				SeparatorVisibility = SeparatorVisibility.Default,
				BackgroundColor = BranovikColor.GrayLight,
				ItemsSource = lstFiles,
				ItemTemplate = new DataTemplate(() => { return new BranoVikNodeViewCell(this, BranoVikNodeViewMode.BranoVikNodeOffline); })
			};

			// The binding context is the page, so the list is disabled whenever IsBusy is true.
			lstNodes.SetBinding(ListView.IsEnabledProperty, new Binding("IsBusy", BindingMode.Default, NotConverter));
			lstNodes.HasUnevenRows = true;

			// Clearing the selection straight away stops tapped rows from staying highlighted.
			lstNodes.ItemSelected += (sender, e) =>
			{
				// Disable Selection
				((ListView)sender).SelectedItem = null;
			};
			// Bouton Se reconnecter
			if (!bOnline)
			{
				btnGoOnline = new Button
				{
					TextColor = Color.White,
					Text = Translation.BranoVikLoc.Reconnect,
					FontAttributes = FontAttributes.Bold,
					BackgroundColor = BranovikColor.BlueSky
				};
				btnGoOnline.Clicked += OnButtonOnlineClicked;

				var tmpStack = new StackLayout()
				{
					Padding = SizeHelper.Margin
				};

				mainStack.Children.Add(tmpStack);
				tmpStack.Children.Add(btnGoOnline);

				BranoVikUser me = BranoVikClientController.GetInstance().me;

				// The files are copied into a single group titled with the user's login and avatar
				// URL, so later changes to lstFiles do not appear in this grouped source.
				ObservableCollection<BranoVikNodeCollection> tmp = new ObservableCollection<BranoVikNodeCollection>();
				BranoVikNodeCollection filesCol = new BranoVikNodeCollection(me.login, me.bigAvatarUrl);
				foreach (BranoVikNode fileNode in lstFiles)
				{
					filesCol.Add(fileNode);
				}

				tmp.Add(filesCol);

				lstNodes.ItemsSource = tmp;

				lstNodes.GroupDisplayBinding = new Binding { Path = "Title" };
				lstNodes.IsGroupingEnabled = true;
				lstNodes.GroupHeaderTemplate = new DataTemplate(typeof(NewsHeaderCell));
				lstNodes.HasUnevenRows = true;
			}

			// The reconnect button, when present, was added first and so sits above the label and
			// the list.
			mainStack.Children.Add(lblNothingOnDevice);
			mainStack.Children.Add(lstNodes);

			Content = mainStack;
		}

		private async void OnButtonOnlineClicked(object sender, EventArgs e)
        {
			try
			{
				// Offline is cleared only when the network is reported as available; otherwise an
				// alert is shown and the flag is left as it was.
				if (!new NetworkStatus().IsNetworkAvailable())
				{
					await DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.NetworkError,
														Translation.BranoVikLoc.OK);
					return;
				}

				BranovikApp.Instance.Offline = false;
			}
			catch (BranoVikErrorNoNetwork)
			{
				BranoVikClientController.DisplayNoNetworkAlert(this, false);
			}
			catch (Exception ex)
			{
				BranoVikClientController.DisplayUnknownError(this, ex);
			}
		}

        public async void OnButtonDownloadClicked(object sender, EventArgs e)
		{
			TransfersPage page = new TransfersPage();
			await Navigation.PushAsync(page);
			// finish is called only after the transfers page has finished being pushed.
			page.finish();
		}
	}
}
