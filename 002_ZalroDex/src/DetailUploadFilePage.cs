/*
 * Shows the details of a file that is still uploading. The header icon is chosen from the file's
 * MIME type and the title is the bare file name. Info rows give the size, creation date and
 * modification date. The one action cancels the upload after a confirmation alert, then shows a
 * notice and pops the page.
 */
using System;
using System.IO;
using FFImageLoading.Forms;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalroDex{
	public class DetailUploadFilePage : DetailPage {

		private UploadTask task;
		private MediaFileInfo file;

		public DetailUploadFilePage(UploadTask task, MediaFileInfo file)
		: base(MimeTypeToImageSourceConverter.GetFileImageFromMimeType(file.MimeType), Path.GetFileName(file.Filename)) {

			this.task = task;
			this.file = file;
			var actionDel = addAction("white_delete.png", Translation.BranoVikLoc.CancelUpload);
			actionDel.onTap(() => OnButtonDeleteClicked());

			var sizeLabel = addInfo(Translation.BranoVikLoc.Size);
			// The size is cast to long because that is the type SizeToString takes.
			sizeLabel.Text = ValueConverter.SizeToString((long)file.Size);

			var createdAtLabel = addInfo(Translation.BranoVikLoc.Created);
			createdAtLabel.Text = file.CreationDate.ToString();

			var updatedAtLabel = addInfo(Translation.BranoVikLoc.Updated);
			updatedAtLabel.Text = file.ModificationDate.ToString();
		}
		
		/// <summary>
		/// This is async void, so failures cannot reach the caller and are handled here instead. A
		/// missing network gets its own alert, and anything else gets the generic error alert.
		/// </summary>
		public async void OnButtonDeleteClicked() {
			try{
				string msg = Translation.BranoVikLoc.Delete + " " + Path.GetFileName(file.Filename);
				string msg2 = Translation.BranoVikLoc.WarnCancelUpload;
				var answer = await DisplayAlert(msg, msg2, Translation.BranoVikLoc.Yes, Translation.BranoVikLoc.No);
				if(answer){
					BranoVikUploader.GetInstance().CancelUpload(task);
					// If CancelUpload throws, the notice and the PopAsync are skipped, so the page
					// stays open behind the error alert.
					await DisplayAlert(Translation.BranoVikLoc.OK, Translation.BranoVikLoc.UploadCanceled, Translation.BranoVikLoc.OK);
					await Navigation.PopAsync();
				}
			} catch(BranoVikErrorNoNetwork){
				BranoVikClientController.DisplayNoNetworkAlert(this, false);
			} catch(Exception ex){
				BranoVikClientController.DisplayUnknownError(this, ex);
			}

		}
	}
}
