/*
 * Shows one upload task as a single row: a file-type icon, the file name, a small file caption,
 * the size, a progress bar with a percentage, and an info button. The progress bar and percentage
 * follow the bound object's Progress through data bindings. The icon, name and size are copied by
 * hand from the task's File each time the binding context changes. The info button looks up fresh
 * file details through the platform media service and opens a detail page while the owning page is
 * locked. Errors on both paths are caught and shown as alerts.
 */
using System;

using Xamarin.Forms;
using FFImageLoading;
using FFImageLoading.Forms;

namespace ZalroDex
{

	public class BranoVikUploadTaskView : ContentView {

		private CachedImage imgPreview;
		private Label nameLabel;
		private Label typeLabel;
		private Label sizeLabel;
		private Button btnUploadInfo;
		private ProgressBar progressBar;
		private Label lblProgress;

		private readonly BusyContentPage page;
		private UploadTask uploadTask;


		protected static readonly IValueConverter ImageConverter = new MimeTypeToImageSourceConverter ();
		protected static readonly IValueConverter SizeConverter  = ValueConverter.OneWay<long,string>(ValueConverter.SizeToString);
		/// <summary>
		/// Turns the bound double Progress into the text of lblProgress.
		/// </summary>
		protected static readonly IValueConverter PercentConverter = ValueConverter.OneWay<double,string>(ValueConverter.PercentToString);

		protected override void OnBindingContextChanged ()
		{
			try
			{
				base.OnBindingContextChanged ();

				// Only an UploadTask fills the row. Null, any other type, or a task with no File
				// all go to Reset, so the row does not keep text from an earlier task.
				if (BindingContext != null && BindingContext is UploadTask) {
					// Kept in a field so the info button handler can reach the task after the
					// binding has been set.
					uploadTask = BindingContext as UploadTask;
					MediaFileInfo info = uploadTask.File;
					if (info != null)
					{
						if (imgPreview != null)
						{
							imgPreview.Source = MimeTypeToImageSourceConverter.GetFileImageFromMimeType (info.MimeType);
						}
						if (nameLabel != null)
						{
							nameLabel.Text = info.Filename;
						}
						if (sizeLabel != null)
						{
							// The cast to long matches SizeToString, the same converter the
							// long-to-string SizeConverter wraps.
							sizeLabel.Text = ValueConverter.SizeToString((long)info.Size);
						}
					} else {
						Reset();
					}
				} else {
					Reset();
				}

			}
			catch (BranoVikErrorNoNetwork) {
				BranoVikClientController.DisplayNoNetworkAlert (null, false);            
			} catch (Exception e) {
				BranoVikClientController.DisplayUnknownError (null, e);
			}
		}

		/// <summary>
		/// Only the name and size labels go back to the dash placeholder. The preview image and the
		/// type caption keep whatever they showed before.
		/// </summary>
		private void Reset(){
			if (nameLabel != null)
			{
				nameLabel.Text = "––";
			}
			if (sizeLabel != null)
			{
				sizeLabel.Text = "––";
			}
		}

		/// <summary>
		/// Builds the whole control tree once. The page is kept so the info button can lock it and
		/// navigate from it. The preview is a square of LineHeight minus one Margin on each side,
		/// which fits inside its container's Margin padding. For example, a LineHeight of 60 and a
		/// Margin of 5 give a 50 by 50 image in a 60-high row.
		/// </summary>
		public BranoVikUploadTaskView (BusyContentPage page)
		{
			this.page = page;
			this.HeightRequest = SizeHelper.LineHeight;

			imgPreview = new CachedImage ();
			imgPreview.HeightRequest = SizeHelper.LineHeight - 2 * SizeHelper.Margin;
			imgPreview.WidthRequest = SizeHelper.LineHeight - 2 * SizeHelper.Margin;

			nameLabel = new Label ();
			nameLabel.TextColor = BranovikColor.GrayTxt;
			nameLabel.LineBreakMode = LineBreakMode.TailTruncation;

			typeLabel = new Label ();
			typeLabel.FontSize = SizeHelper.FontSmall;
			typeLabel.Text = Translation.BranoVikLoc.file;
			typeLabel.TextColor = BranovikColor.GrayTxtSmall;

			sizeLabel = new Label ();
			sizeLabel.FontSize = SizeHelper.FontSmall;
			sizeLabel.TextColor = BranovikColor.GrayTxtSmall;

			btnUploadInfo = new Button ();
			btnUploadInfo.ImageSource = "blue_info.png";
			btnUploadInfo.VerticalOptions = LayoutOptions.FillAndExpand;
			btnUploadInfo.HorizontalOptions = LayoutOptions.CenterAndExpand;
			btnUploadInfo.BackgroundColor = Color.Transparent;
			btnUploadInfo.Clicked += OnNodeInfoButtonClicked;

			progressBar = new ProgressBar ();
			// Bound by the path Progress, so the bar updates from the bound object without another
			// binding-context change.
			progressBar.SetBinding (ProgressBar.ProgressProperty, new Binding("Progress"));
			progressBar.HorizontalOptions = LayoutOptions.FillAndExpand;
			progressBar.VerticalOptions = LayoutOptions.CenterAndExpand;

			lblProgress = new Label ();
			lblProgress.SetBinding (Label.TextProperty, new Binding ("Progress", converter: PercentConverter));
			lblProgress.FontSize = SizeHelper.FontSmall;

			// Three columns: the icon, then the name above a line holding the caption, size and
			// progress, then the info button pushed to the right edge by EndAndExpand.
			var content = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White,
				Children =
				{
					new StackLayout
					{
						VerticalOptions = LayoutOptions.CenterAndExpand,
						HorizontalOptions = LayoutOptions.Center,
						Orientation = StackOrientation.Horizontal,
						Padding = SizeHelper.Margin,
						Children = {
							imgPreview
						},
					},
					new StackLayout
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.Center,
						Spacing = 0,
						Children =
						{
							nameLabel,
							new StackLayout
							{
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Orientation = StackOrientation.Horizontal,
								Children =
								{
									typeLabel,
									sizeLabel,
									progressBar,
									lblProgress
								}
							}
						}
					},
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						HorizontalOptions = LayoutOptions.EndAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
						Children =
						{
							btnUploadInfo,
						}
					},
				}
			};

			this.Content = content;
		}

		/// <summary>
		/// Runs only when a Button raised the event and a task is bound. Because an async void
		/// handler has no task to carry exceptions, they are caught and shown here.
		/// </summary>
		public async void OnNodeInfoButtonClicked(object sender, EventArgs e) {
			try {
				if (sender is Button && uploadTask != null) {
					await DoInfoButtonClicked ();
				}
			}
			catch (BranoVikErrorNoNetwork) {
				BranoVikClientController.DisplayNoNetworkAlert (null, false);            
			} catch (Exception ce) {
				BranoVikClientController.DisplayUnknownError (null, ce);
			}
		}

		/// <summary>
		/// The page is locked before the lookup and unlocked in finally, so it is released even
		/// when the lookup or navigation throws. The exception still reaches the click handler.
		/// Details come fresh from the task's LocalUrl, not from the cached File. A null result
		/// opens nothing.
		/// </summary>
		private async System.Threading.Tasks.Task DoInfoButtonClicked() {
			try
			{
				page.Lock ();

				IMediaService dependencyService = DependencyService.Get<IMediaService> ();
				MediaFileInfo info = dependencyService.GetFileInfo (uploadTask.LocalUrl);
				if (info != null)
				{
					await page.Navigation.PushAsync (new DetailUploadFilePage(uploadTask, info));
				}

			} 
			finally {
				page.Unlock();
			}
		}
	}

}
