// Stand-in for Xamarin.Auth's Account and AccountStore (Android): accounts per service persisted as JSON in the app's files folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
        }

        public string Username { get; }
        public Dictionary<string, string> Properties { get; }
    }

    /// <summary>
    /// The library keeps accounts in an encrypted store, but this stub writes each service's
    /// accounts as plain JSON in the files folder.
    /// </summary>
    public class AccountStore
    {
        static readonly object gate = new object();
        readonly string path;

        AccountStore(Context context) => path = Path.Combine(context.FilesDir.AbsolutePath, "xamarin.auth.accounts.json");

        public static AccountStore Create(Context context) => new AccountStore(context ?? throw new ArgumentNullException(nameof(context)));

        // service -> username -> properties
        Dictionary<string, Dictionary<string, Dictionary<string, string>>> Load() => File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, Dictionary<string, string>>>>(File.ReadAllText(path))
            : new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();

        void Store(Dictionary<string, Dictionary<string, Dictionary<string, string>>> all)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(all));
        }

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (gate)
                return Load().TryGetValue(serviceId, out var accounts)
                    ? accounts.Select(a => new Account(a.Key, a.Value)).ToList()
                    : new List<Account>();
        }

        public void Save(Account account, string serviceId)
        {
            lock (gate)
            {
                var all = Load();
                if (!all.TryGetValue(serviceId, out var accounts)) all[serviceId] = accounts = new Dictionary<string, Dictionary<string, string>>();
                accounts[account.Username] = account.Properties;
                Store(all);
            }
        }

        public void Delete(Account account, string serviceId)
        {
            lock (gate)
            {
                var all = Load();
                if (all.TryGetValue(serviceId, out var accounts) && accounts.Remove(account.Username)) Store(all);
            }
        }
    }
}
