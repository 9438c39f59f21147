/*
 * Declares a page whose constructor is empty, so it shows no content.
 */
using Xamarin.Forms;

namespace ZalroDex
{
    public class InviteFriendsPage4 : ContentPage
    {
		public InviteFriendsPage4 ()
		{
        }


    }
}
