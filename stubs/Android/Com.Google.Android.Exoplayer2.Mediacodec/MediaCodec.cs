// Stands in for Android: ExoPlayer's MediaCodec renderer errors (decoder init failure, decoder query failure).
namespace Com.Google.Android.Exoplayer2.Mediacodec
{
    public static class MediaCodecRenderer
    {
        public class DecoderInitializationException : Java.Lang.Exception
        {
            public DecoderInitializationException(string message, Java.Lang.Throwable cause, string mimeType, bool secureDecoderRequired) : base(message, cause)
            {
                MimeType = mimeType;
                SecureDecoderRequired = secureDecoderRequired;
            }

            public string MimeType { get; }
            public bool SecureDecoderRequired { get; }
        }
    }

    public static class MediaCodecUtil
    {
        public class DecoderQueryException : Java.Lang.Exception
        {
            /// <summary>
            /// Message is null here; ExoPlayer's says the media codecs could not be queried.
            /// </summary>
            public DecoderQueryException(Java.Lang.Throwable cause) : base(null, cause) { }
        }
    }
}
