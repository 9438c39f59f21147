/*
 * Entry page of the friend-invite flow: it shows a fixed prompt about finding Facebook friends
 * above a Continue button, on a black background. Continue pushes InviteFriendsPage2 onto the
 * current navigation stack. The Skip toolbar item abandons the flow by replacing the application's
 * main page with a new RootPage(false).
 */
#region

using System;
using Xamarin.Forms;
using Translation;

#endregion

namespace ZalroDex
{
  public class InviteFriendsPage1 : ContentPage
  {

    private Label lblDiscoverContacts;
    private Button btnContinue;
    private ToolbarItem tbiSkip;

    public InviteFriendsPage1()
    {
      NavigationPage.SetHasBackButton(this, true);
      NavigationPage.SetBackButtonTitle(this, "");

      Title = BranoVikLoc.InviteFriends.ToUpper();

      tbiSkip = new ToolbarItem { Text = BranoVikLoc.Skip };
      tbiSkip.Clicked += OnButtonSkipClicked;
      ToolbarItems.Add(tbiSkip);

      // The text is fixed in French here rather than taken from BranoVikLoc like the title and
      // Skip label, so it does not follow the app's translations.
      lblDiscoverContacts = new Label { BackgroundColor = Color.Transparent, TextColor = Color.White, Text = "Découvrez\nqui parmi vos amis Facebook\nest sur BranoVik", LineBreakMode = LineBreakMode.WordWrap, XAlign = TextAlignment.Center, YAlign = TextAlignment.Center };
      btnContinue = new Button { BackgroundColor = BranovikColor.Orange, CornerRadius = 0, Text = "  Continuer  ", TextColor = Color.White };
      btnContinue.Clicked += OnButtonContinueClicked;

      Content = new StackLayout
      {
        VerticalOptions = LayoutOptions.FillAndExpand,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Orientation = StackOrientation.Vertical,
        BackgroundColor = Color.Black,
        Padding = new Thickness(10, 20),
        Children =
        {
          new StackLayout
          {
            Orientation = StackOrientation.Vertical,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Children =
            {
              lblDiscoverContacts,
              new Frame{BackgroundColor = Color.Transparent, Padding = new Thickness(0,20)},
              btnContinue
            }
          }
        }
      };
    }

    private void OnButtonSkipClicked(object sender, EventArgs e)
    {
      // Builds a new RootPage rather than calling RootPage.createOrGet as InviteContactsPage4
      // does; replacing MainPage discards this navigation stack.
      Application.Current.MainPage = new RootPage(false);
    }

    private void OnButtonContinueClicked(object sender, EventArgs e)
    {
      Navigation.PushAsync(new InviteFriendsPage2());
    }
  }
}
