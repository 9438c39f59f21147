// Stands in for Android: android.content.Intent (action, data, target class, flags, extras).
using System;
using System.Collections.Generic;

using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        Bundle extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { SetClass(packageContext, type); }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }
        /// <summary>
        /// This is an empty set when no category was added, whereas Android's getCategories gives
        /// null.
        /// </summary>
        public ICollection<string> Categories { get; } = new HashSet<string>();
        // As on Android, a copy of the extras, or null when there are none.
        public Bundle Extras => extras == null ? null : new Bundle(extras);

        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetClass(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); return this; }

        Intent Put(string name, object value) { (extras ??= new Bundle()).Put(name, value); return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, double value) => Put(name, value);

        public string GetStringExtra(string name) => extras?.GetString(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
        public double GetDoubleExtra(string name, double defaultValue) => extras == null ? defaultValue : extras.GetDouble(name, defaultValue);

        /// <summary>
        /// Shows only the action, data and class name; Android's form also lists categories and
        /// flags, and gives the package with the class.
        /// </summary>
        public override string ToString() => "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "") + (Component != null ? "cmp=" + Component.ClassName + " " : "") + "}";
    }
}
