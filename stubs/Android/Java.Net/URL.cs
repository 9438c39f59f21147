// Stands in for Android: java.net.URL (opening http(s) and file URLs).
using System.IO;
using System.Net.Http;

namespace Java.Net
{
    public sealed class URL : Java.Lang.Object
    {
        static readonly HttpClient http = new HttpClient();
        readonly System.Uri uri;

        public URL(string spec)
        {
            if (!System.Uri.TryCreate(spec, System.UriKind.Absolute, out uri)) throw new MalformedURLException("no protocol: " + spec);
        }

        public Stream OpenStream()
        {
            if (uri.IsFile) return File.OpenRead(uri.LocalPath);
            HttpResponseMessage response = http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult();
            // java.net throws FileNotFoundException for 404 and 410; this stub throws IOException
            // for every unsuccessful status.
            if (!response.IsSuccessStatusCode) throw new Java.IO.IOException("Server returned HTTP response code: " + (int)response.StatusCode + " for URL: " + uri);
            return response.Content.ReadAsStream();
        }

        public override string ToString() => uri.OriginalString;
    }

    public class MalformedURLException : Java.IO.IOException
    {
        public MalformedURLException(string message) : base(message) { }
    }
}
