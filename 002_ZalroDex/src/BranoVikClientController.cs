/*
 * Central controller for sign-in, registration and the signed-in user's data: it caches the
 * current user, contacts, nodes, news and invites, and wraps calls to BranovikClient for the
 * pages. Two BranovikClient sessions are kept: a fixed-account session opened lazily for calls
 * made before sign-in (existence checks, registration, password hints, Facebook connect), and a
 * per-user session created by CheckAndDoLogin or Subscribe that most later calls depend on.
 * OnLoginSuccessfull is the post-login step shared by both paths; it initialises BranoVikCrypto,
 * loads offers and contacts, and starts the downloader and uploader. Most public calls catch
 * network and HTTP errors, show an alert on the given page and return null or false. The Fix*Urls
 * helpers turn protocol-relative server URLs into https ones, adding the access token and the
 * owner's key where needed.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Linq;

using Xamarin.Forms;
using Refractored.XamForms.PullToRefresh;
using ZalroDex;

namespace ZalroDex
{
    /// <summary>
    /// Singleton that holds the session state. INotifyPropertyChanged is implemented only for
    /// Loading, the one property here that raises PropertyChanged.
    /// </summary>
    public class BranoVikClientController : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Created eagerly when the class is first used; the constructor is private, so GetInstance
        /// is the only way to reach it.
        /// </summary>
        private static BranoVikClientController singleton = new BranoVikClientController();
        /// <summary>
        /// Set by GetAndroidOffer during OnLoginSuccessfull; stays null when that call fails,
        /// because errors there return null.
        /// </summary>
        public Offer AndroidOffer { get; private set; }

        /// <summary>
        /// Fixed-account session for calls made before a user signs in; built and logged in lazily
        /// by getFakeUserClient.
        /// </summary>
        BranovikClient fakeUserClient = null;
        /// <summary>
        /// Session of the signed-in user, replaced by each CheckAndDoLogin or Subscribe. Most
        /// methods below call it without a null check, so they need a prior successful sign-in.
        /// </summary>
        BranovikClient realUserClient = null;

        /// <summary>
        /// Current user, public so pages can read it; once it exists, RefreshMe and PostAppleIAP
        /// update this object in place instead of replacing it.
        /// </summary>
        public BranoVikUser me = null;
        /// <summary>
        /// Set by RefreshMeLater and consumed by the next GetInstance call.
        /// </summary>
        bool shouldRefreshMe = false;

        /// <summary>
        /// Node cache keyed by node id; filled by GetNodeById and GetNews and cleared by Logout.
        /// </summary>
        Dictionary<string, BranoVikNode> dictNodes = null;
        /// <summary>
        /// Contact cache; GetContacts returns it only while it holds at least one contact.
        /// </summary>
        List<BranoVikContact> contacts = null;
        /// <summary>
        /// Timeline cache; DeleteContactById and Logout set it to null so the next GetNews fetches
        /// again.
        /// </summary>
        BranoVikEntries news = null;
        /// <summary>
        /// Platform purchase service, resolved through DependencyService at the end of
        /// OnLoginSuccessfull and null before that.
        /// </summary>
        IIAP iap = null;

        /// <summary>
        /// Account used by getFakeUserClient for the fixed-account session.
        /// </summary>
        private static readonly string FAKE_USER = "mobileNoLog";
        private static readonly string FAKE_PASS = "YOUR_SERVICE_PASSWORD";
        private static readonly string HTTPS = "https:";
        /// <summary>
        /// Shared by CheckPassword and CheckPasswordsMatches: a five-character password is
        /// rejected, a six-character one accepted.
        /// </summary>
        private static readonly int MIN_PASSWORD_LENGTH = 6;

        /// <summary>
        /// Localized strings exposed as static properties; each is read once, when the class is
        /// initialised.
        /// </summary>
        public static string SubscribeStr { get; } = Translation.BranoVikLoc.Subscribe;
        public static string LoadingStr { get; } = Translation.BranoVikLoc.Loading;
        public static string WaitLoadingStr { get; } = Translation.BranoVikLoc.WaitWhileLoading;
        public static string ErrorInvalidCardStr { get; } = Translation.BranoVikLoc.ErrorInvalidCard;
        public static string EnterYourCardNumber { get; } = Translation.BranoVikLoc.EnterYourCardNumber;
        public static string SubscriptionCanBeCancelled { get; } = Translation.BranoVikLoc.SubscriptionCanBeCancelled;
        public static string PaymentDoneStr { get; } = Translation.BranoVikLoc.PaymentDone;

        /// <summary>
        /// Offers by id, rebuilt from the server list in OnLoginSuccessfull and read by GetOffer.
        /// </summary>
        Dictionary<int, Offer> offers = new Dictionary<int, Offer>();

        /// <summary>
        /// Sign-in progress from 0 towards 1. CheckAndDoLogin, OnLoginSuccessfull and GetContacts
        /// move it forward, and GetContacts puts it back to 0 when it finishes.
        /// </summary>
        double _loading = 0;

        /// <summary>
        /// Every assignment raises PropertyChanged for "Loading", even when the value is unchanged,
        /// so bound progress views update on each step.
        /// </summary>
        public double Loading
        {
            get => _loading; set
            {
                _loading = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Loading"));
            }
        }

        /// <summary>
        /// Returns the shared instance. If RefreshMeLater was called, it first starts RefreshMe
        /// through AsyncHelper without awaiting it, so the caller gets the instance at once and me
        /// is updated in the background. The flag is cleared right after the start, so each
        /// RefreshMeLater leads to one refresh.
        /// </summary>
        public static BranoVikClientController GetInstance()
        {
            if (singleton.shouldRefreshMe)
            {
                AsyncHelper.execAsync(async (Page page) =>
                {
                    await singleton.RefreshMe();
                });
                singleton.shouldRefreshMe = false;
            }

            return singleton;
        }

        /// <summary>
        /// Opens the fixed-account session on first use and reuses it afterwards. If login throws,
        /// the field is reset to null before the exception is rethrown, so the next call retries
        /// instead of reusing a session that never logged in.
        /// </summary>
        async Task<BranovikClient> getFakeUserClient()
        {
            if (fakeUserClient == null)
            {
                fakeUserClient = new BranovikClient();
                try
                {
                    await fakeUserClient.login(FAKE_USER, FAKE_PASS);
                }
                catch (Exception)
                {
                    fakeUserClient = null;
                    throw;
                }
            }
            return fakeUserClient;
        }

        /// <summary>
        /// Returns null until OnLoginSuccessfull has resolved the service.
        /// </summary>
        public IIAP IAP()
        {
            return iap;
        }

        /// <summary>
        /// Only the node and contact caches are created here; news, invites and both client
        /// sessions start as null.
        /// </summary>
        private BranoVikClientController()
        {
            dictNodes = new Dictionary<string, BranoVikNode>();
            contacts = new List<BranoVikContact>();
        }

        /// <summary>
        /// Drops the cached nodes, contacts, news and invites, logs the downloader out, stops the
        /// uploader and restores default options. A later sign-in or registration replaces me and
        /// realUserClient.
        /// </summary>
        public void Logout()
        {
            if (dictNodes != null)
            {
                dictNodes.Clear();
            }
            if (contacts != null)
            {
                contacts.Clear();
            }
            if (news != null)
            {
                // Entries are cleared before the reference is dropped, so any page still holding
                // the same BranoVikEntries object sees an empty list.
                if (news.entries != null)
                {
                    news.entries.Clear();
                }
                news = null;
            }
            // With _invites null, the next GetInvites call fetches from the server instead of
            // returning the cache.
            if (_invites != null)
            {
                _invites = null;
            }

            // The uploader stopped here starts again only in OnLoginSuccessfull, and only when
            // autoUpload is set.
            BranoVikDownloader.GetInstance().Logout();
            BranoVikUploader.GetInstance().Stop();

            // Options of the previous account are discarded; OnLoginSuccessfull loads the next
            // account's options.
            BranovikApp.options = new BranovikApp.Options();
        }

        /// <summary>
        /// Signs in with a login name or an email. Returns false after an alert for empty input, an
        /// unknown account or a rejected password. Exceptions from the existence checks or later
        /// steps reset Loading to 0 and are rethrown to the caller.
        /// </summary>
        public async Task<bool> CheckAndDoLogin(Page page, string login, string password)
        {
            try
            {
                Loading = 0;

                // Surrounding spaces are removed from both fields, so " user1 " signs in as
                // "user1"; null stays null and is caught by the empty checks below.
                login = login?.Trim();
                password = password?.Trim();

                if (string.IsNullOrEmpty(login))
                {
                    await DisplayWrongUserOrEmailAlert(page);
                    return false;
                }
                else if (string.IsNullOrEmpty(password))
                {
                    await DisplayWrongPasswordAlert(page);
                    return false;
                }

                // The text is first looked up as a login, then as an email. Either way login is
                // replaced by the login the server returns, so an email entry becomes the
                // account's login name before authentication.
                var existsLogin = await CheckUserExistsLogin(page, login);
                if (existsLogin == null || !existsLogin.exists)
                {
                    var existsEmail = await CheckUserExistsEmail(page, login);
                    if (existsEmail == null || !existsEmail.exists)
                    {
                        await DisplayWrongUserOrEmailAlert(page);
                        return false;
                    }
                    else
                    {
                        login = existsEmail.login;
                    }
                }
                else
                {
                    login = existsLogin.login;
                }

                // Progress after both existence checks; it moves to 0.05 after authentication, and
                // OnLoginSuccessfull continues from 0.1.
                Loading = 0.02;

                try
                {
                    // A new session is created for every attempt. Any exception from login,
                    // whatever its cause, is reported to the user as a wrong password.
                    realUserClient = new BranovikClient();
                    await realUserClient.login(login, password);
                }
                catch (Exception)
                {
                    await DisplayWrongPasswordAlert(page);
                    return false;
                }

                Loading = 0.05;

                // A null profile ends the attempt with false and no alert.
                me = await realUserClient.Me();

                if (me == null)
                {
                    return false;
                }

                // The trimmed password is passed on; InitAfterLogin and SaveAccount then use it.
                return await OnLoginSuccessfull(me, login, password, page);
            }
            catch (Exception)
            {
                Loading = 0;
                throw;
            }
        }

        /// <summary>
        /// Looks up an offer loaded at sign-in; an unknown id throws instead of returning null.
        /// </summary>
        public Offer GetOffer(int offerId)
        {
            Offer oOfferInfo = null;
            if (offers.TryGetValue(offerId, out oOfferInfo))
            {
                return oOfferInfo;
            } else
            {
                throw new Exception("Offer id not found " + offerId);
            }
        }

        /// <summary>
        /// Shared by sign-in and registration. BranoVikCrypto is initialized before GetContacts, which
        /// stores each contact's key with SetUserKey, and before the bot invite, which reads
        /// BranoVikCrypto.GetUserKey(me.id).
        /// </summary>
        async Task<bool> OnLoginSuccessfull(BranoVikUser me, string login, string password, Page page)
        {
            // URLs are fixed and crypto is initialised before anything reads the profile or
            // contact keys.
            FixContactUrls(me);

            await BranoVikCrypto.InitAfterLogin(me, password);

            if (me.node != null)
            {
                me.node.FixNodeUrls();
            }
            // Rebuilt from scratch on each sign-in. Dictionary.Add throws if the server lists the
            // same id twice, which aborts the rest of this method.
            offers = new Dictionary<int, Offer>();
            List<Offer> o = await realUserClient.GetOffers();

            foreach (Offer oOffer in o)
            {
                offers.Add(oOffer.id, oOffer);
            }
            // Progress is 0.1 here; GetContacts then spreads the remaining 0.9 over the contacts
            // it processes.
            Loading = 0.1;

            // Contacts must be loaded before InviteBotIfNoContacts, which only invites the bot
            // when this list is null or empty.
            contacts = await GetContacts(page);
            await InviteBotIfNoContacts();
            AndroidOffer = await GetAndroidOffer(page);

            // The account is saved and its options loaded after contacts and the offer. A null
            // result keeps the options already set, which Logout resets to defaults.
            await BranovikApp.Instance.SaveAccount(login, password, me);
            BranovikApp.Options opts = await BranovikApp.Instance.LoadOptions(login);
            if (opts != null)
            {
                BranovikApp.options = opts;
            }

            // Resolved at this point, so IAP() returns null until a sign-in has reached this step.
            iap = DependencyService.Get<IIAP>();

            BranoVikDownloader.GetInstance().Login();

            // With auto upload off, the uploader is stopped and its first-time popup is shown on
            // the page; otherwise uploading starts from the saved uploadFromDate.
            if (!BranovikApp.options.autoUpload)
            {
                BranoVikUploader.GetInstance().Stop();
                BranoVikUploader.GetInstance().DisplayFirstTimePopup(page);
            }
            else
            {
                BranoVikUploader.GetInstance().Start(BranovikApp.options.uploadFromDate);
            }

            return true;
        }

        /// <summary>
        /// Validates the fields in order and stops at the first failure with its own alert. It then
        /// checks that neither the email nor the login is taken, registers through Subscribe, and
        /// ends with the same OnLoginSuccessfull step as sign-in.
        /// </summary>
        public async Task<bool> CheckAndDoRegister(Page page, string login, string email, string pwd1, string pwd2, string hint)
        {
            // Allowed login characters are ASCII digits and letters, the Latin range U+00C0 to
            // U+017F, dot, underscore and hyphen. With 6 to 16 characters required, "ab_cd1"
            // passes, while "ab" (too short) and "ab cd12" (space) fail.
            var r = new Regex(@"^[0-9A-Za-z\u00C0-\u017F._-]+$");
            if (string.IsNullOrEmpty(login) || login.Length < 6 || login.Length > 16 || !r.IsMatch(login))
            {
                await DisplayWrongLoginAlert(page);
                return false;
            }

            // Uses the regex in CheckEmailIsOkay; an invalid address gets the wrong user-or-email
            // alert.
            if (!CheckEmailIsOkay(email))
            {
                await DisplayWrongUserOrEmailAlert(page);
                return false;
            }

            if (!CheckPassword(pwd1))
            {
                await DisplayWrongPassword1(page);
                return false;
            }

            if (!CheckPasswordsMatches(pwd1, pwd2))
            {
                await DisplayPasswordsDoNotMatchAlert(page);
                return false;
            }

            // The hint must be non-empty; it goes to BranoVikCrypto.InitBeforeRegister with the
            // other fields.
            if (string.IsNullOrEmpty(hint))
            {
                await DisplayWrongPasswordHintAlert(page);
                return false;
            }

            // Network and HTTP errors are stored here, and their alerts are shown after the try
            // block. Any other exception starts DisplayUnknownError without awaiting it, because
            // it is async void, and the method returns false at once.
            int errorType = 0;
            object errorValue = null;
            try
            {
                // The email is checked before the login, so an address already in use is reported
                // even when the login is taken too.
                var existsEmail = await CheckUserExistsEmail(page, email);
                if (existsEmail != null && existsEmail.exists)
                {
                    await DisplayEmailExists(page);
                    return false;
                }

                var exists = await CheckUserExistsLogin(page, login);
                if (exists != null && exists.exists)
                {
                    await DisplayUserExists(page);
                    return false;
                }

                // Subscribe logs its own exceptions and returns null, so a failed registration
                // returns false here with no alert.
                BranoVikUser me = await Subscribe(page, login, pwd1, email, hint);
                if (me == null)
                {
                    return false;
                }

                return await OnLoginSuccessfull(me, login, pwd1, page);
            }
            catch (BranoVikErrorNoNetwork e) { errorValue = e; errorType = 1; }
            catch (BranoVikHttpError e) { errorValue = e; errorType = 2; }
            catch (Exception e) { DisplayUnknownError(page, e); }



            switch (errorType)
            {
                // This network alert only offers OK and, unlike DisplayNoNetworkAlert, does not
                // switch the app offline.
                case 1:
                    await page.DisplayAlert(Translation.BranoVikLoc.NetworkError, Translation.BranoVikLoc.NoNetwork, Translation.BranoVikLoc.OK);
                    break;
                case 2:
                    BranoVikHttpError e1 = (BranoVikHttpError)errorValue;
                    await DisplayHttpErrorError(page, e1);
                    break;
                default:
                    break;
            }


            return false;
        }

        /// <summary>
        /// Builds the sign-up request with BranoVikCrypto and sends it through the fixed-account
        /// session. On success it signs the new account into a fresh realUserClient with the same
        /// credentials. It assigns the me field as well as returning it, and any exception goes to
        /// DistantLog and yields null.
        /// </summary>
        async Task<BranoVikUser> Subscribe(Page page, string login, string password, string email, string hint)
        {
            SubscribeRequest request = BranoVikCrypto.InitBeforeRegister(login, password, email, hint);
            try
            {
                BranovikClient client = await getFakeUserClient();
                me = await client.Subscribe(request);

                if (me != null)
                {
                    realUserClient = new BranovikClient();
                    await realUserClient.login(login, password);

                    // OnLoginSuccessfull repeats these URL and crypto steps after this method
                    // returns.
                    FixContactUrls(me);

                    await BranoVikCrypto.InitAfterLogin(me, password);

                    if (me.node != null)
                    {
                        me.node.FixNodeUrls();
                    }
                }
                return me;
            }
            catch (Exception ex)
            {
                DistantLog(ex);
            }
            return null;
        }
        /// <summary>
        /// Holds the last non-empty token given to FacebookConnect; it is set before the request,
        /// so it keeps the token even when the call fails.
        /// </summary>
        public static string lastFacebookToken = null;
        /// <summary>
        /// Exchanges a Facebook token through the fixed-account session. Returns null for an empty
        /// token, or for any error after showing the matching alert.
        /// </summary>
        public async Task<FacebookAnswer> FacebookConnect(Page page, string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }
            lastFacebookToken = token;

            int errorType = 0;
            object errorValue = null;

            try
            {
                // Goes through the fixed-account session, so it works before any user is signed
                // in.
                var client = await getFakeUserClient();
                return await client.FacebookConnect(token);

            }
            catch (BranoVikErrorNoNetwork networkE) { DisplayNoNetworkAlert(page); }
            catch (BranoVikHttpError e) { errorValue = e; errorType = 1; }
            catch (Exception ex) { DisplayUnknownError(page, ex); }

            switch (errorType)
            {
                case 1:
                    BranoVikHttpError e1 = (BranoVikHttpError)errorValue;
                    await DisplayHttpErrorError(page, e1);
                    break;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Thin pass-through with no caching or error handling; exceptions reach the caller, such
        /// as CalculateDownloadSizeAndUrl.
        /// </summary>
        public async Task<BranoVikNodePreview> GetNodePreviewById(string nodeId)
        {
            return await realUserClient.GetNodePreview(nodeId);
        }

        /// <summary>
        /// Returns the cached node unless forceRefresh is true; otherwise it fetches and caches the
        /// node. Errors show an alert and return null.
        /// </summary>
        public async Task<BranoVikNode> GetNodeById(Page page, string nodeId, bool forceRefresh = false)
        {
            if (dictNodes != null && dictNodes.ContainsKey(nodeId) && forceRefresh == false)
            {
                dictNodes[nodeId].FixNodeUrls();
                return dictNodes[nodeId];
            }

            int errorType = 0;
            object errorValue = null;

            try
            {
                // The fetched node overwrites any cached entry with the same id.
                BranoVikNode node = await realUserClient.GetNode(nodeId);
                dictNodes[nodeId] = node;
                node.FixNodeUrls();
                // If the fetched node is the user's own node, me.node is swapped for it so the
                // profile holds the newest copy.
                if (me != null && me.node != null && me.node.id == node.id)
                {
                    me.node = node;
                }
                return node;
            }

            catch (BranoVikErrorNoNetwork e) { DisplayNoNetworkAlert(page, false); }
            catch (BranoVikHttpError e) { errorValue = e; errorType = 1; }
            catch (Exception ex) { DisplayUnknownError(page, ex); }

            switch (errorType)
            {
                case 1:
                    BranoVikHttpError e1 = (BranoVikHttpError)errorValue;
                    await DisplayHttpErrorError(page, e1);
                    break;
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Fetches the profile again. An existing me is updated in place through update, so pages
        /// holding a reference to it see the new values. A null result leaves me unchanged, and
        /// errors are not caught.
        /// </summary>
        public async Task RefreshMe()
        {
            BranoVikUser me = await realUserClient.Me();
            if (me != null)
            {
                FixContactUrls(me);

                if (me.node != null)
                {
                    me.node.FixNodeUrls();
                }

                if (this.me != null)
                {
                    this.me.update(me);
                }
                else
                {
                    this.me = me;
                }
            }
        }

        /// <summary>
        /// Defers RefreshMe to the next GetInstance call instead of running it now.
        /// </summary>
        public void RefreshMeLater()
        {
            shouldRefreshMe = true;
        }

        /// <summary>
        /// Returns the cache when it is non-empty and forceRefresh is false, so an empty list is
        /// fetched again on every call. On success it also stores each contact's key with
        /// BranoVikCrypto; errors show alerts and return null.
        /// </summary>
        public async Task<List<BranoVikContact>> GetContacts(Page page, bool forceRefresh = false)
        {
            // A value left near 1 by an earlier load would leave almost no room for progress
            // steps, so progress restarts from 0.
            if (this.Loading >= 0.99)
            {
                this.Loading = 0;
            }

            if (contacts != null && contacts.Count > 0 && forceRefresh == false)
            {
                return contacts;
            }

            try
            {
                // The cache is replaced by the server list even if the steps below then fail.
                contacts = await realUserClient.GetContacts(me.id);

                if (contacts != null)
                {
                    // The per-contact work runs on a thread-pool thread through Task.Run, so
                    // PropertyChanged for Loading is raised from that thread.
                    await Task.Run(() =>
                    {
                        // Spreads what is left up to 1.0 evenly: with Loading at 0.1 and 9
                        // contacts each step adds about 0.1, ending near 1.0. For an empty list
                        // the division gives infinity, but the loop then never runs.
                        double chunk = (1.0 - Loading) / contacts.Count;
                        foreach (BranoVikContact contact in contacts)
                        {
                            FixContactUrls(contact.user);
                            // FixNodePreviewUrls reads keys by owner id, so a contact's key has to
                            // be stored here before preview URLs for that contact's nodes are
                            // built.
                            BranoVikCrypto.SetUserKey(contact.user.id, contact.key);
                            if (contact.user.node != null)
                            {
                                contact.user.node.FixNodeUrls();
                            }
                            Loading += chunk;
                        }
                    });
                }

                return contacts;
            }
            catch (BranoVikErrorNoNetwork e) { DisplayNoNetworkAlert(page, false); }
            catch (BranoVikHttpError e) { await DisplayHttpErrorError(page, e); }
            catch (Exception ex) { DisplayUnknownError(page, ex); }
            finally
            {
                // Runs on every path, success included, so Loading goes back to 0 as soon as
                // contacts are loaded.
                Loading = 0;
            }

            return null;
        }

        /// <summary>
        /// Time of the last received-invites fetch. It starts at construction time but is only read
        /// while _invites is set.
        /// </summary>
        DateTime _lastFetch = DateTime.Now;

        /// <summary>
        /// Cached received invites; AcceptInvite, DeclineInvite and Logout set it to null to force
        /// a fetch.
        /// </summary>
        List<BranoVikContact> _invites = null;

        /// <summary>
        /// Received invites are cached for five minutes; sent invites (receivedInvites false) are
        /// always fetched and never cached. No errors are caught here, so they reach the caller.
        /// </summary>
        public async Task<List<BranoVikContact>> GetInvites(Page page, bool receivedInvites = true, bool forceRefresh = false)
        {
            if (_invites != null && receivedInvites && forceRefresh == false)
            {
                // True while less than five minutes have passed: after a fetch at 10:00, a call at
                // 10:04 returns the cache and a call at 10:06 fetches again.
                bool fetchedWithin5Min = _lastFetch.AddMinutes(5).CompareTo(DateTime.Now) > 0;
                if (fetchedWithin5Min)
                {
                    return _invites;
                }
            }
            List<BranoVikContact> invites = await this.realUserClient.GetInvites(me.id, receivedInvites);
            // Avatar URLs are made absolute before the list is cached or returned.
            foreach (BranoVikContact invite in invites)
            {
                FixContactUrls(invite.user);
            }
            if (receivedInvites)
            {
                _lastFetch = DateTime.Now;
                _invites = invites;
            }
            return invites;
        }

        /// <summary>
        /// Asks the fixed-account session whether a login exists. Empty input returns null without
        /// a request, and icon and avatar URLs in the answer are made absolute.
        /// </summary>
        public async Task<UserExists> CheckUserExistsLogin(Page page, string login)
        {
            if (string.IsNullOrEmpty(login))
            {
                return null;
            }
            BranovikClient client = await getFakeUserClient();
            var userExists = await client.userExistsPerLogin(login);
            if (userExists != null)
            {
                FixUserExistsUrls(userExists);
            }
            return userExists;
        }

        /// <summary>
        /// Finds which device-contact emails belong to existing accounts by sending userexists
        /// checks in batches of 250 through the fixed-account session. The result maps each
        /// matching email to its UserExists answer. An empty input returns an empty dictionary
        /// without any request.
        /// </summary>
        public async Task<Dictionary<string, UserExists>> GetExistingEmails(List<DeviceContact> contacts)
        {
            Dictionary<string, UserExists> results = new Dictionary<string, UserExists>();
            if (contacts.Count == 0)
            {
                return results;
            }

            BranoVikBatchRequest request = new BranoVikBatchRequest();
            request.Default = new BranoVikBatchElm()
            {
                path = "userexists",
                method = "GET",
            };
            int batchSize = 250;
            int index = 0;
            foreach (DeviceContact contact in contacts)
            {
                // A new batch starts at index 0, 250, 500 and so on, and at each boundary after
                // the first the filled batch is sent. For 600 contacts this sends 250 and 250
                // inside the loop and the last 100 after it.
                if (index == 0 || index % batchSize == 0)
                {
                    if (request.requests != null)
                    {
                        // send past batch
                        await filterExistingEmailsBatch(request, results);
                    }
                    // prepare new batch
                    request.requests = new List<BranoVikBatchElm>();
                }

                // Each entry carries only its email query; path and method come from
                // request.Default.
                request.requests.Add(new BranoVikBatchElm()
                {
                    query = new Dictionary<string, string>()
                    {
                        {
                            "email", contact.Email
                        },
                    },
                });
                index++;
            }
            // After the early return, at least one contact was seen, so this sends the final batch
            // whenever the loop ran.
            if (request.requests != null)
            {
                // last batch
                await filterExistingEmailsBatch(request, results);
            }
            return results;
        }

        /// <summary>
        /// Responses are matched to requests by position, up to the shorter of the two lists. Only
        /// status 200 answers with exists true are added, keyed by the email sent, so a repeated
        /// email keeps the last matching answer.
        /// </summary>
        async Task filterExistingEmailsBatch(BranoVikBatchRequest request, Dictionary<string, UserExists> results)
        {
            BranovikClient client = await getFakeUserClient();
            var res = await client.userExistsPerEmailBatch(request);

            for (int i = 0; i < request.requests.Count && i < res.Count; i++)
            {
                BranoVikBatchResponse<UserExists> resp = res[i];
                if (resp != null && resp.status == 200
                    && resp.response != null && resp.response.exists)
                {
                    results[request.requests[i].query["email"]] = resp.response;
                }
            }
        }

        /// <summary>
        /// Email counterpart of CheckUserExistsLogin, with the same empty-input handling and URL
        /// fixing.
        /// </summary>
        public async Task<UserExists> CheckUserExistsEmail(Page page, string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return null;
            }
            BranovikClient client = await getFakeUserClient();
            var userExists = await client.userExistsPerEmail(email);
            if (userExists != null)
            {
                FixUserExistsUrls(userExists);
            }
            return userExists;
        }

        public static bool CheckEmailIsOkay(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return false;
            }

            return Regex.IsMatch(email,
               @"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$",
            RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Only the length is checked: at least MIN_PASSWORD_LENGTH characters, with no rule on
        /// content.
        /// </summary>
        public bool CheckPassword(string pwd1)
        {
            if (string.IsNullOrEmpty(pwd1))
            {
                return false;
            }

            if (pwd1.Length < MIN_PASSWORD_LENGTH)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both passwords must be non-empty, at least six characters long and equal by ordinal,
        /// case-sensitive comparison, so "Secret1" and "secret1" do not match.
        /// </summary>
        public bool CheckPasswordsMatches(string pwd1, string pwd2)
        {
            if (string.IsNullOrEmpty(pwd1))
            {
                return false;
            }
            else if (string.IsNullOrEmpty(pwd2))
            {
                return false;
            }

            if (pwd1.Length < MIN_PASSWORD_LENGTH)
            {
                return false;
            }

            if (pwd2.Length < MIN_PASSWORD_LENGTH)
            {
                return false;
            }

            return pwd1.Equals(pwd2);
        }

        /// <summary>
        /// Returns the cached timeline when it has entries and forceRefresh is false, and returns
        /// null when no user session exists. Each node in the fetched entries is URL-fixed and
        /// stored in dictNodes, so GetNodeById can serve it without a request.
        /// </summary>
        public async Task<BranoVikEntries> GetNews(Page page, int userId, bool forceRefresh)
        {
            if (news != null && news.entries != null && news.entries.Count > 0 && forceRefresh == false)
            {
                return news;
            }

            if (realUserClient == null)
            {
                return null;
            }

            int errorType = 0;
            object errorValue = null;

            try
            {
                // The fetched timeline replaces the cache before its nodes are processed.
                news = await realUserClient.Timelines(userId);

                if (news != null && news.entries != null)
                {
                    foreach (BranoVikEntry entry in news.entries)
                    {
                        if (entry.nodes != null)
                        {
                            foreach (BranoVikNode node in entry.nodes)
                            {
                                node.FixNodeUrls();
                                dictNodes[node.id] = node;
                            }
                        }
                    }
                }

                return news;
            }
            catch (BranoVikErrorNoNetwork e) { DisplayNoNetworkAlert(page, false); }
            catch (BranoVikHttpError e) { errorValue = e; errorType = 1; }
            catch (Exception e) { DisplayUnknownError(page, e); }

            switch (errorType)
            {
                case 1:
                    BranoVikHttpError e1 = (BranoVikHttpError)errorValue;
                    // A 404 means no timeline and returns null without an alert.
                    if (e1.Status == System.Net.HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                    await DisplayHttpErrorError(page, e1);
                    break;
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Sends an Apple purchase receipt. The returned profile is merged into me only when it has
        /// the same user id. Failures are logged remotely and never shown.
        /// </summary>
        public async Task PostAppleIAP(string pid, string receipt)
        {
            try
            {
                BranoVikUser me = await realUserClient.PostAppleIAP(pid, receipt);
                if (me != null && this.me != null && me.id == this.me.id)
                {
                    this.me.update(me);
                }
            }
            catch (Exception ex)
            {
                DistantLog(ex);
            }
        }

        /// <summary>
        /// Removes an invite relation between the current user and contactId; returns true on
        /// success, or false after an alert.
        /// </summary>
        public async Task<bool> DeleteInviteById(Page page, int contactId)
        {
            int errorType = 0;
            object errorValue = null;

            try
            {
                await realUserClient.DeleteUserRelation(me.id, contactId, "INVITE");
                return true;
            }
            catch (BranoVikErrorNoNetwork e) { DisplayNoNetworkAlert(page, false); }
            catch (BranoVikHttpError e) { errorValue = e; errorType = 1; }
            catch (Exception e) { DisplayUnknownError(page, e); }

            switch (errorType)
            {
                case 1:
                    BranoVikHttpError e1 = (BranoVikHttpError)errorValue;
                    await DisplayHttpErrorError(page, e1);
                    break;
                default:
                    break;
            }

            return false;
        }

        public async Task<bool> DeleteContactById(Page page, int contactId)
        {
            int errorType = 0;
            object errorValue = null;

            try
            {
                await realUserClient.DeleteUserRelation(me.id, contactId, "CONTACT");
                // Clearing news makes the next GetNews call fetch again instead of returning the
                // cached timeline.
                news = null;
                if (contacts != null && contacts.Count > 0)
                {
                    // The cached list is matched on contact.user.id, the same id sent to the
                    // server.
                    int index = contacts.FindIndex(contact => contact.user.id == contactId);
                    if (index >= 0)
                    {
                        contacts.RemoveAt(index);
                    }
                }

                return true;
            }
            catch (BranoVikErrorNoNetwork e) { DisplayNoNetworkAlert(page, false); }
            catch (BranoVikHttpError e) { errorValue = e; errorType = 1; }
            catch (Exception e) { DisplayUnknownError(page, e); }

            switch (errorType)
            {
                case 1:
                    BranoVikHttpError e1 = (BranoVikHttpError)errorValue;
                    await DisplayHttpErrorError(page, e1);
                    break;
                default:
                    break;
            }

            return false;
        }


        /// <summary>
        /// Deletes the first order that is SUBSCRIBED, or JUSTE_CREATED with the provider in
        /// SUBSCRIBED, and returns true; later matching orders are left alone. Returns false when
        /// none matches, and errors are not caught.
        /// </summary>
        public async Task<bool> DeleteOrder()
        {
            List<Order> orders = await realUserClient.GetOrders();
            foreach (Order order in orders)
            {
                if (order.state == "SUBSCRIBED" || (order.state == "JUSTE_CREATED" && order.paymentProviderState == "SUBSCRIBED"))
                {
                    await realUserClient.DeleteOrder(order.id);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps orders still paid, or paid until at most a day ago, plus JUSTE_CREATED orders that
        /// the provider reports as SUBSCRIBED, sorted by start date.
        /// </summary>
        public async Task<List<Order>> GetOrders()
        {
            // Unix-epoch seconds of the current time minus 86,400, one day. An order with
            // paidUntil 12 hours ago is kept, while one 36 hours ago is dropped unless the
            // JUSTE_CREATED rule matches.
            double now = (DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds - 60 * 60 * 24;
            List<Order> allOrders = await realUserClient.GetOrders();
            List<Order> list = new List<Order>();
            foreach (Order order in allOrders)
            {
                if (order.paidUntil >= now || (order.state == "JUSTE_CREATED" && order.paymentProviderState == "SUBSCRIBED"))
                {
                    list.Add(order);
                }
            }
            // Ascending by startDate; the comparer returns the difference cast to int, and Sort
            // uses only its sign.
            list.Sort((Order x, Order y) =>
            {
                return (int)(x.startDate - y.startDate);
            });
            return list;
        }

        public async Task<Order> GetOrder(int id)
        {
            Order order = await realUserClient.GetOrder(id);
            return order;
        }

        /// <summary>
        /// Sends the password hint for text that may be a login or an email. Both lookups run and
        /// either match is enough; if neither matches, the wrong user alert is shown. The lookups
        /// sit outside the try block, so their exceptions reach the caller.
        /// </summary>
        public async Task<bool> SendPasswordHint(Page page, string text)
        {
            int errorType = 0;
            object errorValue = null;

            UserExists oUserExists = null;

            var bExists = false;

            oUserExists = await CheckUserExistsLogin(page, text);
            if (oUserExists != null && oUserExists.exists)
            {
                bExists = oUserExists.exists;
            }

            oUserExists = await CheckUserExistsEmail(page, text);
            if (oUserExists != null && oUserExists.exists)
            {
                bExists |= oUserExists.exists;
            }

            if (!bExists)
            {
                await DisplayWrongUserOrEmailAlert(page);
                return false;
            }

            try
            {
                BranovikClient client = await getFakeUserClient();
                // The text is sent as typed, not the login returned by the lookups.
                await client.SendClue(text);
                await DisplayPasswordHintSent(page);
                return true;
            }
            catch (BranoVikErrorNoNetwork e) { DisplayNoNetworkAlert(page, false); }
            catch (BranoVikHttpError e) { errorValue = e; errorType = 1; }
            catch (Exception e) { DisplayUnknownError(page, e); }

            switch (errorType)
            {
                case 1:
                    BranoVikHttpError e1 = (BranoVikHttpError)errorValue;
                    await DisplayHttpErrorError(page, e1);
                    break;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Returns null after an alert when the offer can't be fetched, which leaves AndroidOffer
        /// null.
        /// </summary>
        async Task<Offer> GetAndroidOffer(Page page)
        {
            int errorType = 0;
            object errorValue = null;

            try
            {
                return await realUserClient.GetAndroidOffer();

            }
            catch (BranoVikErrorNoNetwork e) { DisplayNoNetworkAlert(page, false); }
            catch (BranoVikHttpError e) { errorValue = e; errorType = 1; }
            catch (Exception e) { DisplayUnknownError(page, e); }

            switch (errorType)
            {
                case 1:
                    BranoVikHttpError e1 = (BranoVikHttpError)errorValue;
                    await DisplayHttpErrorError(page, e1);
                    break;
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Posts an order for the offer with the STRIPE provider; no errors are caught here.
        /// </summary>
        public async Task<Offer> MakeStripePayment(Offer offer, string currency, object token)
        {
            return await realUserClient.PostOrder("STRIPE", offer, currency, token);
        }

        /// <summary>
        /// Remote logging with no alert: a null page makes DisplayUnknownError skip both the HTTP
        /// alert and the final alert.
        /// </summary>
        public static void DistantLog(Exception ex)
        {
            DisplayUnknownError(null, ex);
        }

        /// <summary>
        /// async void, so callers can't await its completion or observe its exceptions. An HTTP
        /// error with a page only gets the HTTP alert and is not logged. Otherwise a non-null
        /// exception is written to the console and sent to DistantLogs with the user id, or an
        /// empty id before sign-in.
        /// </summary>
        public static async void DisplayUnknownError(Page page, Exception ex)
        {
            if (ex is BranoVikHttpError && page != null)
            {
                await GetInstance().DisplayHttpErrorError(page, ex as BranoVikHttpError);
                return;
            }

            if (ex != null)
            {
                Console.WriteLine(ex.ToString());
                if (GetInstance() != null && GetInstance().me != null)
                {
                    await BranovikClient.DistantLogs(ex.ToString(), GetInstance().me.id.ToString());
                }
                else
                {
                    await BranovikClient.DistantLogs(ex.ToString(), "");
                }
            }

            if (page != null)
            {
                await page.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.UnknownError, Translation.BranoVikLoc.OK);
            }
        }

        /// <summary>
        /// Shows the generic unknown-error text for every HTTP error; nothing is shown without a
        /// page.
        /// </summary>
        async Task DisplayHttpErrorError(Page page, BranoVikHttpError e)
        {
            if (page != null)
            {
                await page.DisplayAlert(Translation.BranoVikLoc.Error,
         Translation.BranoVikLoc.UnknownError,
         Translation.BranoVikLoc.OK);
            }
        }

        /// <summary>
        /// This and the alert helpers below show nothing when page is null, so calls made without a
        /// page, such as from InviteBotIfNoContacts, stay silent.
        /// </summary>
        async Task DisplayPasswordsDoNotMatchAlert(Page page)
        {
            if (page != null)
            {
                await page.DisplayAlert(Translation.BranoVikLoc.WrongInfo,
            Translation.BranoVikLoc.PasswordsDoNotMatch,
            Translation.BranoVikLoc.OK);
            }
        }

        async Task DisplayWrongEmailAlert(Page page)
        {
            if (page != null)
            {
                await page.DisplayAlert(Translation.BranoVikLoc.WrongInfo,
                Translation.BranoVikLoc.WrongEmail,
                Translation.BranoVikLoc.OK);
            }
        }

        /// <summary>
        /// async void. With a page and the default flag, the user picks between GoOffLine, which
        /// sets the app offline, and OK, which leaves it online. With the flag set, the single
        /// button always ends offline. Without a page the app goes offline silently.
        /// </summary>
        public static async void DisplayNoNetworkAlert(Page page, bool forceOfflineWhenNoNetwork = false)
        {
            if (page != null)
            {
                if (!forceOfflineWhenNoNetwork)
                {
                    bool answer = await page.DisplayAlert(Translation.BranoVikLoc.NetworkError,
                    Translation.BranoVikLoc.NoNetwork,
                    Translation.BranoVikLoc.GoOffLine,
                    Translation.BranoVikLoc.OK);

                    if (answer)
                    {
                        BranovikApp.Instance.Offline = true;
                    }
                }
                else
                {
                    await page.DisplayAlert(Translation.BranoVikLoc.NetworkError,
                    Translation.BranoVikLoc.NoNetwork,
                    Translation.BranoVikLoc.GoOffLine);
                    BranovikApp.Instance.Offline = true;
                }


            }
            else
            {
                BranovikApp.Instance.Offline = true;
            }
        }

        async Task DisplayWrongUserOrEmailAlert(Page page)
        {
            if (page != null)
            {
                await page.DisplayAlert(Translation.BranoVikLoc.WrongInfo,
                Translation.BranoVikLoc.WrongUserOrEmail,
                Translation.BranoVikLoc.OK);
            }
        }

        async Task DisplayWrongPassword1(Page page)
        {
            if (page != null)
            {
                await page.DisplayAlert(Translation.BranoVikLoc.WrongInfo,
         Translation.BranoVikLoc.WrongPassword1,
         Translation.BranoVikLoc.OK);
            }
        }

        async Task DisplayWrongPassword2(Page page)
        {
            if (page != null)
            {
                await page.DisplayAlert(Translation.BranoVikLoc.WrongInfo,
            Translation.BranoVikLoc.WrongPassword2,
            Translation.BranoVikLoc.OK);
            }

        }

        async Task DisplayWrongLoginAlert(Page page)
        {
            if (page != null)
            {
                await page.DisplayAlert(Translation.BranoVikLoc.WrongInfo,
            Translation.BranoVikLoc.WrongLogin,
            Translation.BranoVikLoc.OK);
            }
        }

        async Task DisplayWrongPasswordHintAlert(Page page)
        {
            if (page != null)
            {
                await page.DisplayAlert(Translation.BranoVikLoc.WrongInfo,
            Translation.BranoVikLoc.WrongPasswordHint,
            Translation.BranoVikLoc.OK);
            }
        }

        async Task DisplayWrongPasswordAlert(Page page)
        {
            if (page != null)
            {
                await page.DisplayAlert(Translation.BranoVikLoc.WrongInfo,
            Translation.BranoVikLoc.WrongPassword,
            Translation.BranoVikLoc.OK);
            }
        }

        async Task DisplayPasswordHintSent(Page page)
        {
            if (page != null)
            {
                await page.DisplayAlert(Translation.BranoVikLoc.HintSent,
            Translation.BranoVikLoc.CheckYourEmail,
            Translation.BranoVikLoc.OK);
            }
        }

        async Task DisplayEmailExists(Page page)
        {
            if (page != null)
            {
                await page.DisplayAlert(Translation.BranoVikLoc.WrongInfo,
                Translation.BranoVikLoc.EmailExists,
                Translation.BranoVikLoc.OK);
            }
        }

        async Task DisplayUserExists(Page page)
        {
            if (page != null)
            {
                await page.DisplayAlert(Translation.BranoVikLoc.WrongInfo,
                    Translation.BranoVikLoc.ChooseAnotherLogin,
                    Translation.BranoVikLoc.OK);
            }
        }

        /// <summary>
        /// Returns the access token of the signed-in session, or null before sign-in;
        /// FixNodePreviewUrls needs a non-null value.
        /// </summary>
        public string GetOAuth2Token()
        {
            if (realUserClient == null)
            {
                return null;
            }
            OAuth2Token o = realUserClient.GetOAuth2Token();
            if (o != null)
            {
                return o.access_token;
            }
            return null;
        }

        /// <summary>
        /// Looks up one user by search text. Returns null when no one is found, when the user is in
        /// the current user's blocked list, or after an alert on error.
        /// </summary>
        public async Task<BranoVikContactUser> SearchUsers(Page page, string searchText)
        {
            int errorType = 0;
            object errorValue = null;

            try
            {
                BranoVikContactUser user = await realUserClient.SearchUsers(searchText);

                if (user != null)
                {
                    // The blocked list is fetched again on every search that finds someone.
                    List<BranoVikContact> blocked = await realUserClient.GetBlocked(me.id);
                    foreach (BranoVikContact otherUser in blocked)
                    {
                        if (otherUser.user != null && otherUser.user.id == user.id)
                        {
                            user = null;
                            break;
                        }
                    }
                }

                if (user != null)
                {
                    FixContactUrls(user);
                }
                return user;
            }
            catch (BranoVikErrorNoNetwork e) { DisplayNoNetworkAlert(page, false); }
            catch (BranoVikHttpError e) { errorValue = e; errorType = 1; }
            catch (Exception e) { DisplayUnknownError(page, e); }

            switch (errorType)
            {
                case 1:
                    BranoVikHttpError e1 = (BranoVikHttpError)errorValue;
                    await DisplayHttpErrorError(page, e1);
                    break;
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Returns the matching nodes with duplicates removed and URLs fixed, or null after an
        /// alert.
        /// </summary>
        public async Task<List<BranoVikNode>> SearchNodes(Page page, string searchText)
        {
            int errorType = 0;
            object errorValue = null;

            try
            {
                List<BranoVikNode> nodes = await realUserClient.SearchNodes(searchText);

                if (nodes != null)
                {
                    // Duplicates are removed using whatever equality BranoVikNode defines.
                    nodes = nodes.Distinct().ToList();
                    foreach (BranoVikNode node in nodes)
                    {
                        node.FixNodeUrls();
                    }
                }

                return nodes;
            }
            catch (BranoVikErrorNoNetwork e) { DisplayNoNetworkAlert(page, false); }
            catch (BranoVikHttpError e) { errorValue = e; errorType = 1; }
            catch (Exception e) { DisplayUnknownError(page, e); }

            switch (errorType)
            {
                case 1:
                    BranoVikHttpError e1 = (BranoVikHttpError)errorValue;
                    await DisplayHttpErrorError(page, e1);
                    break;
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Emails invites to device contacts with the localized subject and message and the
        /// sender's login; true on success, false after an alert.
        /// </summary>
        public async Task<bool> SentEmailInvites(Page page, DeviceContact[] contacts)
        {
            int errorType = 0;
            object errorValue = null;

            try
            {
                await realUserClient.SendEmailInvites(me.id, contacts, Translation.BranoVikLoc.EmailInviteSubject, Translation.BranoVikLoc.EmailInviteMessage, me.login);
                return true;
            }
            catch (BranoVikErrorNoNetwork e) { DisplayNoNetworkAlert(page, false); }
            catch (BranoVikHttpError e) { errorValue = e; errorType = 1; }
            catch (Exception e) { DisplayUnknownError(page, e); }

            switch (errorType)
            {
                case 1:
                    BranoVikHttpError e1 = (BranoVikHttpError)errorValue;
                    await DisplayHttpErrorError(page, e1);
                    break;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Sends an invitation carrying the current user's key encrypted with the invitee's public
        /// key. BranoVikCrypto must already hold a key for me.id, and errors are left to the
        /// caller.
        /// </summary>
        public async Task<BranoVikContact> SendUserInvite(BranoVikContactUser user)
        {
            string otherPublicKey = user.publicKey;

            string keyToBeSend = BranoVikCrypto.Encrypt(BranoVikCrypto.GetUserKey(me.id), otherPublicKey);

            return await realUserClient.InviteUser(me.id, user.id, keyToBeSend);
        }

        /// <summary>
        /// When the contact list is null or empty, invites the user whose id comes from the BotId
        /// resource; int.Parse throws if that text isn't a number. If the server answers with a
        /// contact of type CONTACT, the list is reloaded with no page, so no alert can appear.
        /// </summary>
        public async Task InviteBotIfNoContacts()
        {
            if (contacts == null || contacts.Count == 0)
            {
                // The list is set to empty before inviting, so a failure below still leaves a
                // non-null contact list.
                contacts = new List<BranoVikContact>();
                int botId = int.Parse(Translation.BranoVikLoc.BotId);
                BranoVikUser user = await realUserClient.GetUser(botId);
                BranoVikContact contact = await this.SendUserInvite(user);
                if (contact.type == "CONTACT")
                {
                    await GetContacts(null, true);
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then sends the invite; cancelling returns false. Known server
        /// error scopes get a specific alert and false. An HTTP error with another or missing
        /// scope, and any other exception, reaches the caller.
        /// </summary>
        public async Task<bool> InviteUser(Page page, BranoVikContactUser user)
        {
            bool answer = await page.DisplayAlert(Translation.BranoVikLoc.Invite + " " + user.login,
                           Translation.BranoVikLoc.ConfirmInviteUser,
                           Translation.BranoVikLoc.OK, Translation.BranoVikLoc.Cancel);

            if (answer)
            {
                try
                {
                    await SendUserInvite(user);
                    return true;
                }
                catch (BranoVikHttpError httpEr)
                {
                    // A missing Error object gives an empty scope, which falls to the default case
                    // and is rethrown.
                    string scope = httpEr.Error != null ? httpEr.Error.scope : "";
                    switch (scope)
                    {
                        case "Contact::maxContacts":
                            await page.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.YouHaveReachedYourMaxContacts, Translation.BranoVikLoc.OK);
                            return false;
                        case "Contact::otherMaxContacts":
                            await page.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.UserHasTooManyContacts, Translation.BranoVikLoc.OK);
                            return false;

                        case "Invitation::maxSent":
                            await page.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.TooManySentInvitations, Translation.BranoVikLoc.OK);
                            return false;
                        case "Invitation::maxContacts":
                            await page.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.YouHaveReachedYourMaxContacts, Translation.BranoVikLoc.OK);
                            return false;
                        case "Invitation::maxReceived":
                            await page.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.TooManyReceivedInvitation, Translation.BranoVikLoc.OK);
                            return false;
                        case "Invitation::otherMaxContacts":
                            await page.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.UserHasTooManyContacts, Translation.BranoVikLoc.OK);
                            return false;
                        case "Invitation::alreadyContact":
                            await page.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.UserAlreadyInContacts, Translation.BranoVikLoc.OK);
                            return false;
                        case "Invitation::blocked":
                            await page.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.UserIsBlocked, Translation.BranoVikLoc.OK);
                            return false;
                        case "Invitation::alreadyInvited":
                            await page.DisplayAlert(Translation.BranoVikLoc.Error, Translation.BranoVikLoc.UserAlreadyInvited, Translation.BranoVikLoc.OK);
                            return false;
                        default:
                            throw;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts an invite by sending the current user's key encrypted with the inviter's public
        /// key. It then merges the new contact into the cache and refreshes the network page.
        /// Status 423 declines the invite and shows an invalid-invitation alert.
        /// </summary>
        public async Task<bool> AcceptInvite(Page page, BranoVikContactUser user)
        {
            int errorType = 0;
            object errorValue = null;

            try
            {
                string otherUserPublicKey = user.publicKey;

                string keyToBeSend = BranoVikCrypto.Encrypt(BranoVikCrypto.GetUserKey(me.id), otherUserPublicKey);

                BranoVikContact newContact = await realUserClient.AcceptInvite(me.id, user.id, keyToBeSend);

                if (contacts != null && newContact != null)
                {
                    FixContactUrls(newContact.user);
                    // A non-empty cache gets the new contact appended with its key stored; an
                    // empty one is reloaded from the server, which stores every key.
                    if (contacts != null && contacts.Count > 0)
                    {
                        BranoVikCrypto.SetUserKey(newContact.user.id, newContact.key);
                        if (newContact.user.node != null)
                        {
                            newContact.user.node.FixNodeUrls();
                        }
                        contacts.Add(newContact);
                    }
                    else
                    {
                        await GetContacts(page, true);
                    }
                    // When called from MyNetworkPage, its data is reloaded so the new contact
                    // shows at once.
                    if (page is MyNetworkPage)
                    {
                        await ((MyNetworkPage)page).RetrieveData(false);
                    }
                }
                // Clearing the cache makes the next GetInvites call fetch again.
                _invites = null;
                return newContact != null;
            }
            catch (BranoVikErrorNoNetwork e) { DisplayNoNetworkAlert(page, false); }
            catch (BranoVikHttpError e) { errorValue = e; errorType = 1; }
            catch (Exception e) { DisplayUnknownError(page, e); }

            switch (errorType)
            {
                case 1:
                    BranoVikHttpError e1 = (BranoVikHttpError)errorValue;
                    // Status 423 declines the invite and tells the user it is invalid, instead of
                    // showing the generic alert.
                    if ((int)e1.Status == 423)
                    {
                        await DeclineInvite(page, user);
                        await page.DisplayAlert(Translation.BranoVikLoc.InvalidInviatation, Translation.BranoVikLoc.InvalidInviatation, Translation.BranoVikLoc.OK);
                    }
                    else
                    {
                        await DisplayHttpErrorError(page, e1);
                    }
                    break;
                default:
                    break;
            }

            return false;
        }
        /// <summary>
        /// Declines the invite from user, sending the current user's public key, and clears the
        /// invite cache; true on success.
        /// </summary>
        public async Task<bool> DeclineInvite(Page page, BranoVikContactUser user)
        {
            int errorType = 0;
            object errorValue = null;

            try
            {
                await realUserClient.DeclineInvite(user.id, me.id, me.publicKey);
                _invites = null;
                return true;
            }
            catch (BranoVikErrorNoNetwork e) { DisplayNoNetworkAlert(page, false); }
            catch (BranoVikHttpError e) { errorValue = e; errorType = 1; }
            catch (Exception e) { DisplayUnknownError(page, e); }

            switch (errorType)
            {
                case 1:
                    BranoVikHttpError e1 = (BranoVikHttpError)errorValue;
                    await DisplayHttpErrorError(page, e1);
                    break;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Posts a Facebook message for the given user; true on success, false after an alert.
        /// </summary>
        public async Task<bool> PostFacebookMessage(Page page, string facebookMessage, BranoVikUser me)
        {
            int errorType = 0;
            object errorValue = null;

            try
            {
                await realUserClient.PostFacebookMessage(facebookMessage, me);
                return true;
            }
            catch (BranoVikErrorNoNetwork e) { DisplayNoNetworkAlert(page, false); }
            catch (BranoVikHttpError e) { errorValue = e; errorType = 1; }
            catch (Exception e) { DisplayUnknownError(page, e); }

            switch (errorType)
            {
                case 1:
                    BranoVikHttpError e1 = (BranoVikHttpError)errorValue;
                    await DisplayHttpErrorError(page, e1);
                    break;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Blocks user for the current user; true on success, false after an alert.
        /// </summary>
        public async Task<bool> BlockUser(Page page, BranoVikContactUser user)
        {
            int errorType = 0;
            object errorValue = null;

            try
            {
                await realUserClient.BlockUser(me.id, user.id);
                return true;
            }
            catch (BranoVikErrorNoNetwork e) { DisplayNoNetworkAlert(page, false); }
            catch (BranoVikHttpError e) { errorValue = e; errorType = 1; }
            catch (Exception e) { DisplayUnknownError(page, e); }

            switch (errorType)
            {
                case 1:
                    BranoVikHttpError e1 = (BranoVikHttpError)errorValue;
                    await DisplayHttpErrorError(page, e1);
                    break;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Reports user by id; true on success, false after an alert.
        /// </summary>
        public async Task<bool> ReportUser(Page page, BranoVikContactUser user)
        {
            int errorType = 0;
            object errorValue = null;

            try
            {
                await realUserClient.ReportUser(user.id);

                return true;
            }
            catch (BranoVikErrorNoNetwork e) { DisplayNoNetworkAlert(page, false); }
            catch (BranoVikHttpError e) { errorValue = e; errorType = 1; }
            catch (Exception e) { DisplayUnknownError(page, e); }

            switch (errorType)
            {
                case 1:
                    BranoVikHttpError e1 = (BranoVikHttpError)errorValue;
                    await DisplayHttpErrorError(page, e1);
                    break;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Picks what to download for a node and returns a pair of size (Key) and URL (Value). It
        /// starts from the node's own URL and size. When a preview exists: video and audio use the
        /// chosen stream, image types other than JPEG, GIF and PNG use the preview image, and PDFs
        /// use the preview PDF unless the node is an EPUB. A missing byte size falls back to
        /// node.size.
        /// </summary>
        public async Task<KeyValuePair<long, string>> CalculateDownloadSizeAndUrl(BranoVikNode node)
        {
            BranoVikNodePreview preview = null;

            if (node.hasPreview())
            {
                preview = await this.GetNodePreviewById(node.id);
            }

            string url = node.url;
            long size = node.size;

            if (preview != null)
            {
                // Preview URLs have to be made absolute and signed before they are copied into
                // url.
                FixNodePreviewUrls(node, preview);

                if (preview.preview != null)
                {
                    BranoVikPreviewStream stream = null;
                    switch (preview.preview.type)
                    {
                        case "video":
                            stream = GetVideoStream(preview.preview.streams);
                            if (stream != null)
                            {
                                // asDownload=1 is added after the query that FixNodePreviewUrls
                                // appended; the video cover is copied onto the node as well.
                                url = stream.url + "&asDownload=1";
                                size = stream.byteSize.GetValueOrDefault(node.size);
                                node.VideoCover = preview.preview.videocover;
                            }
                            break;
                        case "audio":
                            stream = GetAudioStream(preview.preview.streams);
                            if (stream != null)
                            {
                                url = stream.url + "&asDownload=1";
                                size = stream.byteSize.GetValueOrDefault(node.size);
                                node.AlbumArt = preview.preview.albumart;
                            }
                            break;
                        case "image":
                            // JPEG, GIF and PNG originals are downloaded as they are; other image
                            // types use the preview image.
                            if (node.mimeType.StartsWith("image/jpeg") ||
                                node.mimeType.StartsWith("image/gif") ||
                                node.mimeType.StartsWith("image/png"))
                            {
                                url = node.url;
                                size = node.size;
                            }
                            else
                            {
                                url = preview.preview.image + "&asDownload=1";
                                size = preview.preview.imageByteSize.GetValueOrDefault(node.size);
                            }
                            break;
                        case "pdf":
                            if (preview.preview.pdf != null && !node.IsEPUB())
                            {
                                url = preview.preview.pdf + "&asDownload=1";
                                size = preview.preview.pdfByteSize.GetValueOrDefault(node.size);
                            }
                            break;
                    }
                }
            }

            return new KeyValuePair<long, string>(size, url);
        }

        /// <summary>
        /// Downloads from the given URL and size. They are set on an offline clone, so the cached
        /// node keeps its own values.
        /// </summary>
        public DownloadTask DownloadNode(BranoVikNode oNode, string url, long size)
        {
            BranoVikNode node = oNode.CloneOffline();

            node.size = size;
            node.url = url;

            return new DownloadTask(node, url);
        }

        /// <summary>
        /// Downloads the node's own URL without cloning it.
        /// </summary>
        public DownloadTask DownloadNode(BranoVikNode node)
        {
            return new DownloadTask(node, node.url);
        }

        /// <summary>
        /// Creates a folder named "upload" under the user's own node; null on failure.
        /// </summary>
        public async Task<BranoVikNode> CreateRemoteUploadFolder()
        {
            return await CreateRemoteFolder("upload", me.node);
        }

        /// <summary>
        /// Any exception is swallowed and null returned, so callers must check for null.
        /// </summary>
        public async Task<BranoVikNode> CreateRemoteFolder(string folderName, BranoVikNode parent)
        {
            try
            {
                return await realUserClient.CreateFolder(folderName, parent);
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Pending upload-URL requests, keyed by parent, clock minute and user.
        /// </summary>
        Dictionary<string, Task<BranoVikUploadUrl>> _cache = new Dictionary<string, Task<BranoVikUploadUrl>>();

        /// <summary>
        /// Returns an upload URL for parent, or null on any error. Calls for the same parent and
        /// user within the same clock minute share one request and its result, so the filename of
        /// later calls in that minute does not change the URL.
        /// </summary>
        public async Task<string> GetUploadUrl(string filename, BranoVikNode parent)
        {
            try
            {
                // The key is parent.id, then the time as yy-MM-dd H:mm, then me.id. It changes
                // each minute, so a call one minute later makes a new request.
                string key = parent.id + DateTime.Now.ToString("yy-MM-dd H:mm") + me.id.ToString();
                Task<BranoVikUploadUrl> result;
                _cache.TryGetValue(key, out result);
                if (result == null)
                {
                    result = realUserClient.GetUploadUrl(filename, parent);
                    // The task is stored before it is awaited, so concurrent callers with the same
                    // key await the same request instead of starting another.
                    _cache.Add(key, result);

                    return (await result).UploadUrl;
                }
                else
                {
                    return (await result).UploadUrl;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Turns protocol-relative preview URLs into https ones and signs them. Icons and cover
        /// images only get the access token appended. Video covers, album art, images, streams,
        /// PDFs and the preview URL itself get the owner's escaped key, then "&amp;" and the access
        /// token. Only values starting with "//" change, so a second call has no further effect.
        /// Uri.EscapeDataString throws ArgumentNullException if the token or the owner's key is
        /// null.
        /// </summary>
        public static void FixNodePreviewUrls(BranoVikNode node, BranoVikNodePreview preview)
        {
            if (preview == null || node == null)
            {
                return;
            }

            string access_token = "access_token=" + Uri.EscapeDataString(BranoVikClientController.GetInstance().GetOAuth2Token());
            string userkey = Uri.EscapeDataString(BranoVikCrypto.GetUserKey(node.ownerId));

            BranoVikPreview oPreview = preview.preview;

            if (oPreview != null)
            {
                if (oPreview.icon != null && oPreview.icon.StartsWith("//"))
                {
                    oPreview.icon = HTTPS + oPreview.icon + access_token;
                }
                if (oPreview.videocover != null && oPreview.videocover.StartsWith("//"))
                {
                    oPreview.videocover = HTTPS + oPreview.videocover + userkey + "&" + access_token;
                }
                if (oPreview.albumart != null && oPreview.albumart.StartsWith("//"))
                {
                    oPreview.albumart = HTTPS + oPreview.albumart + userkey + "&" + access_token;
                }

                BranoVikPreviewCover oCover = oPreview.cover;
                if (oCover != null)
                {
                    if (oCover.original != null && oCover.original.StartsWith("//"))
                    {
                        oCover.original = HTTPS + oCover.original + access_token;
                    }
                    if (oCover.poster != null && oCover.poster.StartsWith("//"))
                    {
                        oCover.poster = HTTPS + oCover.poster + access_token;
                    }
                    if (oCover.square != null && oCover.square.StartsWith("//"))
                    {
                        oCover.square = HTTPS + oCover.square + access_token;
                    }
                }

                if (oPreview.image != null && oPreview.image.StartsWith("//"))
                {
                    oPreview.image = HTTPS + oPreview.image + userkey + "&" + access_token;
                }

                if (oPreview.streams != null)
                {
                    foreach (BranoVikPreviewStream oP in oPreview.streams)
                    {
                        if (oP != null && oP.url != null && oP.url.StartsWith("//"))
                        {
                            oP.url = HTTPS + oP.url + userkey + "&" + access_token;
                        }
                    }
                }

                if (oPreview.images != null)
                {
                    foreach (BranoVikPreviewImage oI in oPreview.images)
                    {
                        if (oI != null && oI.url != null && oI.url.StartsWith("//"))
                        {
                            oI.url = HTTPS + oI.url + userkey + "&" + access_token;
                        }
                    }
                }

                if (oPreview.pdf != null && oPreview.pdf.StartsWith("//"))
                {
                    oPreview.pdf = HTTPS + oPreview.pdf + userkey + "&" + access_token;
                }
            }

            if (preview.url != null && preview.url.StartsWith("//"))
            {
                preview.url = HTTPS + preview.url + userkey + "&" + access_token;
            }
        }

        /// <summary>
        /// Only protocol-relative avatar URLs are changed; absolute ones are left as they are, and
        /// user must not be null.
        /// </summary>
        public static void FixContactUrls(BranoVikContactUser user)
        {
            if (user.avatarUrl != null && user.avatarUrl.StartsWith("//"))
            {
                user.avatarUrl = HTTPS + user.avatarUrl;
            }
            if (user.bigAvatarUrl != null && user.bigAvatarUrl.StartsWith("//"))
            {
                user.bigAvatarUrl = HTTPS + user.bigAvatarUrl;
            }
        }
        /// <summary>
        /// Same https prefixing for existence-check answers; a null answer is ignored.
        /// </summary>
        public static void FixUserExistsUrls(UserExists userExists)
        {
            if (userExists == null)
            {
                return;
            }

            if (userExists.icon != null && userExists.icon.StartsWith("//"))
            {
                userExists.icon = HTTPS + userExists.icon;
            }
            if (userExists.avatar != null && userExists.avatar.StartsWith("//"))
            {
                userExists.avatar = HTTPS + userExists.avatar;
            }
        }

        /// <summary>
        /// Returns the first non-null stream in list order; each platform branch below returns that
        /// same entry.
        /// </summary>
        public static BranoVikPreviewStream GetAudioStream(List<BranoVikPreviewStream> streams)
        {
            if (streams == null)
            {
                return null;
            }
            foreach (BranoVikPreviewStream stream in streams)
            {
                if (stream != null)
                {

                    if (Device.RuntimePlatform == Device.iOS && stream.mimeType == "audio/mpeg")
                    {
                        return stream;
                    }
                    else if (Device.RuntimePlatform == Device.Android)
                    {
                        return stream;
                    }
                    else
                    {
                        return stream;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Sorts streams in place by byte size, smallest first when dlQuality is false and largest
        /// first when it is true, then returns the first video/mp4 stream. Missing sizes count as
        /// 0, so they come first in ascending order and last in descending order.
        /// </summary>
        public static BranoVikPreviewStream GetVideoStream(List<BranoVikPreviewStream> streams)
        {
            if (streams == null)
            {
                return null;
            }

            if (BranovikApp.options.dlQuality == false)
            {
                streams.Sort(delegate (BranoVikPreviewStream s1, BranoVikPreviewStream s2)
                {
                    return s1.byteSize.GetValueOrDefault(0).CompareTo(s2.byteSize.GetValueOrDefault(0));
                });
            }
            else
            {
                // The parameter names are swapped, which reverses the comparison and gives
                // descending order.
                streams.Sort(delegate (BranoVikPreviewStream s2, BranoVikPreviewStream s1)
                {
                    return s1.byteSize.GetValueOrDefault(0).CompareTo(s2.byteSize.GetValueOrDefault(0));
                });
            }

            foreach (BranoVikPreviewStream stream in streams)
            {
                if (stream != null && stream.mimeType == "video/mp4")
                {
                    return stream;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first JPEG stream, or null.
        /// </summary>
        public static BranoVikPreviewStream GetImageStream(List<BranoVikPreviewStream> streams)
        {
            if (streams == null)
            {
                return null;
            }
            foreach (BranoVikPreviewStream stream in streams)
            {
                if (stream != null && stream.mimeType == "image/jpeg")
                {
                    return stream;
                }
            }
            return null;
        }

        /// <summary>
        /// Inserts the price with two decimals into the localized template; 4.5 becomes "4.50",
        /// with the decimal separator of the current culture.
        /// </summary>
        public static string OfferDescriptionUSD(double price)
        {
            return string.Format(Translation.BranoVikLoc.OfferDescriptionUSD, price.ToString("0.00"));
        }
        public static string OfferDescriptionEUR(double price)
        {
            return string.Format(Translation.BranoVikLoc.OfferDescriptionEUR, price.ToString("0.00"));
        }
    }


}
