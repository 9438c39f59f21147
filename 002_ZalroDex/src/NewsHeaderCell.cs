/*
 * Group header cell that shows a round avatar beside a bold title on a gray strip, with the avatar
 * bound to the group's AvatarUrl and the title bound to Title.
 */
using System;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace ZalroDex
{
	/// <summary>
	/// Custom header template with an avatar and a title
	/// </summary>
	public class NewsHeaderCell : ViewCell
    {
		#region Fields

		/// <summary>
		/// Static, so a single converter instance is shared by every header cell to turn the bound
		/// AvatarUrl into an image source.
		/// </summary>
		protected static readonly IValueConverter ImageConverter = new ImageCacheConverter();
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public NewsHeaderCell()
		{
			// The cell uses the small line height, and the avatar is that height minus one margin
			// so it fits inside the strip's vertical padding of half a margin on each side.
			this.Height = SizeHelper.LineHeightSmall;

			CachedImage avatar = new CachedImage
			{
				HeightRequest = SizeHelper.LineHeightSmall - SizeHelper.Margin,
				WidthRequest = SizeHelper.LineHeightSmall - SizeHelper.Margin,
				DownsampleToViewSize = true,
				RetryCount = 1,
				RetryDelay = 250,
				Transformations = { new CircleTransformation() }
			};
			avatar.SetBinding(CachedImage.SourceProperty, new Binding
			{
				Path = "AvatarUrl",
				Converter = ImageConverter
			});

			Label titleLabel = new Label{ FontSize = SizeHelper.FontNormal, FontAttributes = FontAttributes.Bold, TextColor = Color.Black, VerticalOptions = LayoutOptions.Center};
			titleLabel.SetBinding(Label.TextProperty, "Title");

			StackLayout titleStack = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = SizeHelper.LineHeight,
				BackgroundColor = BranovikColor.GrayHeader,
				Padding = new Thickness(SizeHelper.MarginBig, SizeHelper.Margin / 2),
				Spacing = SizeHelper.MarginBig,
				Orientation = StackOrientation.Horizontal,
				Children = { avatar, titleLabel }
			};

			this.View = titleStack;
		}
	}
}
