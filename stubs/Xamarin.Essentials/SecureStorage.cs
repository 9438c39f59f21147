// Stand-in for Xamarin.Essentials' SecureStorage: key/values persisted in a JSON file in the app's files folder;
// reads and writes run off the calling thread, as on Android.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The library encrypts values with a key from the Android keystore, but this stub writes them
    /// unencrypted to a JSON file.
    /// </summary>
    public static class SecureStorage
    {
        static readonly object gate = new object();

        static string FilePath => Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "xamarin.essentials.securestorage.json");

        static Dictionary<string, string> Load() =>
            File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        static void Store(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        public static Task<string> GetAsync(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) throw new ArgumentNullException(nameof(key));
            return Task.Run(() => { lock (gate) return Load().TryGetValue(key, out string v) ? v : null; });
        }

        public static Task SetAsync(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key)) throw new ArgumentNullException(nameof(key));
            if (value == null) throw new ArgumentNullException(nameof(value));
            return Task.Run(() =>
            {
                lock (gate)
                {
                    var values = Load();
                    values[key] = value;
                    Store(values);
                }
            });
        }

        public static bool Remove(string key)
        {
            lock (gate)
            {
                var values = Load();
                if (!values.Remove(key)) return false;
                Store(values);
                return true;
            }
        }
    }
}
