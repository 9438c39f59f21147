/*
 * Shows the contacts passed in as already registered. Each row has an avatar, a name, an email and
 * an invite button, and the user can send email invites one at a time or all at once. Each row
 * button carries its own DeviceContact through CommandParameter. Both handlers read and set that
 * contact's EmailSent flag, which also picks the row's button image. The invite handlers wrap
 * their work in Lock and Unlock. The toolbar Next button and a completed invite-all both push
 * InviteContactsPage4 with the second contact list, which this page only passes along.
 */
#region

using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Translation;

#endregion

namespace ZalroDex
{
  public class InviteContactsPage3 : BusyContentPage
  {
    private ToolbarItem tbiNext;
    private Button btnInviteAll;
    private ListView lstContacts;
    private Label lblContactsAlreadyRegistered;

    /// <summary>
    /// Built as a new ObservableCollection from the caller's list, so the ListView is bound to this
    /// page's own collection rather than to the list that was passed in.
    /// </summary>
    private ObservableCollection<DeviceContact> contactsRegistered;
    /// <summary>
    /// Never displayed on this page; both forward paths only hand it to InviteContactsPage4.
    /// </summary>
    private List<DeviceContact> otherContacts;

    public InviteContactsPage3(List<DeviceContact> contactsRegistered, List<DeviceContact> otherContacts) : base(true)
    {
      this.contactsRegistered = new ObservableCollection<DeviceContact>(contactsRegistered);
      this.otherContacts = otherContacts;

      Title = BranoVikLoc.InviteContacts.ToUpper();

      tbiNext = new ToolbarItem { Text = BranoVikLoc.next };
      tbiNext.Clicked += OnButtonNextClicked;
      ToolbarItems.Add(tbiNext);

      btnInviteAll = new Button { BackgroundColor = BranovikColor.BlueSky, CornerRadius = 0, Text = "  " + (BranoVikLoc.InviteAllContacts) + "  ", TextColor = Color.White };
      btnInviteAll.Clicked += OnButtonInviteAllClicked;

      // The count is read once at construction, so 3 contacts gives "3 " followed by the localized
      // text, and the label is not refreshed afterwards.
      var strContactsRegistered = contactsRegistered.Count + " " + BranoVikLoc.ContactsOnBranoVik;
      lblContactsAlreadyRegistered = new Label { Text = strContactsRegistered, TextColor = Color.Gray };

      lstContacts = new ListView
      {
        BackgroundColor = BranovikColor.GrayLight,
        ItemsSource = this.contactsRegistered,
        SeparatorColor = BranovikColor.GrayLight,
        SeparatorVisibility = SeparatorVisibility.Default,
        RowHeight = SizeHelper.LineHeight,
        ItemTemplate = new DataTemplate(() =>
        {
          var labelName = new Label { TextColor = BranovikColor.GrayTxt};
          var labelEmail = new Label { TextColor = BranovikColor.GrayTxtSmall, FontSize = SizeHelper.FontSmall};
          // The image side is the row height minus one margin on each side, which matches the
          // Padding of its wrapper; with a LineHeight of 60 and a Margin of 10 it would be 40 by
          // 40.
          var imgFriend = new CachedImage
          {
            DownsampleToViewSize = true,
            RetryCount = 3,
            RetryDelay = 500,
            CacheDuration = TimeSpan.FromDays(300),
            HeightRequest = SizeHelper.LineHeight - 2 * SizeHelper.Margin,
            WidthRequest = SizeHelper.LineHeight - 2 * SizeHelper.Margin,
            Transformations = { new CircleTransformation() }
          };
          imgFriend.SetBinding(CachedImage.SourceProperty, "Avatar");

          labelName.SetBinding(Label.TextProperty, "Name");
          labelEmail.SetBinding(Label.TextProperty, "Email");

          var btnInvite = new Button { FontSize = SizeHelper.FontSmall };

          // The button image follows EmailSent through BoolToImageConverter. CommandParameter is
          // bound to the whole row item so TapOnContact can recover which contact was tapped.
          btnInvite.SetBinding(Button.ImageSourceProperty, new Binding("EmailSent", converter: new BoolToImageConverter()));
          btnInvite.SetBinding(Button.CommandParameterProperty, new Binding("."));

          btnInvite.Clicked += TapOnContact;

          btnInvite.VerticalOptions = LayoutOptions.CenterAndExpand;
          btnInvite.HorizontalOptions = LayoutOptions.EndAndExpand;
          btnInvite.BackgroundColor = Color.Transparent;

          return new ViewCell
          {
            View = new StackLayout
            {
              BackgroundColor = Color.White,
              HeightRequest = SizeHelper.LineHeight,
              Orientation = StackOrientation.Horizontal,
              HorizontalOptions = LayoutOptions.FillAndExpand,
              Children =
              {
                new StackLayout
                {
                  VerticalOptions = LayoutOptions.CenterAndExpand,
                  HorizontalOptions = LayoutOptions.Center,
                  Orientation = StackOrientation.Horizontal,
                  Padding = new Thickness(SizeHelper.Margin, SizeHelper.Margin),
                  Children = 
                  {
                    imgFriend
                  }
                },
                new StackLayout
                {
                  HorizontalOptions = LayoutOptions.StartAndExpand,
                  Orientation = StackOrientation.Vertical,
                  VerticalOptions = LayoutOptions.Center,
                  Spacing = 0,
                  Children =
                  {
                    labelName,
                    labelEmail
                 }
                },
                btnInvite
              }
            }
          };
        })
      };


      // Clears the selection straight away so a tapped row does not stay highlighted; the
      // resulting null selection re-enters this handler, which just sets null again.
      lstContacts.ItemSelected += (sender, e) => { ((ListView)sender).SelectedItem = null; };

      stckMain = new StackLayout
      {
        VerticalOptions = LayoutOptions.FillAndExpand,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Orientation = StackOrientation.Vertical,
        Padding = SizeHelper.Margin,
        Children =
        {
          new StackLayout
          {
            Orientation = StackOrientation.Vertical,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.StartAndExpand,
            Spacing = SizeHelper.Margin,
            Children =
            {
              btnInviteAll,
              lblContactsAlreadyRegistered,
              lstContacts
            }
          }
        }
      };
      // Called last, after stckMain holds the finished layout.
      Prepare();
    }

    protected override void OnAppearing()
    {
      // Runs on every appearance, so returning to this page keeps the back button hidden.
      NavigationPage.SetHasBackButton(this, false);
      NavigationPage.SetBackButtonTitle(this, "");
      NavigationPage.SetTitleIconImageSource(this, "blanc.png");

      base.OnAppearing();
    }

    private void OnButtonNextClicked(object sender, EventArgs e)
    {
      // Moves on without sending anything, and the push is not awaited.
      Navigation.PushAsync(new InviteContactsPage4(otherContacts));
    }

    public async void OnButtonInviteAllClicked(object sender, EventArgs e)
    {
      try
      {
        // Locked before any flag changes; the finally block unlocks on every path, including the
        // early return and both catches.
        Lock();

        var contactsToInvite = new List<DeviceContact>();

        // Contacts are flagged as sent before the request; if it fails they are unflagged again,
        // so later taps or a second "invite all" still offer them.
        for (int x = 0; x < contactsRegistered.Count; x++)
        {
          // With 5 contacts of which 2 already have EmailSent, the other 3 are flagged and
          // collected into one request.
          if (!contactsRegistered[x].EmailSent)
          {
            contactsToInvite.Add(contactsRegistered[x]);
            contactsRegistered[x].EmailSent = true;
          }
        }

        // With nothing left to invite, no request is made and the page moves straight on to
        // InviteContactsPage4.
        if (contactsToInvite.Count > 0)
        {
          if (!await BranoVikClientController.GetInstance().SentEmailInvites(this, contactsToInvite.ToArray()))
          {
            // Returning here keeps the user on this page after a failed bulk send.
            contactsToInvite.ForEach(c => c.EmailSent = false);
            return;
          }
        }

        NavigationPage.SetHasBackButton(this, false);
        NavigationPage.SetBackButtonTitle(this, "");
        NavigationPage.SetTitleIconImageSource(this, "blanc.png");

        // Reached only after a successful send or when there was nothing to send.
        await Navigation.PushAsync(new InviteContactsPage4(otherContacts));
      }
      catch (BranoVikErrorNoNetwork)
      {
        // Any exception skips the navigation, so the user stays on this page.
        BranoVikClientController.DisplayNoNetworkAlert(this, false);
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

    public async void TapOnContact(object sender, EventArgs args)
    {
      try
      {
        Lock();

        // A sender that is not a Button, or a parameter that is not a DeviceContact, yields null
        // here; the resulting NullReferenceException is then reported through the general catch.
        DeviceContact contact = (sender as Button).CommandParameter as DeviceContact;

        // Contacts already sent are ignored, so a second tap on the same row makes no request.
        if (contact.EmailSent != true)
        {
          // Set from the send's result, so a failed send leaves the contact invitable again.
          contact.EmailSent = await BranoVikClientController.GetInstance().SentEmailInvites(this, new DeviceContact[] { contact });
        }
      }
      catch (BranoVikErrorNoNetwork)
      {
        BranoVikClientController.DisplayNoNetworkAlert(this, false);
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
  }
}
