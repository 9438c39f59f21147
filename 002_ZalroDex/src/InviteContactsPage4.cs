/*
 * Second invite step: shows the contacts handed over from InviteContactsPage3 with name, email and
 * an invite button, lets the user invite them one by one or all together, and then leaves the
 * invite flow. As on the previous page, each row button carries its DeviceContact as
 * CommandParameter, and EmailSent drives both the request filter and the button image. Next and a
 * successful invite-all both wait one second. They then replace Application.Current.MainPage with
 * RootPage.createOrGet(false) and call rebuildMenu(false), which drops the navigation stack built
 * by the invite pages.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ZalroDex;
using Translation;
using Xamarin.Forms;

namespace ZalroDex
{
  public class InviteContactsPage4 : BusyContentPage
  {
    private ToolbarItem tbiNext;
    private Button btnInviteAll;
    private ListView lstContacts;
    private Label lblContactsNotRegistered;

    private ObservableCollection<DeviceContact> contacts;

    public InviteContactsPage4(List<DeviceContact> contacts) : base(true)
    {
      // Built as a new ObservableCollection from the list passed in; the ListView binds to this
      // copy.
      this.contacts = new ObservableCollection<DeviceContact>(contacts);

      // Unlike InviteContactsPage3, the back button stays visible, so the user can return to the
      // previous step.
      NavigationPage.SetHasBackButton(this, true);
      NavigationPage.SetBackButtonTitle(this, "");
      NavigationPage.SetTitleIconImageSource(this, "blanc.png");

      Title = BranoVikLoc.InviteContacts.ToUpper();

      tbiNext = new ToolbarItem { Text = BranoVikLoc.next };
      tbiNext.Clicked += OnButtonNextClicked; 
      ToolbarItems.Add(tbiNext);

      btnInviteAll = new Button { BackgroundColor = BranovikColor.BlueSky, CornerRadius = 0, Text = "  " + (BranoVikLoc.InviteAllContacts) + "  ", TextColor = Color.White };
      btnInviteAll.Clicked += OnButtonInviteAllClicked;

      // Counted once from the constructor argument, so 12 contacts gives "12 " plus the localized
      // text, and the label does not change afterwards.
      var strContactsNotRegistered = contacts.Count + " " + BranoVikLoc.ContactsMissingOnBranoVik;
      lblContactsNotRegistered = new Label { Text = strContactsNotRegistered, TextColor = Color.Gray };

      lstContacts = new ListView
      
      {
        ItemsSource = this.contacts,
        RowHeight = SizeHelper.LineHeight,
        BackgroundColor = BranovikColor.GrayLight,
        SeparatorColor = BranovikColor.GrayLight,
        SeparatorVisibility = SeparatorVisibility.Default,
        ItemTemplate = new DataTemplate(() =>
        {
          var labelName = new Label { TextColor = BranovikColor.GrayTxt };
          var labelEmail = new Label { TextColor = BranovikColor.GrayTxtSmall, FontSize = SizeHelper.FontSmall};

          labelName.SetBinding(Label.TextProperty, "Name");
          labelEmail.SetBinding(Label.TextProperty, "Email");

          var btnInvite = new Button();

          // CommandParameter carries the row's own DeviceContact into TapOnContact, and the image
          // reflects EmailSent through the converter.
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
              HeightRequest = SizeHelper.LineHeight,
              Padding = new Thickness(SizeHelper.Margin, 0, 0, 0),
              Orientation = StackOrientation.Horizontal,
              HorizontalOptions = LayoutOptions.FillAndExpand,
              BackgroundColor = Color.White,
              Children =
              {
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

      // Clears the selection at once so rows never stay highlighted; the null it sets re-enters
      // the handler harmlessly.
      lstContacts.ItemSelected += (sender, e) => { ((ListView)sender).SelectedItem = null; };
      
      stckMain = new StackLayout
      {
        VerticalOptions = LayoutOptions.FillAndExpand,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Orientation = StackOrientation.Vertical,
        Padding = SizeHelper.Margin,
        Spacing = SizeHelper.Margin,
        Children =
        {
          new StackLayout
          {
            Orientation = StackOrientation.Vertical,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.StartAndExpand,
            Children =
            {
              btnInviteAll,
              lblContactsNotRegistered,
              lstContacts
            }
          }
        }
      };
      Prepare();
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();

      NavigationPage.SetHasBackButton(this, true);
    }

    public async void OnButtonNextClicked(object sender, EventArgs e)
    {
      NavigationPage.SetHasBackButton(this, true);

      Unlock();

      // Waits one second before switching the main page; Next itself sends nothing.
      await Task.Delay(1000);

      var rootPage = RootPage.createOrGet(false);
      
      // Assigning MainPage replaces the whole navigation hierarchy, so this page and the earlier
      // invite pages can no longer be reached with Back.
      Application.Current.MainPage = rootPage;
      rootPage.rebuildMenu(false);
    }

    public async void TapOnContact(object sender, EventArgs args)
    {
      try
      {
        // The finally block pairs this with Unlock on every path, including both catches.
        Lock();

        // A null sender or parameter leads to a NullReferenceException, which is reported through
        // the general catch.
        DeviceContact contact = (sender as Button).CommandParameter as DeviceContact;

        // A contact already marked as sent makes no request; otherwise EmailSent takes the send's
        // result, so a failure leaves the row invitable.
        if (contact.EmailSent != true)
        {
          contact.EmailSent = await BranoVikClientController.GetInstance().SentEmailInvites(this, new DeviceContact[]{contact});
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

    public async void OnButtonInviteAllClicked(object sender, EventArgs e)
    {
      try
      {
        Lock();

        var contactsToInvite = new List<DeviceContact>();

        // Contacts are flagged before sending; a failed bulk send unflags them again, so they stay
        // offered for a retry.
        for (int x = 0; x < contacts.Count; x++)
        {
          if (!contacts[x].EmailSent)
          {
            contactsToInvite.Add(contacts[x]);
            contacts[x].EmailSent = true;
          }
        }

        // The request is made even when every contact was already flagged, in which case an empty
        // array is sent; the page only leaves when SentEmailInvites returns true.
        if (!await BranoVikClientController.GetInstance().SentEmailInvites(this, contactsToInvite.ToArray()))
        {
          // Returning after a failure keeps the user here with Next and the row buttons still
          // available.
          contactsToInvite.ForEach(c => c.EmailSent = false);
          return;
        }

        NavigationPage.SetHasBackButton(this, true);

        await Task.Delay(1000);

        // Same exit as Next: replacing MainPage ends the invite flow and discards its navigation
        // stack.
        var rootPage = RootPage.createOrGet(false);

        Application.Current.MainPage = rootPage;
        rootPage.rebuildMenu(false);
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
