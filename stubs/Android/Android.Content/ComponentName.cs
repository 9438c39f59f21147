// Stands in for Android: android.content.ComponentName (package + class of an app component).
using System;

namespace Android.Content
{
    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type)
        {
            PackageName = context.PackageName;
            Type = type;
        }

        public string PackageName { get; }
        public string ClassName => Type.FullName;
        internal Type Type { get; }
    }
}
