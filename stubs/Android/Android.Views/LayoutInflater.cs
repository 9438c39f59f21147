// Stands in for Android: android.view.LayoutInflater, building views from Resources/layout/<name>.xml.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;

namespace Android.Views
{
    internal static class LayoutInflater
    {
        // Element name -> view type; names that are not here are not used by the app's layouts.
        static readonly Dictionary<string, Func<Context, View>> views = new Dictionary<string, Func<Context, View>>
        {
            ["FrameLayout"] = c => new Android.Widget.FrameLayout(c),
            ["LinearLayout"] = c => new Android.Widget.LinearLayout(c),
            ["RelativeLayout"] = c => new Android.Widget.RelativeLayout(c),
            ["TextView"] = c => new Android.Widget.TextView(c),
            ["ImageView"] = c => new Android.Widget.ImageView(c),
            ["ImageButton"] = c => new Android.Widget.ImageButton(c),
            ["com.google.android.exoplayer2.ui.PlayerView"] = c => new Com.Google.Android.Exoplayer2.UI.PlayerView(c),
            ["com.google.android.exoplayer2.ui.PlayerControlView"] = c => new Com.Google.Android.Exoplayer2.UI.PlayerControlView(c),
            ["androidx.mediarouter.app.MediaRouteButton"] = c => new AndroidX.MediaRouter.App.MediaRouteButton(c),
        };

        internal static View Inflate(Context context, int layoutResId) =>
            Create(context, XDocument.Load(Resources.File("layout/" + Resources.Name("Layout", layoutResId) + ".xml")).Root);

        static View Create(Context context, XElement e)
        {
            // Only the tags in the table can be built; Android instantiates any view class the tag
            // names.
            if (!views.TryGetValue(e.Name.LocalName, out var make)) throw new InflateException("Binary XML file: Error inflating class " + e.Name.LocalName);
            View view = make(context);
            // Only id and visibility are read; layout sizes and all other attributes are ignored,
            // unlike Android.
            string id = (string)e.Attribute(Resources.AndroidNs + "id");
            if (id != null) view.Id = Resources.Id("Id", id.Substring(id.IndexOf('/') + 1));
            string visibility = (string)e.Attribute(Resources.AndroidNs + "visibility");
            if (visibility != null) view.Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), visibility, true);
            foreach (XElement child in e.Elements()) ((ViewGroup)view).AddView(Create(context, child));
            return view;
        }
    }

    public class InflateException : Android.Util.AndroidRuntimeException
    {
        public InflateException(string message) : base(message) { }
    }
}
