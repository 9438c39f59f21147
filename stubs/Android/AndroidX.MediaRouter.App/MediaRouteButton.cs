// Stands in for Android: androidx.mediarouter MediaRouteButton and MediaRouteSelector (the route kinds the button looks for).
using Android.Content;
using Android.Views;

namespace AndroidX.MediaRouter.App
{
    public class MediaRouteButton : View
    {
        public MediaRouteButton(Context context) : base(context) { }

        public AndroidX.MediaRouter.Media.MediaRouteSelector RouteSelector { get; set; }
    }
}

namespace AndroidX.MediaRouter.Media
{
    public sealed class MediaRouteSelector : Java.Lang.Object
    {
        internal MediaRouteSelector(string controlCategory) { ControlCategories = new[] { controlCategory }; }

        public System.Collections.Generic.IList<string> ControlCategories { get; }
    }
}
