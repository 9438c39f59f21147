/*
 * Builds a list cell that shows a bold, vertically centred Title from its binding context on a
 * gray horizontal bar of small line height, used as a group header row.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;
using Android.OS;

namespace ZalroDex
{
    public class ContactHeaderCell : ViewCell
    {
        public ContactHeaderCell()
        {
            this.Height = SizeHelper.LineHeightSmall;

            var lblHeader = new Label
            {
                FontSize = SizeHelper.FontNormal,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
            };
            // The path is resolved against each row's binding context, so the group object must
            // expose a Title property.
            lblHeader.SetBinding(Label.TextProperty, "Title");


            View = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = BranovikColor.GrayHeader,
                Padding = new Thickness(SizeHelper.Margin, 7),
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    lblHeader,
                },
            };
        }
    }
}
