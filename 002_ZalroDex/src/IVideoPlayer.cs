/*
 * Declares a contract for starting audio or video playback from a URL.
 */
namespace ZalroDex
{
    public interface IVideoPlayer
    {
        void Start(bool isAudio, string url, string bgUrl, string title, string artist);
    }
}
