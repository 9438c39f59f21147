using System;
using System.Globalization;
using FFImageLoading.Forms;
using Refractored.XamForms.PullToRefresh;
using Xamarin.Forms;

namespace ZalroDex
{
    /// <summary>
    /// Base of the detail screens: a big image on the blue header, then action rows, info rows and
    /// the free content (DetailContent) in the order they are first used, and a bottom action row.
    /// The whole page scrolls inside a pull-to-refresh layout that subclasses may enable.
    /// </summary>
    public class DetailPage : BusyContentPage
    {
        protected static readonly IValueConverter NodeSizeConverter = new NodeToSizeConverter();

        protected PullToRefreshLayout pullable;
        protected CachedImage MainImage;
        private StackLayout detailContent;
        private StackLayout stkItems;
        private StackLayout stkBottomActions;
        private StackLayout currentActionRow;

        public DetailPage(string imageSource, string title) : base(true)
        {
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetTitleIconImageSource(this, "blanc.png");
            Title = title;
            BackgroundColor = BranovikColor.GrayLight;

            MainImage = new CachedImage
            {
                Source = (ImageSource)ImageConverter.Convert(imageSource, typeof(ImageSource), null, CultureInfo.CurrentCulture),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = SizeHelper.LogoWidth / 2,
                DownsampleToViewSize = true,
                RetryCount = 3,
                RetryDelay = 500,
                CacheDuration = TimeSpan.FromDays(300)
            };
            stkItems = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 1 };
            detailContent = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = SizeHelper.MarginVerySmall };
            stkBottomActions = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 1, IsVisible = false };

            pullable = new PullToRefreshLayout
            {
                IsPullToRefreshEnabled = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new ScrollView
                {
                    Content = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        Spacing = 1,
                        Children =
                        {
                            new StackLayout
                            {
                                BackgroundColor = BranovikColor.BlueSky,
                                Padding = SizeHelper.Margin,
                                Children = { MainImage }
                            },
                            stkItems,
                            stkBottomActions
                        }
                    }
                }
            };
            stckMain = pullable;
            Prepare();
        }

        /// <summary>
        /// Actions added one after another share a row; an info row added in between starts a new
        /// action row below it.
        /// </summary>
        protected DetailAction addAction(string icon, string name)
        {
            if (currentActionRow == null)
            {
                currentActionRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 1 };
                stkItems.Children.Add(currentActionRow);
            }
            DetailAction action = new DetailAction(icon, name);
            currentActionRow.Children.Add(action);
            return action;
        }

        protected DetailAction addBottomAction(string icon, string name)
        {
            DetailAction action = new DetailAction(icon, name);
            stkBottomActions.Children.Add(action);
            stkBottomActions.IsVisible = true;
            return action;
        }

        /// <summary>
        /// Adds a row with the caption on the left and returns the empty value label on its right.
        /// </summary>
        protected Label addInfo(string caption)
        {
            Label value = new Label
            {
                TextColor = BranovikColor.GrayTxt,
                FontSize = SizeHelper.FontBig,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            stkItems.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                Padding = new Thickness(SizeHelper.Margin, SizeHelper.MarginSmall),
                Children =
                {
                    new Label { Text = caption, TextColor = BranovikColor.BlackAlmost, FontSize = SizeHelper.FontBig, FontAttributes = FontAttributes.Bold },
                    value
                }
            });
            currentActionRow = null;
            return value;
        }

        /// <summary>
        /// Free content, placed below the rows added before its first use.
        /// </summary>
        protected StackLayout DetailContent
        {
            get
            {
                if (detailContent.Parent == null)
                {
                    stkItems.Children.Add(detailContent);
                    currentActionRow = null;
                }
                return detailContent;
            }
        }

        protected static DateTime UnixTimeStampToDateTime(int timestamp)
            => DateHelper.UnixTimeStampToDateTime(timestamp);
    }
}
