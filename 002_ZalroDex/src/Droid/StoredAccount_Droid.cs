/*
 * Keeps login credentials for the SERVICE name in a Xamarin.Auth AccountStore, and a per-login
 * option string in SharedPreferences of the same name. The constructor opens both stores once;
 * lookups, saves and deletes each scan the accounts stored under that service.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json.Linq;
using Xamarin.Auth;


using Xamarin.Forms;

using Android.Content;
using AndroidApp = Android.App;
using Json = Newtonsoft.Json;

[assembly: Xamarin.Forms.Dependency(typeof(ZalroDex.Droid.StoredAccount_Droid))]

namespace ZalroDex.Droid
{
    public class StoredAccount_Droid : IStoredAccount
    {
        private static readonly string SERVICE = "BranoVik";
        AccountStore accountStore;
        ISharedPreferences pref;
        public StoredAccount_Droid()
        {
            this.accountStore = AccountStore.Create(AndroidApp::Application.Context);
            // Mode 0 opens the preferences file private to the app.
            this.pref = AndroidApp::Application.Context.GetSharedPreferences(StoredAccount_Droid.SERVICE, 0);
        }

        /// <summary>
        /// Returns the first stored account only, with its options string looked up by login (null
        /// if none was saved); with no accounts it returns null.
        /// </summary>
        public Dictionary<string, string> GetStoredAccount()
        {
            var accounts = this.accountStore.FindAccountsForService(StoredAccount_Droid.SERVICE);
            foreach (var account in accounts)
            {
                string _login = account.Username;
                string _password = account.Properties["password"];
                string _me = account.Properties["me"];

                var _options = pref.GetString(_login, null);
                return new Dictionary<string, string>()
                {
                    { "login", _login },
                    { "password", _password },
                    { "me", _me },
                    { "options", _options }
                };
            }
            return null;
        }

        /// <summary>
        /// Updates the account whose username equals login exactly, case included, or else creates
        /// a new one.
        /// </summary>
        public void StoreAccount(string login, string password, string me)
        {
            var accounts = this.accountStore.FindAccountsForService(StoredAccount_Droid.SERVICE);
            foreach (var account in accounts)
            {
                if (account.Username == login)
                {
                    account.Properties["login"] = login;
                    account.Properties["password"] = password;
                    account.Properties["me"] = me;
                    this.accountStore.Save(account, StoredAccount_Droid.SERVICE);
                    return;
                }
            }
            var prop = new Dictionary<String, String>
                {
                    {"login", login},
                    {"password", password},
                    {"me", me}
                };

            // The login becomes the account's username, which every later lookup compares against.
            var newaccount = new Account(login, prop);
            this.accountStore.Save(newaccount, SERVICE);
            return;
        }

        public void DeleteAccount(string login)
        {
            var accounts = this.accountStore.FindAccountsForService(StoredAccount_Droid.SERVICE);
            foreach (var account in accounts)
            {
                // Usernames are compared lower-cased, so "ABC" and "abc" match; only the first
                // match is deleted.
                if (account.Username.ToLower() == login.ToLower())
                {
                    this.accountStore.Delete(account, StoredAccount_Droid.SERVICE);
                    return;
                }
            }
        }
        public void SaveJson(string login, string key, string data)
        {

        }

        public string LoadJson(string login, string key)
        {
            return null;
        }

        public void SaveOptions(string login, string options)
        {
            // Apply writes to disk in the background; the value is keyed by login, as
            // GetStoredAccount reads it.
            this.pref.Edit().PutString(login, options).Apply();
        }
    }
}
