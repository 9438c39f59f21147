/*
 * Builds a tappable tile with an icon above a single-line caption on a sky-blue background. Icon
 * size and font size come from SizeHelper values multiplied by a scale factor. After construction,
 * onTap sets the tap handler, and ChildBounds reports the tile's position by summing offsets up
 * its parent chain.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace ZalroDex{
	public class DetailAction : StackLayout{

		public DetailAction(string icon, string name, Color? textColor = null, double scale = 1){
			// A Color default would not be a compile-time constant, so the parameter is nullable
			// and null becomes white here.
			textColor = (textColor == null) ? Color.White : textColor;

			this.HorizontalOptions = LayoutOptions.FillAndExpand;
			this.VerticalOptions = LayoutOptions.CenterAndExpand;
			this.Spacing = 0;
			this.Padding = new Thickness(SizeHelper.Margin / 3, SizeHelper.Margin);
			this.BackgroundColor = BranovikColor.BlueSky;

			// The icon is retried up to 3 times, 500 ms apart, and is cached for 300 days.
			this.Children.Add(new CachedImage {
				Source = icon,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = SizeHelper.ActionIcon * scale,
				HeightRequest = SizeHelper.ActionIcon * scale,
                DownsampleToViewSize = true,
                RetryCount = 3,
                RetryDelay = 500,
				CacheDuration = new TimeSpan(300, 0, 0, 0)
			});
			this.Children.Add(new Label {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = textColor.Value,
				Text = name,
				FontSize = SizeHelper.FontBig * scale,
				HorizontalTextAlignment = TextAlignment.Center,
				LineBreakMode = LineBreakMode.NoWrap
			});
		}

		private DetailAction(){}


		public Xamarin.Forms.Rectangle ChildBounds()
		{
			// get location on screen of parent myView
			VisualElement _myview = this;

			double x = 0;
			double y = 0;

			// Sums X and Y up the whole parent chain, which gives the screen position.
			do
			{
				x += _myview.X;
				y += _myview.Y;
				_myview = _myview.Parent as VisualElement;

			} while (_myview != null);

			// Y is moved down by the tile's own height, so the rectangle starts just below it: a
			// tile at y = 100 with height 40 gives Y = 140.
			return new Xamarin.Forms.Rectangle { X = x, Y = y + this.Bounds.Height, Width = this.Bounds.Width, Height = this.Bounds.Height};
		}

		public void onTap(Command c){
			// Clearing every recognizer first means repeated calls replace the handler rather than
			// stacking handlers.
			this.GestureRecognizers.Clear();
			this.GestureRecognizers.Add(new TapGestureRecognizer{ Command = c, NumberOfTapsRequired = 1 });
		}

		public void onTap(Action a){
			// Only a single existing recognizer is removed; if two or more are present, the new
			// one is added alongside them.
			if(this.GestureRecognizers.Count == 1){
				this.GestureRecognizers.Remove(this.GestureRecognizers[0]);
			}
			this.GestureRecognizers.Add(new TapGestureRecognizer{ Command = new Command(a), NumberOfTapsRequired = 1 });
		}
	}
}
