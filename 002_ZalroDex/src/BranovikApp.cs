/*
 * Runs the Xamarin.Forms application shell. Boot shows a LoginWaitPage and starts its login;
 * onLoginWaitDone then chooses the root page from the login result, the controller's user and the
 * offline state. Credentials, the serialized user and per-login options are kept in SecureStorage,
 * and LoadAccount first moves any account from the platform IStoredAccount service into it. The
 * static Instance, set in the constructor, lets PushModalAsync reach the current main page.
 * OnFacebookConnectComplete routes a Facebook result by the current mode value.
 */
using Translation;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZalroDex
{
    /// <summary>
    /// Has only a parameterless constructor that passes through to Exception.
    /// </summary>
    class BranoVikErrorCannotGoOfflineWithoutLocalCredential : Exception
    {
        public BranoVikErrorCannotGoOfflineWithoutLocalCredential():base()
        {

        }
    }

    public class BranovikApp : Xamarin.Forms.Application
    {
        public static string DeviceName = DeviceInfo.Name;
        public static BranovikApp Instance;
        public int mode;
        /// <summary>
        /// Shared by every caller; it is serialized by GetOptionStr and saved per login through
        /// Options.Save.
        /// </summary>
        public static Options options { get; set; } = new Options();
        /// <summary>
        /// Values compared against mode in OnFacebookConnectComplete.
        /// </summary>
        public static int MODE_LOGIN = 1;
        public static int MODE_SUBSCRIBE = 2;
        public static int MODE_POST = 3;
        public static string ErrorOpeningFile = BranoVikLoc.ErrorOpeningFile;

        /// <summary>
        /// Returns null when no options are stored for login. Unlike Options.Save, storage errors
        /// here are not caught.
        /// </summary>
        public async System.Threading.Tasks.Task<Options> LoadOptions(string login)
        {
                var optionsStr = await SecureStorage.GetAsync("options." + login);
                if(!string.IsNullOrEmpty(optionsStr))
                {
                    return JsonConvert.DeserializeObject<Options>(optionsStr);
                }
            return null;
            
        }
        /// <summary>
        /// Returns null if reading storage throws or if login or password is empty; "me" is
        /// optional and stays null when absent.
        /// </summary>
        public async System.Threading.Tasks.Task<AccountData> LoadAccount()
        {
            AccountData account = new AccountData();
            try
            {
                try
                {
                    // Copies a platform-stored login and password into SecureStorage and deletes
                    // them from the platform store; any error in this move is ignored so the
                    // normal read still runs.
                    var accountStore = DependencyService.Get<IStoredAccount>();
                    var acc = accountStore.GetStoredAccount();
                    string storedLogin = acc["login"];
                    string storedPassword = acc["password"];
                    if (!string.IsNullOrEmpty(storedLogin) && !string.IsNullOrEmpty(storedPassword))
                    {
                        await SecureStorage.SetAsync("login", storedLogin);
                        await SecureStorage.SetAsync("password", storedPassword);
                        accountStore.DeleteAccount(storedLogin);
                    }
                }
                catch(Exception ) { }




                account.login = await SecureStorage.GetAsync("login");
                account.password = await SecureStorage.GetAsync("password");
                var meStr = await SecureStorage.GetAsync("me");
                if (!string.IsNullOrEmpty(meStr))
                {
                    account.me = JsonConvert.DeserializeObject<BranoVikUser>(meStr);
                }
            }
            catch (Exception )
            {
                return null;
            }
            if(string.IsNullOrEmpty(account.login) || string.IsNullOrEmpty(account.password))
            {
                return null;
            }
            return account;
        }
        /// <summary>
        /// Returns false if any write throws, in which case earlier keys may already have been
        /// written.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SaveAccount(string login, string password, BranoVikUser me)
        {

            var smallMe = me.Clone();
            // The stored copy's node is replaced by the result of CloneWithoutChildren whenever it
            // has a nodes list; the caller's object is not changed.
            if (smallMe.node != null && smallMe.node.nodes != null)
            {
                smallMe.node = smallMe.node.CloneWithoutChildren(null);
            }
            try
            {

                await SecureStorage.SetAsync("login", login);
                await SecureStorage.SetAsync("password", password);
                await SecureStorage.SetAsync("me", JsonConvert.SerializeObject(smallMe));
            }
            catch(Exception )
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Removes only the three account keys; the "options." entries are left in place.
        /// </summary>
        public bool DeleteAccount()
        {
            try
            {
                SecureStorage.Remove("login");
                SecureStorage.Remove("password");
                SecureStorage.Remove("me");
            }
            catch(Exception )
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Field initializers run before the constructor body, so Boot already sees the network
        /// state at start-up.
        /// </summary>
        private bool isOffline = !(new NetworkStatus().IsNetworkAvailable());

        public BranovikApp()
        {
            Instance = this;
            BranoVikLoc.Culture = System.Globalization.CultureInfo.CurrentUICulture;
            Boot();
        }
        public string GetOptionStr()
        {
            return JsonConvert.SerializeObject(options);
        }

        public bool Offline
        {
            get
            {
                // Reads as offline when the flag is set or when the network is unavailable right
                // now.
                return isOffline || !new NetworkStatus().IsNetworkAvailable();
            }
            set
            {
                // Compares with the flag rather than the getter, so going offline swaps in
                // OnThisDevicePage and going back online reruns Boot only when the flag changes.
                if (isOffline != value)
                {
                    isOffline = value;
                    if (isOffline)
                    {
                        OnThisDevicePage page = new OnThisDevicePage();
                        MainPage = new NavigationPage(page);
                        MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, BranovikColor.BlueSky);
                        MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
                    }
                    else
                    {
                        Boot();
                    }
                }
            }
        }
        
        /// <summary>
        /// Calls f and returns true when the main page is a MasterDetailPage or a NavigationPage
        /// currently showing one; otherwise f is not called.
        /// </summary>
        public bool execOnMasterDetailPage(Action<MasterDetailPage> f)
        {
            
            if (Application.Current.MainPage is MasterDetailPage)
            {
                f((Application.Current.MainPage as MasterDetailPage));
                return true;
            }
            else if(Application.Current.MainPage is NavigationPage && (Application.Current.MainPage as NavigationPage).CurrentPage is MasterDetailPage)
            {
                f((Application.Current.MainPage as NavigationPage).CurrentPage as MasterDetailPage);
                return true;

            }
            return false;
        }

        /// <summary>
        /// Wraps p in a coloured NavigationPage and pushes it modally on Instance's main page;
        /// hasNavigation false hides the bar on p. Instance must already be set by the constructor.
        /// </summary>
        public static async System.Threading.Tasks.Task PushModalAsync(Page p, bool hasNavigation = true)
        {
           

            NavigationPage navigatorPage = new NavigationPage(p);
            navigatorPage.SetValue(NavigationPage.BarBackgroundColorProperty, BranovikColor.BlueSky);
            navigatorPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
            if (!hasNavigation)
            {
                NavigationPage.SetHasNavigationBar(p, false);
            }

            await Instance.MainPage.Navigation.PushModalAsync(navigatorPage);

        }
        

        /// <summary>
        /// Shows the wait page, then calls its Login.
        /// </summary>
        public void Boot()
        {
            LoginWaitPage loginwaitPage = new LoginWaitPage();
            MainPage = loginwaitPage;
            MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, BranovikColor.BlueSky);
            MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);

            loginwaitPage.Login();
        }
        public void onLoginWaitDone(bool result)
        {
            // Success also requires the controller to hold a user, so a true result with no user
            // leads to StartPage.
            result &= (BranoVikClientController.GetInstance().me != null);
            if (result)
            {
                if (this.Offline)
                {
                    MainPage = new NavigationPage(new OnThisDevicePage());
                }
                else
                {
                    MainPage = new RootPage(false);
                }
            }
            else
            {
                MainPage = new NavigationPage(new StartPage());
            }
            // The colours are set on whichever page was chosen, including RootPage.
            MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, BranovikColor.BlueSky);
            MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
        }
        protected override void OnStart()
        {

        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
        /// <summary>
        /// Runs on the main thread. The modal is popped whatever the answer; the mode then chooses
        /// among a login page, a registration page prefilled from the account, or posting a
        /// message.
        /// </summary>
        public void OnFacebookConnectComplete(Page page, string token)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var answer = await BranoVikClientController.GetInstance().FacebookConnect(page, token);
                
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopModalAsync();
                if (answer != null && (answer.user != null || answer.account != null))
                {
                    if(this.mode == MODE_LOGIN)
                    {
                            await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync();
                            await PushModalAsync(new LoginPage(answer.user.login), true);
                    }
                    else if(this.mode == MODE_SUBSCRIBE)
                        {
                            await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync();
                            await PushModalAsync(new RegisterPage(answer.account.displayName, answer.account.email), true);
                        }
                        else if(this.mode == MODE_POST)
                        {
                            await BranoVikClientController.GetInstance().PostFacebookMessage(null, BranoVikLoc.FacebookMessage, answer.user);
                        }
                }

            });
        }
        /// <summary>
        /// Serialized as a whole to JSON; Save returns false when the storage write throws.
        /// </summary>
        public class Options
        {
            public bool cellular;
            public bool dlQuality;
            public bool autoUpload;
            public bool autoUploadSet;
            public bool uploadOverWifiOnly;
            public DateTimeOffset? uploadFromDate;
            public async System.Threading.Tasks.Task<bool> Save(string login)
            {
                try
                { 
                    await SecureStorage.SetAsync("options." + login, JsonConvert.SerializeObject(this));
                }
                catch(Exception )
                {
                    return false;
                }
                return true;
            }
            
        }
        /// <summary>
        /// Return type of LoadAccount.
        /// </summary>
        public class AccountData
        {
            public string login;
            public string password;
            public BranoVikUser me;

        }
    }
}
