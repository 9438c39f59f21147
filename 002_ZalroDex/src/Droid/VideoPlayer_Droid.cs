/*
 * Starts playback by launching PlayerActivity from the main activity's context, passing the media
 * and background URLs, the audio flag, and the title and artist text.
 */
using Android.Content;

using AndroidApp = Android.App;
using Android.OS;
using System.Runtime.CompilerServices;
using Android.Content.Res;

[assembly: Xamarin.Forms.Dependency(typeof(ZalroDex.Droid.VideoPlayer_Droid))]

namespace ZalroDex.Droid
{
    public class VideoPlayer_Droid : IVideoPlayer
    {
        public void Start(bool isAudio, string url, string bgUrl, string title, string artist)
        {
            PlayerActivity.startActivity(MainActivity.Context as AndroidApp::Activity, url, bgUrl, isAudio, title, artist);
        }
    }
}
