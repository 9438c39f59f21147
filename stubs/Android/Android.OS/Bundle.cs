// Stands in for Android: android.os.Bundle, a string-keyed value map.
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        /// <summary>
        /// A null key throws here; Android's Bundle accepts one.
        /// </summary>
        readonly Dictionary<string, object> values;

        public Bundle() { values = new Dictionary<string, object>(); }
        public Bundle(Bundle b) { values = new Dictionary<string, object>(b.values); }

        public bool ContainsKey(string key) => values.ContainsKey(key);
        public object Get(string key) => values.TryGetValue(key, out object v) ? v : null;
        internal void Put(string key, object value) => values[key] = value;

        T Read<T>(string key, T defaultValue) => values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;

        public void PutString(string key, string value) => Put(key, value);
        public void PutInt(string key, int value) => Put(key, value);
        public void PutLong(string key, long value) => Put(key, value);
        public void PutBoolean(string key, bool value) => Put(key, value);
        public void PutStringArray(string key, string[] value) => Put(key, value);

        public string GetString(string key) => Read<string>(key, null);
        public int GetInt(string key) => Read(key, 0);
        public long GetLong(string key) => Read(key, 0L);
        public bool GetBoolean(string key) => Read(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Read(key, defaultValue);
        public double GetDouble(string key, double defaultValue) => Read(key, defaultValue);
        public string[] GetStringArray(string key) => Read<string[]>(key, null);
    }
}
