/*
 * First step of the invite-contacts flow. It shows a message about discovering contacts, a
 * Continue button and a Skip toolbar item. Continue pushes InviteContactsPage2, which starts the
 * contact search. Skip leaves the flow by making the root page the application's main page and
 * rebuilding its menu.
 */
using System;
using Xamarin.Forms;

namespace ZalroDex
{
    public class InviteContactsPage1 : ContentPage 
	{
        Label lblDiscoverContacts;
        Button btnContinue;
        ToolbarItem tbiSkip;

        public InviteContactsPage1()
		{
            NavigationPage.SetHasBackButton(this, true);
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetTitleIconImageSource (this, "blanc.png");
            Title = Translation.BranoVikLoc.InviteContacts.ToUpper();

            BackgroundColor = BranovikColor.BlueDark;
            BackgroundImageSource = "bgmenu.png";

			tbiSkip = new ToolbarItem() {
				Text = Translation.BranoVikLoc.Skip,
			};
			ToolbarItems.Add (tbiSkip);
			tbiSkip.Clicked += OnButtonSkipClicked;

            lblDiscoverContacts = new Label()
			{
				BackgroundColor = Color.Transparent,
				TextColor = Color.White,
				Text = Translation.BranoVikLoc.DiscoverContactsOnBranoVik,
				LineBreakMode = LineBreakMode.WordWrap,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
			};

			btnContinue = new Button() {
				BackgroundColor = BranovikColor.BlueSky,
				CornerRadius = 0,
				Text = "  " + Translation.BranoVikLoc.Continue + "  ",
				TextColor = Color.White,
			};
			btnContinue.Clicked += OnButtonContinueClicked;

			Content = new BackgroundImage (
				"bgmenu.png",
				new StackLayout
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Orientation = StackOrientation.Vertical,
					Padding = SizeHelper.Margin,
					Children =
					{
						new StackLayout
						{
							// CenterAndExpand centres this block vertically. The empty transparent
							// Frame only adds MarginBig padding above and below, as space between
							// the message and the button.
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Orientation = StackOrientation.Vertical,
							VerticalOptions = LayoutOptions.CenterAndExpand,
							Children =
							{
								lblDiscoverContacts,
                                new Frame
                                {
                                    BackgroundColor = Color.Transparent,
                                    Padding = new Thickness(0, SizeHelper.MarginBig),
                                },
								btnContinue,
							}
						},
							
					}
				}, 
				0
			);
		}


		/// <summary>
		/// Setting MainPage replaces the current navigation stack with the root page rather than
		/// pushing onto it.
		/// </summary>
		private void OnButtonSkipClicked(object sender, EventArgs e)
		{
            NavigationPage.SetHasBackButton (this, false);

            var rootPage = RootPage.createOrGet(false);
            Application.Current.MainPage = rootPage;
            rootPage.rebuildMenu(false);
		}


		/// <summary>
		/// The pushed page hides its back button, and InviteContactsPage2 also sets these flags in
		/// its own constructor. PushAsync is not awaited, so the handler returns before navigation
		/// completes.
		/// </summary>
		private void OnButtonContinueClicked(object sender, EventArgs e)
		{
            var page = new InviteContactsPage2();
            NavigationPage.SetHasBackButton(page, false);
            NavigationPage.SetBackButtonTitle(page, "");
            NavigationPage.SetTitleIconImageSource (page, "blanc.png");
            Navigation.PushAsync (page);
        }

    }
}
