/*
 * Declares an audio player contract and a request struct made of three strings.
 */
namespace ZalroDex
{
    public interface IAudioPlayer
    {
        void Init(string url);
        void Play();
        void Pause();
        void Stop();
        void Close();
    }

    public struct DekInfoRequest
    {
        public string type;
        public string iv;
        public string salt;
    }
}
