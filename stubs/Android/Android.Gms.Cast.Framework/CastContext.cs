// Stands in for Android: the Google Cast framework (CastContext, SessionManager, CastButtonFactory); no Cast device is ever found here.
using Android.Content;
using AndroidX.MediaRouter.App;
using AndroidX.MediaRouter.Media;

namespace Android.Gms.Cast.Framework
{
    public sealed class CastContext : Java.Lang.Object
    {
        static CastContext shared;

        CastContext() { }

        public SessionManager SessionManager { get; } = new SessionManager();
        public MediaRouteSelector MergedSelector { get; } = new MediaRouteSelector("com.google.android.gms.cast.CATEGORY_CAST");

        public static CastContext GetSharedInstance(Context context)
        {
            lock (typeof(CastContext)) return shared ??= new CastContext();
        }
    }

    public sealed class SessionManager : Java.Lang.Object
    {
        internal SessionManager() { }

        // Null: no Cast device was ever found, so no session was ever started.
        public CastSession CurrentCastSession => null;

        public void EndCurrentSession(bool stopCasting) { } // there is never a session to end
    }

    public sealed class CastSession : Java.Lang.Object
    {
        CastSession() { }
    }

    public static class CastButtonFactory
    {
        // The button looks for routes of the Cast category.
        public static void SetUpMediaRouteButton(Context context, MediaRouteButton mediaRouteButton) =>
            mediaRouteButton.RouteSelector = CastContext.GetSharedInstance(context).MergedSelector;
    }
}
