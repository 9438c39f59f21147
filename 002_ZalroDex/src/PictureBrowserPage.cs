using System;
using System.Collections.Generic;
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace ZalroDex
{
    /// <summary>
    /// Shows pictures in a horizontal carousel, each with a loading indicator and pinch-to-zoom.
    /// </summary>
    public class PictureBrowserPage : ContentPage
    {
		private List<string> lstUrls;
		private List<ContentPage> lstPages;

		/// <summary>
		/// Static, so it is resolved once when the type is first used and shared by every instance.
		/// </summary>
		private static IImageResizer imageResizer = DependencyService.Get<IImageResizer>();

		public PictureBrowserPage(string[] pictureUrls)
        {
			NavigationPage.SetBackButtonTitle(this, "");
			NavigationPage.SetTitleIconImageSource(this, "blanc.png");

			var carousel = new CarouselView()
			{
				ItemsLayout = (LinearItemsLayout)LinearItemsLayout.Horizontal,
				ItemsSource = pictureUrls,
				ItemTemplate = new DataTemplate(() =>
				{
					var activityIndicator = new ActivityIndicator
					{
						IsRunning = true,
						IsVisible = true,
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						Scale = 3,
						Color = Color.White
					};
					var image = new CachedImage
					{
						DownsampleToViewSize = true,
						RetryCount = 3,
						RetryDelay = 500,
						CacheDuration = TimeSpan.FromDays(300),
						BitmapOptimizations = true,
						IsOpaque = true
					};

					// Path "." binds each carousel item, a URL string, through the converter to
					// the image source.
					image.SetBinding(CachedImage.SourceProperty, new Binding { Path = ".", Converter = new ImageCacheConverter() });

					image.Aspect = Aspect.AspectFit;

                    //Pinch to Zoom.
                    var pinch = new PinchGestureRecognizer();
					// These locals are created per item template, so each picture keeps its own
					// zoom state.
					double currentScale = 1;
					double startScale = 1;
					double xOffset = 0;
					double yOffset = 0;
					pinch.PinchUpdated += (object sender, PinchGestureUpdatedEventArgs e) =>
					{
						if (e.Status == GestureStatus.Started)
						{
							// Scale, anchor and translation are read and written on the pinched
							// image, not on the whole carousel.
							startScale = image.Scale;
							image.AnchorX = 0;
							image.AnchorY = 0;
						}
						if (e.Status == GestureStatus.Running)
						{
							// Calculate the scale factor to be applied. 
							currentScale += (e.Scale - 1) * startScale;
							// Scale never drops below 1, so the view cannot shrink smaller than
							// its normal size.
							currentScale = Math.Max(1, currentScale);
							// The ScaleOrigin is in relative coordinates to the wrapped user interface element,
							// so get the X pixel coordinate.
							double renderedX = image.X + xOffset;
							double deltaX = renderedX / Width;
							double deltaWidth = Width / (image.Width * startScale);
							double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

							// The ScaleOrigin is in relative coordinates to the wrapped user interface element,
							// so get the Y pixel coordinate.
							double renderedY = image.Y + yOffset;
							double deltaY = renderedY / Height;
							double deltaHeight = Height / (image.Height * startScale);
							double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

							// Calculate the transformed element pixel coordinates.
							double targetX = xOffset - (originX * image.Width) * (currentScale - startScale);
							double targetY = yOffset - (originY * image.Height) * (currentScale - startScale);

							// Apply translation based on the change in origin.
							image.TranslationX = Math.Min(0, Math.Max(targetX, -image.Width * (currentScale - 1)));
							image.TranslationY = Math.Min(0, Math.Max(targetY, -image.Height * (currentScale - 1)));

							// Apply scale factor.
							image.Scale = currentScale;
						}
						if (e.Status == GestureStatus.Completed)
						{
							// Store the translation delta's of the wrapped user interface element.
							xOffset = image.TranslationX;
							yOffset = image.TranslationY;
						}
					};
					image.GestureRecognizers.Add(pinch);
					activityIndicator.BindingContext = image;
					// Overrides the white color set above.
					activityIndicator.Color = Color.Black;
					// The indicator is visible only while the image reports it is loading.
					activityIndicator.SetBinding(IsVisibleProperty, "IsLoading");

					var stack = new StackLayout() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
					stack.Children.Add(activityIndicator);
					stack.Children.Add(image);
					
					return stack;
				})
			};

            Content = carousel;
        }
    }
}
