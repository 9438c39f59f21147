/*
 * Builds a black page with a fixed "search in progress" label next to a progress bar set to zero.
 * Both controls are set only in the constructor, so nothing here moves the bar or changes the text
 * afterwards.
 */
using System;
using Translation;
using Xamarin.Forms;

namespace ZalroDex
{
    public class InviteFriendsPage2 : ContentPage
    {
        Label lblSearchContacts;
        ProgressBar pbSearch;

        public InviteFriendsPage2()
        {
            // Hides the navigation bar's back button and blanks its title, so this page offers no
            // on-screen way back.
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetBackButtonTitle(this, "");
            
            this.Title = BranoVikLoc.InviteFriends.ToUpper();

            // This text is hard-coded and not taken from BranoVikLoc, so it does not follow the
            // app language.
            this.lblSearchContacts = new Label { BackgroundColor = Color.Transparent, TextColor = Color.White, Text = "Recherche des amis en cours...", LineBreakMode = LineBreakMode.TailTruncation, XAlign = TextAlignment.Center, YAlign = TextAlignment.Center};
            // Progress runs from 0 to 1. It starts and stays at 0 because no other member of this
            // class touches it.
            this.pbSearch = new ProgressBar { BackgroundColor = Color.Transparent, Progress = 0 };

            // The outer horizontal stack has a single child. That inner stack is centred
            // vertically (CenterAndExpand) and lays out the label, a spacer and the bar in one
            // row.
            var stackMain = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 20),BackgroundColor=Color.Black, Children = {
                    new StackLayout{ Orientation=StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Children = {
                            lblSearchContacts, 
                            new Frame{ BackgroundColor = Color.Transparent, Padding = new Thickness(0, 20)},
                            pbSearch
                        }
                    }
                }
            };
            Content = stackMain;
            
        }
    }
}
