// Stands in for Android: android.content.SharedPreferences, kept in <device>/data/shared_prefs/<name>.json (read from the file each time, so the device folder stays the truth).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Android.Content
{
    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
        void Apply();
    }

    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly string name;

        SharedPreferences(string name) { this.name = name; }

        // One instance per name, as Context.getSharedPreferences returns.
        internal static SharedPreferences Get(string name)
        {
            lock (open)
            {
                if (!open.TryGetValue(name, out var p)) open[name] = p = new SharedPreferences(name);
                return p;
            }
        }

        string File => Path.Combine(Device.Dir("data/shared_prefs").Path, name + ".json");

        Dictionary<string, string> Read() => System.IO.File.Exists(File) ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, string>();

        public string GetString(string key, string defValue) { lock (this) return Read().TryGetValue(key, out string v) ? v : defValue; }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, string> changes = new Dictionary<string, string>();

            internal Editor(SharedPreferences prefs) { this.prefs = prefs; }

            public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor Remove(string key) { changes[key] = null; return this; }

            public bool Commit()
            {
                lock (prefs)
                {
                    Dictionary<string, string> values = prefs.Read();
                    foreach (var c in changes)
                        if (c.Value == null) values.Remove(c.Key); else values[c.Key] = c.Value;
                    System.IO.File.WriteAllText(prefs.File, JsonSerializer.Serialize(values));
                }
                // Always true: a failed write throws rather than returning false as Android's
                // commit does.
                return true;
            }

            /// <summary>
            /// Writes to the file before returning, whereas Android's apply writes to disk in the
            /// background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}
