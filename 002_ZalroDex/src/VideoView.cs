/*
 * Shared video view. FileSource and IsAudio are bindable inputs for playback. Stop runs StopAction
 * if one is attached. Dismiss turns the root page's gesture back on and pops the page.
 */
using System;
using Xamarin.Forms;
namespace ZalroDex {
    public class VideoView:View {
        public Action StopAction;
        public static readonly BindableProperty FileSourceProperty = BindableProperty.Create<VideoView, string[]>(p => p.FileSource, null);
        /// <summary>
        /// Both properties default to null, and the nullable bool lets "unset" be told apart from
        /// false.
        /// </summary>
        public static readonly BindableProperty IsAudioProperty=BindableProperty.Create<VideoView, bool?>(p => p.IsAudio, null);
        public string[] FileSource {
            get { return (string[]) GetValue(FileSourceProperty); }
            set { SetValue(FileSourceProperty, value); }
        }
        public bool? IsAudio {
            get { return (bool?) GetValue(IsAudioProperty); }
            set { SetValue(IsAudioProperty, value); }
        }
        public void Stop() {
            if (StopAction != null)
                StopAction();
        }
        public void Dismiss() {
            // Expects the view to be a Page's direct Content, as VideoPlayerPage sets it up.
            // Otherwise p is null when Navigation is used.
            Page p = Parent as Page;
            MasterDetailPage rootPage = RootPage.GetInstance();
            if (rootPage != null)
                rootPage.IsGestureEnabled = true;
            p.Navigation.PopAsync();
        }
    }
}
