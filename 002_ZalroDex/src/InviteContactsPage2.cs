/*
 * Second step of the invite-contacts flow. It shows a searching message and a progress bar, then
 * loads the device contacts and asks the server which of their emails already have accounts.
 * Contacts are split into those found and those not found. If any were found, InviteContactsPage3
 * opens with both lists. If none were found but some contacts exist, InviteContactsPage4 opens
 * with the rest. With no contacts at all, the root page becomes the main page after a one-second
 * pause. The search starts from the constructor, and navigation runs on the main thread with
 * errors shown as alerts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZalroDex
{
    public class InviteContactsPage2 : ContentPage 
	{
        Label lblSearchContacts;
        ProgressBar pbSearch;

        public InviteContactsPage2()
		{
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetTitleIconImageSource (this, "blanc.png");
            Title = Translation.BranoVikLoc.InviteContacts.ToUpper();

            BackgroundColor = BranovikColor.BlueDark;
            BackgroundImageSource = "bgmenu.png";

            lblSearchContacts = new Label()
			{
				BackgroundColor = Color.Transparent,
				TextColor = Color.White,
				Text = Translation.BranoVikLoc.SearchingContacts,
				LineBreakMode = LineBreakMode.WordWrap,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
			};

            pbSearch = new ProgressBar() {
				BackgroundColor = Color.Transparent,
				Progress = 0,
			};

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
							HorizontalOptions = LayoutOptions.FillAndExpand,
							Orientation = StackOrientation.Vertical,
							VerticalOptions = LayoutOptions.CenterAndExpand,
							Children =
							{
								lblSearchContacts,
                                new Frame
                                {
                                    BackgroundColor = Color.Transparent,
                                    Padding = new Thickness(0, SizeHelper.MarginBig),
                                },
								pbSearch,
							}
						},
							
					}
				}, 
				0
			);

            // Starts the search as soon as the page is built, passing this page to the lambda.
            AsyncHelper.execAsync(async (Page page) =>
			{
                await SearchForContacts(page);
            }, this, true);
        }



        public async Task<bool> SearchForContacts(Page page)
		{
            var contactsOnBranovik = new List<DeviceContact>();
            var contactsOutOfBranovik = new List<DeviceContact>();

            var contactsInformation = Xamarin.Forms.DependencyService.Get<IContactsInformation>();
            var contacts = await contactsInformation.GetContacts();

            // The result is keyed by email. Its value supplies the avatar for contacts that
            // matched.
            var existingEmails = await BranoVikClientController.GetInstance().GetExistingEmails(contacts);

            foreach (var contact in contacts)
            {
                if (existingEmails.ContainsKey(contact.Email))
                {
                    contact.Avatar = existingEmails[contact.Email].avatar;
                    if (contact.Avatar != null && contact.Avatar.StartsWith("//"))
                    {
                        contact.Avatar = "https:" + contact.Avatar;
                    }
                    contactsOnBranovik.Add(contact);
                }
                else
                {
                    contactsOutOfBranovik.Add(contact);
                }
                // Each contact adds 1/Count, so the bar nears 1 after the last contact. With 4
                // contacts it rises by 0.25 each step. An empty list skips the loop, so no
                // division by zero occurs.
                pbSearch.Progress += 1f / contacts.Count;
            }

            // The navigation is queued on the main thread and true is returned straight away,
            // before it completes. Nothing awaits the lambda, so its errors are caught inside it.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
			{
				try {
					NavigationPage.SetHasBackButton(this, false);
					NavigationPage.SetBackButtonTitle(this, "");
					NavigationPage.SetTitleIconImageSource (this, "blanc.png");

					if (contactsOnBranovik.Count > 0) {
						InviteContactsPage3 nextPage = new InviteContactsPage3(contactsOnBranovik, contactsOutOfBranovik);
						NavigationPage.SetBackButtonTitle(nextPage, "");
						NavigationPage.SetTitleIconImageSource (nextPage, "blanc.png");
						await BranovikApp.PushModalAsync(nextPage, true);
					}
					else if (contactsOutOfBranovik.Count > 0) {
						await BranovikApp.PushModalAsync(new InviteContactsPage4(contactsOutOfBranovik), true);
					}
					else {
						// With no contacts at all, the searching screen stays visible for one
						// second before the root page replaces it.
						await Task.Delay(1 * 1000);

						var rootPage = RootPage.createOrGet(false);
						Application.Current.MainPage = rootPage;
						rootPage.rebuildMenu(false);
					}

				}
				catch (BranoVikErrorNoNetwork) {
					BranoVikClientController.DisplayNoNetworkAlert (this, false);            
				} catch (Exception e) {
					BranoVikClientController.DisplayUnknownError (this, e);
				}
                
            });
			return true;
		}

    }
}
