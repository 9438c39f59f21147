/*
 * Full-screen playback page. It hides the navigation bar, turns off the master-detail swipe
 * gesture while it is shown, and gives a VideoView the media URL, the background URL and the audio
 * flag.
 */
using Xamarin.Forms;
namespace ZalroDex {
    public class VideoPlayerPage : ContentPage {
        public VideoPlayerPage(bool isAudio, string url, string bgUrl) {
           
            // The order matters: the media URL comes first and the background URL second in
            // FileSource.
            string[] videoSource = { url, bgUrl };
            NavigationPage.SetHasNavigationBar(this, false);
            BranovikApp.Instance.execOnMasterDetailPage(obj => {
                obj.IsGestureEnabled = false;
            });
            Content = new VideoView();
            Content.SetValue(VideoView.FileSourceProperty, videoSource);
            Content.SetValue(VideoView.IsAudioProperty, isAudio);
        }

        /// <summary>
        /// Turns the gesture back on whenever the page leaves the screen.
        /// </summary>
        protected override void OnDisappearing() {
            BranovikApp.Instance.execOnMasterDetailPage(obj => {
                    obj.IsGestureEnabled = true;
            });
        }
    }
}
