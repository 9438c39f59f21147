// Stands in for Android: java.net.CookieHandler / CookieManager / CookiePolicy (the process-wide cookie handler and its policy).
namespace Java.Net
{
    public abstract class CookieHandler : Java.Lang.Object
    {
        public static CookieHandler Default { get; set; }
    }

    public class CookieManager : CookieHandler
    {
        public ICookiePolicy CookiePolicy { get; private set; } = Java.Net.CookiePolicy.AcceptOriginalServer;

        public void SetCookiePolicy(ICookiePolicy cookiePolicy)
        {
            if (cookiePolicy != null) CookiePolicy = cookiePolicy;
        }
    }

    public interface ICookiePolicy
    {
        bool ShouldAccept(System.Uri uri, System.Net.Cookie cookie);
    }

    public static class CookiePolicy
    {
        // As java.net: the cookie's domain must domain-match the host it came from.
        public static ICookiePolicy AcceptOriginalServer { get; } = new Policy((u, c) => string.IsNullOrEmpty(c.Domain) || u.Host.EndsWith(c.Domain.TrimStart('.'), System.StringComparison.OrdinalIgnoreCase));

        sealed class Policy : Java.Lang.Object, ICookiePolicy
        {
            readonly System.Func<System.Uri, System.Net.Cookie, bool> accept;
            internal Policy(System.Func<System.Uri, System.Net.Cookie, bool> accept) { this.accept = accept; }
            public bool ShouldAccept(System.Uri uri, System.Net.Cookie cookie) => accept(uri, cookie);
        }
    }
}
