/*
 * Builds a settings screen in code. It shows remote-storage switches, help and legal links, a
 * rating row, a logout row and the app version, all inside a scroll view. Each switch writes its
 * value into the shared BranovikApp.options object and saves it under the current user's login
 * through AsyncHelper.execAsync. The auto-upload switch also checks storage permission, asks which
 * files to upload, and starts or stops the BranoVikUploader singleton. A handler for the
 * uploader's StartStopChanged event is created on the first auto-upload toggle. It is reattached
 * in OnAppearing and detached in OnDisappearing so the switch follows the uploader's real state.
 * Tappable rows push other pages, and logout replaces the application's main page.
 */
using System;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;

using Translation;

namespace ZalroDex
{	
	public class SettingsPage : BusyContentPage
	{
		/// <summary>
		/// Kept as a field because both OnAutoUploadToggled and the uploader event handler must
		/// reset this switch after construction.
		/// </summary>
		Switch autoUpload;
		/// <summary>
		/// Stays null until auto-upload is first toggled on this page. After that it is the one
		/// delegate the appearance handlers attach and detach.
		/// </summary>
		BranoVikUploader.ChangedEventHandler uploaderStartStopChanged;
		/// <summary>
		/// Removing the handler before adding it means repeated appearances, or an earlier attach
		/// in OnAutoUploadToggled, still leave at most one subscription from this page.
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			BranoVikUploader.GetInstance().StartStopChanged -= uploaderStartStopChanged;
			BranoVikUploader.GetInstance().StartStopChanged += uploaderStartStopChanged;
		}

		/// <summary>
		/// Detaching while hidden stops uploader events from changing this page's switch or its
		/// stored option. OnAppearing attaches the handler again when the page returns.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			BranoVikUploader.GetInstance().StartStopChanged -= uploaderStartStopChanged;
		}

		/// <summary>
		/// The layout is built once here. Each switch gets its initial state from
		/// BranovikApp.options before its Toggled handler is attached, so building the page does
		/// not trigger a save.
		/// </summary>
		public SettingsPage () : base(true)
		{
			// The current user is read once. The page expects a logged-in user, since the avatar
			// and login fields of this object are dereferenced below.
			BranoVikUser me = BranoVikClientController.GetInstance().me;

			// An empty back-button title means pages pushed from this one show the back arrow
			// without this page's title beside it.
			NavigationPage.SetBackButtonTitle(this, "");
			NavigationPage.SetTitleIconImageSource(this, "blanc.png");

			// The localized settings string is shown upper-cased in the navigation bar.
			Title = BranoVikLoc.Settings.ToUpper();
			BackgroundColor = BranovikColor.GrayLight;

			// me
			StackLayout meLayout = new StackLayout()
			{
				BackgroundColor = Color.White,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = SizeHelper.LineHeightMedium,
				Spacing = 0,
				Children =
				{
					new StackLayout
					{
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.Center,
						Orientation = StackOrientation.Horizontal,
						Padding = SizeHelper.Margin,
						Children =
						{
							new FFImageLoading.Forms.CachedImage
							{
								HeightRequest = SizeHelper.LineHeightMedium -2*SizeHelper.Margin,
								WidthRequest = SizeHelper.LineHeightMedium -2*SizeHelper.Margin,
								Source = me.bigAvatarUrl
							}
						}
					},

					// name
					new Label
					{
						Text = me.login,
						TextColor = BranovikColor.GrayTxt,
						VerticalTextAlignment = TextAlignment.Center,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					},
					new StackLayout()
					{
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.Center,
						Orientation = StackOrientation.Horizontal,
						Children =
						{
							new FFImageLoading.Forms.CachedImage
							{
								Source = "blue_info.png",
							}
						}
					},
				},
				GestureRecognizers = {
					new TapGestureRecognizer
					{
						Command = new Command(() =>
						{
							Navigation.PushAsync(new DetailMePage(BranoVikClientController.GetInstance().me));
						}),
						NumberOfTapsRequired = 1
					}
				}
			};

			StackLayout meSection = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Children =
				{
					new StackLayout()
					{
						BackgroundColor = BranovikColor.GrayHeader,
						Orientation = StackOrientation.Horizontal,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HeightRequest = SizeHelper.LineHeightMedium,
						Padding = new Thickness(SizeHelper.Margin, 0, 0, 0),
						Children =
						{
							new Label
							{
								Text = BranoVikLoc.Me,
								VerticalTextAlignment = TextAlignment.Center,
								VerticalOptions = LayoutOptions.Center,
							},
						},
					},
					meLayout,
				}
			};

			// busness
			StackLayout licenseLayout = new StackLayout()
			{
				BackgroundColor = Color.White,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = SizeHelper.LineHeightMedium,
				Spacing = 0,
				Children =
				{
					new StackLayout()
					{
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.Center,
						Orientation = StackOrientation.Horizontal,
						Padding = SizeHelper.Margin,
						Children =
						{
							new FFImageLoading.Forms.CachedImage
							{
								Source = "blue_cart.png",
							},
						},
					},

					new Label
					{
						Text = BranoVikLoc.Offers,
						TextColor = BranovikColor.BlueTxt,
						VerticalTextAlignment = TextAlignment.Center,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					},

					new FFImageLoading.Forms.CachedImage
					{
						Source = "blue_chevron_right.png",
						Scale = 0.4,
					},
				},
				GestureRecognizers = {
					new TapGestureRecognizer
					{
						Command = new Command(() =>
						{
							OnLicenseTapped();
						}),
						NumberOfTapsRequired = 1
					}
				}
			};

			// cellular access
			Switch cellularSwitch = new Switch	{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = (Device.RuntimePlatform == Device.Android?2:1)*SizeHelper.LineHeightMedium,
				HeightRequest = (SizeHelper.LineHeightMedium-SizeHelper.Margin),
			};
			cellularSwitch.IsToggled = BranovikApp.options.cellular;
			cellularSwitch.Toggled += OnCellularToggled;

			// On Android the switch requests twice the row height as its width, and the same width
			// elsewhere. For example, a row height of 50 gives 100 on Android and 50 on other
			// platforms.
			Switch dlQualitySwitch = new Switch	{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = (Device.RuntimePlatform == Device.Android?2:1)*SizeHelper.LineHeightMedium,
				HeightRequest = (SizeHelper.LineHeightMedium-SizeHelper.Margin),
			};
			// This is assigned before the handler on the next line is attached, so the initial
			// value does not call OnDlQualityToggled and save the options again.
			dlQualitySwitch.IsToggled = BranovikApp.options.dlQuality;
			dlQualitySwitch.Toggled += OnDlQualityToggled;

			// Stored in the field so later code can switch it back off, either when permission is
			// refused or when the uploader reports that it stopped.
			autoUpload = new Switch	{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = (Device.RuntimePlatform == Device.Android?2:1)*SizeHelper.LineHeightMedium,
				HeightRequest = (SizeHelper.LineHeightMedium-SizeHelper.Margin),
			};
			// The stored option is restored before Toggled is wired. This keeps construction from
			// running the permission and uploader logic in OnAutoUploadToggled.
			autoUpload.IsToggled = BranovikApp.options.autoUpload;
			autoUpload.Toggled += OnAutoUploadToggled;

			Switch wifiSwitch = new Switch	{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = (Device.RuntimePlatform == Device.Android?2:1)*SizeHelper.LineHeightMedium,
				HeightRequest = (SizeHelper.LineHeightMedium-SizeHelper.Margin),
			};
			// The switch has the inverse meaning of the stored flag: on means cellular uploads are
			// allowed. So uploadOverWifiOnly = true shows the switch off.
			wifiSwitch.IsToggled = !BranovikApp.options.uploadOverWifiOnly;
			wifiSwitch.Toggled += OnWifiOnlyToggled;

			// app
			StackLayout appSection = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Children =
				{
					new StackLayout()
					{
						// The grey header strip gives this group the same header style as the
						// other sections, with left padding only.
						BackgroundColor = BranovikColor.GrayHeader,
						Orientation = StackOrientation.Horizontal,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HeightRequest = SizeHelper.LineHeightMedium,
						Padding = new Thickness(SizeHelper.Margin, 0, 0, 0),
						Children =
						{
							new Label
							{
								Text = BranoVikLoc.RemoteStorage,
								VerticalTextAlignment = TextAlignment.Center,
								VerticalOptions = LayoutOptions.Center,
							},
						},
					},

					// Download high quality
					new StackLayout()
					{
						BackgroundColor = Color.White,
						Orientation = StackOrientation.Horizontal,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HeightRequest = SizeHelper.LineHeightMedium,
						Spacing = 0,
						Padding = new Thickness(SizeHelper.Margin,0,SizeHelper.Margin,0),
						Children =
						{
							new StackLayout()
							{
								// The label is wrapped in an expanding stack so it takes the
								// remaining width and pushes the switch to the right end of the
								// row.
								Orientation = StackOrientation.Horizontal,
								VerticalOptions = LayoutOptions.Center,
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Spacing = 0,
								Children =
								{
									new Label
									{
										Text = BranoVikLoc.DownloadBestQuality,
										TextColor = BranovikColor.GrayTxt,
										VerticalTextAlignment = TextAlignment.Center,
										VerticalOptions = LayoutOptions.Center,
										HorizontalOptions = LayoutOptions.FillAndExpand,
									},
								},
							},
							dlQualitySwitch,
						}
					},

					// auto upload
					new StackLayout()
					{
						BackgroundColor = Color.White,
						Orientation = StackOrientation.Horizontal,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HeightRequest = SizeHelper.LineHeightMedium,
						Spacing = 0,
						Padding = new Thickness(SizeHelper.Margin,0,SizeHelper.Margin,0),
						Children =
						{
							new StackLayout()
							{
								// This uses the same wrapping as the quality row, keeping the
								// label expanding and the auto-upload switch right-aligned.
								Orientation = StackOrientation.Horizontal,
								VerticalOptions = LayoutOptions.Center,
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Spacing = 0,
								Children =
								{
									new Label
									{
										Text = BranoVikLoc.AutoUpload,
										TextColor = BranovikColor.GrayTxt,
										VerticalTextAlignment = TextAlignment.Center,
										VerticalOptions = LayoutOptions.Center,
										HorizontalOptions = LayoutOptions.FillAndExpand,
									},
								},
							},
							autoUpload,
						}
					},

					// allow cellular
					new StackLayout()
					{
						BackgroundColor = Color.White,
						Orientation = StackOrientation.Horizontal,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HeightRequest = SizeHelper.LineHeightMedium,
						Spacing = 0,
						Padding = new Thickness(SizeHelper.Margin,0,SizeHelper.Margin,0),
						Children =
						{
							new Label
							{
								// This row's label speaks of allowing cellular use, but the
								// control is wifiSwitch, whose on state clears the wifi-only flag
								// in OnWifiOnlyToggled.
								Text = BranoVikLoc.AllowCellular,
								TextColor = BranovikColor.GrayTxt,
								VerticalTextAlignment = TextAlignment.Center,
								VerticalOptions = LayoutOptions.Center,
								HorizontalOptions = LayoutOptions.StartAndExpand,
							},
							wifiSwitch,
						}
					},
				}
			};

			//help
			StackLayout helpLayout = new StackLayout()
			{
				BackgroundColor = Color.White,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = SizeHelper.LineHeightMedium,
				Spacing = 0,
				Children =
				{
					new StackLayout()
					{
						// The icon sits in its own padded stack so it keeps a margin on all sides
						// inside the fixed-height row.
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.Center,
						Orientation = StackOrientation.Horizontal,
						Padding = SizeHelper.Margin,
						Children =
						{
							new FFImageLoading.Forms.CachedImage
							{
								Source = "blue_help.png",
							},
						},
					},

					new Label
					{
						Text = BranoVikLoc.Help,
						TextColor = BranovikColor.BlueTxt,
						VerticalTextAlignment = TextAlignment.Center,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					},

					new FFImageLoading.Forms.CachedImage
					{
						Source = "blue_chevron_right.png",
						Scale = 0.4,
					},
				},
				GestureRecognizers = {
					new TapGestureRecognizer
					{
						// Tapping anywhere on the row, including the label and chevron, opens the
						// help page.
						Command = new Command(() =>
						{
							OnHelpTapped();
						}),
						NumberOfTapsRequired = 1
					}
				}
			};

			//support
			StackLayout supportLayout = new StackLayout()
			{
				BackgroundColor = Color.White,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = SizeHelper.LineHeightMedium,
				Spacing = 0,
				Children =
				{
					new StackLayout()
					{
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.Center,
						Orientation = StackOrientation.Horizontal,
						Padding = SizeHelper.Margin,
						Children =
						{
							new FFImageLoading.Forms.CachedImage
							{
								Source = "blue_help.png",
							},
						},
					},

					new Label
					{
						Text = BranoVikLoc.Support,
						TextColor = BranovikColor.BlueTxt,
						VerticalTextAlignment = TextAlignment.Center,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					},

					new FFImageLoading.Forms.CachedImage
					{
						Source = "blue_chevron_right.png",
						Scale = 0.4,
					},
				},
				GestureRecognizers = {
					new TapGestureRecognizer
					{
						Command = new Command(() =>
						{
							OnSupportTapped();
						}),
						NumberOfTapsRequired = 1
					}
				}
			};

			// legals
			StackLayout legalLayout = new StackLayout()
			{
				BackgroundColor = Color.White,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = SizeHelper.LineHeightMedium,
				Spacing = 0,
				Children =
				{
					new StackLayout()
					{
						// This is laid out the same way as the help row, so both read as one block
						// when stacked together below.
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.Center,
						Orientation = StackOrientation.Horizontal,
						Padding = SizeHelper.Margin,
						Children =
						{
							new FFImageLoading.Forms.CachedImage
							{
								Source = "blue_hammer.png",
							},
						},
					},

					new Label
					{
						Text = BranoVikLoc.LegalStuff,
						TextColor = BranovikColor.BlueTxt,
						VerticalTextAlignment = TextAlignment.Center,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					},

					new FFImageLoading.Forms.CachedImage
					{
						Source = "blue_chevron_right.png",
						Scale = 0.4,
					},
				},
				GestureRecognizers = {
					new TapGestureRecognizer
					{
						// Tapping anywhere on the row opens the legal page through OnLegalTapped.
						Command = new Command(() =>
						{
							OnLegalTapped();
						}),
						NumberOfTapsRequired = 1
					}
				}
			};

			//rating
			StackLayout ratingLayout = new StackLayout()
			{
				BackgroundColor = BranovikColor.BlueSky,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = SizeHelper.LineHeightMedium,
				Spacing = 0,
				Children =
				{
					new Label
					{
						// Centered white text on the sky-blue row sets it apart from the white
						// navigation rows.
						Text = BranoVikLoc.GiveFiveStars,
						TextColor = Color.White,
						VerticalTextAlignment = TextAlignment.Center,
						VerticalOptions = LayoutOptions.Center,
						HorizontalTextAlignment = TextAlignment.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					},
				},
				GestureRecognizers = {
					new TapGestureRecognizer
					{
						Command = new Command(() =>
						{
							OnButtonRatingClicked();
						}),
						NumberOfTapsRequired = 1
					}
				},
			};

			// The logout row centers its text, like the rating row, and has no icon or chevron.
			StackLayout logoutLayout = new StackLayout()
			{
				BackgroundColor = Color.White,
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = SizeHelper.LineHeightMedium,
				Spacing = 0,
				Children =
				{
					new Label
					{
						Text = BranoVikLoc.Logout,
						TextColor = BranovikColor.BlueTxt,
						VerticalTextAlignment = TextAlignment.Center,
						VerticalOptions = LayoutOptions.Center,
						HorizontalTextAlignment = TextAlignment.Center,
						HorizontalOptions = LayoutOptions.FillAndExpand,
					},
				},
				GestureRecognizers = {
					new TapGestureRecognizer
					{
						Command = new Command(() =>
						{
							// Logging out replaces the whole navigation root, so nothing is pushed
							// here.
							OnButtonLogoutClicked();
						}),
						NumberOfTapsRequired = 1
					}
				}
			};

			// The localized format string receives the version reported by the platform IDevice
			// service as its first argument.
			Label versionLabel = new Label
			{
				TextColor = BranovikColor.GrayTxt,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = string.Format(BranoVikLoc.YouAreUsingAppVersion, DependencyService.Get<IDevice>().CurrentAppVersion())
			};

			// Groups in the outer stack are separated by SizeHelper.Margin. The help and legal
			// rows share a zero-spacing inner stack so they appear as one joined block.
			Content = new ScrollView
			{
				Content = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Start,
					Spacing = SizeHelper.Margin,
					Padding = SizeHelper.Margin,
					Children =
					{
						appSection,

						new StackLayout
						{
							Orientation = StackOrientation.Vertical,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							VerticalOptions = LayoutOptions.FillAndExpand,
							Spacing = 0,
							Children =
							{
								helpLayout,
								legalLayout,
							}
						},

						ratingLayout,
						logoutLayout,
						versionLabel,
					},
				},
			};
		}

		/// <summary>
		/// This has the standard event-handler signature and reads the current user again at tap
		/// time rather than using the one captured in the constructor.
		/// </summary>
		public void OnMeTapped(System.Object sender, System.EventArgs args)
		{
			Navigation.PushAsync(new DetailMePage(BranoVikClientController.GetInstance().me));
		}
		/// <summary>
		/// PushAsync is not awaited, so the tap handler returns at once while the navigation runs.
		/// </summary>
		public void OnHelpTapped()
		{
			Navigation.PushAsync(new HelpPage());
		}
		public void OnLegalTapped()
		{
			// Opens the legal page with its constructor flag set to false.
			Navigation.PushAsync(new LegalPage(false));
		}
		public void OnSupportTapped()
		{
			Navigation.PushAsync(new SupportPage());
		}
		/// <summary>
		/// Opens the purchase page on top of the current navigation stack.
		/// </summary>
		public void OnLicenseTapped()
		{
			Page p = new BuyPage();
			Navigation.PushAsync(p);
		}
		/// <summary>
		/// The order matters: local account data is deleted and the client is logged out first, and
		/// only then is the UI rebuilt. The new root is a fresh NavigationPage on StartPage, which
		/// discards the current stack, this page included.
		/// </summary>
		public void OnButtonLogoutClicked()
		{
			BranovikApp.Instance.DeleteAccount();
			BranoVikClientController.GetInstance().Logout();

			Application.Current.MainPage = new NavigationPage(new StartPage());
			// The bar colours are set on the new navigation page through its bindable properties,
			// because the page being replaced carried its own styling.
			Application.Current.MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, BranovikColor.BlueSky);
			Application.Current.MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
		}
		/// <summary>
		/// Updates the in-memory option first, then saves the whole options object for the current
		/// login without waiting for the save to finish.
		/// </summary>
		public void OnCellularToggled(System.Object sender, ToggledEventArgs e)
		{
			BranovikApp.options.cellular = e.Value;
            // The save is handed to AsyncHelper.execAsync together with this page, so the toggle
            // handler itself never awaits it.
            AsyncHelper.execAsync(async Page =>
            {
                await BranovikApp.options.Save(BranoVikClientController.GetInstance().me.login);
            }, this, true);
		}
		/// <summary>
		/// Follows the same update-then-save pattern as the cellular option. The switch value goes
		/// straight into dlQuality.
		/// </summary>
		public void OnDlQualityToggled(System.Object sender, ToggledEventArgs e)
		{
			BranovikApp.options.dlQuality = e.Value;
            AsyncHelper.execAsync(async Page =>
            {
                await BranovikApp.options.Save(BranoVikClientController.GetInstance().me.login);
            }, this, true);
		}

		/// <summary>
		/// Returns whether storage access is available once the prompts are done. If the app is not
		/// yet a storage manager, the user is asked to open settings; choosing Cancel returns false
		/// at once. Otherwise the platform settings are opened, and a second alert waits until the
		/// user comes back. In every case the method requests authorization and reports the
		/// rechecked state, so a user who declines in settings still gets false.
		/// </summary>
		public static async Task<bool> SetWritePermissions(Page p)
		{
			IMediaService mediaService = DependencyService.Get<IMediaService>();
			if (!mediaService.IsExternalStorageManager())
			{
				// DisplayAlert with two buttons returns true for the first one, OpenSettings, and
				// false for Cancel.
				bool ok = await p.DisplayAlert("", BranoVikLoc.StorageAccessNeeded, BranoVikLoc.OpenSettings, BranoVikLoc.Cancel);
				if (!ok) {return false;}

				mediaService.SetExternalStorageManager();
				// This alert only pauses the flow until the user dismisses it, giving them time to
				// grant access in system settings before the recheck below.
				await p.DisplayAlert("", BranoVikLoc.StorageAccessNeeded, BranoVikLoc.Continue);
			}
			
			// This runs both when the app already had access and after the settings round trip.
			await mediaService.RequestAuthorization();
			return mediaService.IsExternalStorageManager();
		}

		/// <summary>
		/// Handles both directions of the auto-upload switch. Turning it on needs storage access
		/// and a choice of starting point. In both directions the options are saved, and the
		/// uploader is started or stopped to match.
		/// </summary>
		public async void OnAutoUploadToggled(System.Object sender, ToggledEventArgs e)
		{
			IMediaService mediaService = DependencyService.Get<IMediaService>();

			if (e.Value)
			{
				// If access is refused, the switch is set back to false. That raises Toggled again
				// with false, so this method re-enters through the off branch, which clears
				// uploadFromDate, saves and stops the uploader. The outer call then shows the
				// error and returns.
				bool available = await SetWritePermissions(this);
				if (!available)
				{
					autoUpload.IsToggled = false;
					await DisplayAlert("", BranoVikLoc.PermissionError, BranoVikLoc.OK);
					return;
				}
				
				// The first button, upload all files, returns true. The second, upload new files,
				// returns false.
				bool uploadAll = await DisplayAlert("", BranoVikLoc.UploadAllFilesTxt, BranoVikLoc.UploadAllFiles, BranoVikLoc.UploadNewFiles);
				if (uploadAll)
				{
					// The all-files answer stores a null start date, which is passed to the
					// uploader's Start below.
					BranovikApp.options.uploadFromDate = null;
				}
				else
				{
					// The new-files answer records the current time as the start date handed to
					// the uploader.
					BranovikApp.options.uploadFromDate = DateTimeOffset.Now;
				}
			}
			else
			{
				// Turning auto-upload off clears any stored start date, so the next activation
				// asks again.
				BranovikApp.options.uploadFromDate = null;
			}
			// This is set only after the awaited dialogs, so a refused permission never reaches
			// here with true.
			BranovikApp.options.autoUpload = e.Value;
			AsyncHelper.execAsync(async Page =>
			{
				await BranovikApp.options.Save(BranoVikClientController.GetInstance().me.login);
			}, this, true);

			BranoVikUploader uploader = BranoVikUploader.GetInstance();
			// The uploader is driven from the stored option just written rather than from e.Value,
			// keeping both in agreement.
			if (BranovikApp.options.autoUpload)
			{
				uploader.Start(BranovikApp.options.uploadFromDate);
			}
			else
			{
				uploader.Stop();
			}

			// When the uploader starts or stops by itself, this keeps the stored option and the
			// switch in step with its real state. Setting IsToggled here raises Toggled again,
			// which re-enters this handler, so it is attached once, and only while the page is
			// shown.
			if (uploaderStartStopChanged != null)
			{
				return;
			}
			// Setting IsToggled can raise Toggled and run this method again. For example, if the
			// uploader reports that it stopped (started = false) while the switch is on, the
			// switch turns off, and the off branch clears uploadFromDate, saves and calls Stop.
			uploaderStartStopChanged = (bool started) =>
			{
				BranovikApp.options.autoUpload = started;
				autoUpload.IsToggled = started;
				AsyncHelper.execAsync(async Page =>
				{
					await BranovikApp.options.Save(BranoVikClientController.GetInstance().me.login);
				}, this, true);
			};
			// Attached here directly because OnAppearing already ran while the field was still
			// null and had nothing to attach.
			uploader.StartStopChanged += uploaderStartStopChanged;
		}	
		/// <summary>
		/// The switch is inverted against the stored flag. e.Value = true stores uploadOverWifiOnly
		/// = false, and the uploader is then told AllowsCellularAccess(true).
		/// </summary>
		public void OnWifiOnlyToggled(System.Object sender, ToggledEventArgs e)
		{
			BranovikApp.options.uploadOverWifiOnly = !e.Value;
			AsyncHelper.execAsync(async Page =>
			{
				await BranovikApp.options.Save(BranoVikClientController.GetInstance().me.login);
			}, this, true);
			// The uploader is updated from the stored flag after it is written, so its cellular
			// setting and the saved option agree.
			BranoVikUploader.GetInstance().AllowsCellularAccess(!BranovikApp.options.uploadOverWifiOnly);
		}

		/// <summary>
		/// The app-store rating screen is opened by the platform-specific IDevice implementation.
		/// </summary>
		public void OnButtonRatingClicked()
		{
			IDevice device = DependencyService.Get<IDevice>();
			device.OpenMarketForRating();
		}

		/// <summary>
		/// Clears every cache type of FFImageLoading, the image loader used for this page's icons
		/// and avatar.
		/// </summary>
		public async void OnCacheClear()
		{
			await FFImageLoading.ImageService.Instance.InvalidateCacheAsync (FFImageLoading.Cache.CacheType.All);
		}
	}
}
