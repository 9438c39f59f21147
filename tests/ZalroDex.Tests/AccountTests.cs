/*
 * Xunit tests that drive the app's sign-up, login, password-hint, logout and Facebook flows
 * through UI helpers. Each test checks the pages shown, the alert texts, the users and hint mails
 * held by the test server, and the "login" and "password" values left in SecureStorage. App state
 * is read on the main thread through AppHost.RunOnMain. Each alert is answered by a subscription
 * made before the tap that raises it. Test parallelization is disabled for the assembly, so the
 * tests take turns on one main thread and one device folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Translation;
using SecureStorage = Xamarin.Essentials.SecureStorage;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ZalroDex.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Blocks on the storage task; a key that was never set or was removed reads as null.
        /// </summary>
        static string Saved(string key) => SecureStorage.GetAsync(key).Result;
        /// <summary>
        /// Reads the controller's current user on the main thread; with no signed-in user, "me" is
        /// null and so is the result.
        /// </summary>
        static string MyLogin() => AppHost.RunOnMain(() => BranoVikClientController.GetInstance().me?.login);

        /// <summary>
        /// Returns the type of each page raised by Platform.PageShown while the action runs, in
        /// order. The handler is removed in finally, so a failing action leaves no recorder for
        /// later tests. The list is locked because the event may fire on the main thread while this
        /// thread reads.
        /// </summary>
        static List<Type> PagesShownBy(Action action)
        {
            var shown = new List<Type>();
            Action<Page> record = p => { lock (shown) shown.Add(p.GetType()); };
            Platform.PageShown += record;
            try { action(); } finally { Platform.PageShown -= record; }
            lock (shown) return shown.ToList();
        }

        [Fact]
        public void SignUpThenInviteContactsPagesThenLogInWithIt()
        {
            Users.FreshStart();
            var u = Users.SignUpOnRegisterPage();
            UI.WaitForPage<InviteContactsPage1>();
            var user = TestServer.Store.UserByLogin(u.Login);
            // The server must hold the email and clue given at sign-up; hint mails are later
            // expected to carry the same clue.
            Assert.Equal((u.Email, "pet"), (user.Email, user.Clue));
            using (var rsa = System.Security.Cryptography.RSA.Create())
            {
                // The stored public key must be a base64 SubjectPublicKeyInfo, or the import
                // throws, and it must be a 2048-bit RSA key.
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(user.PublicKey), out _);
                Assert.Equal(2048, rsa.KeySize);
            }

            UI.Tap(BranoVikLoc.Continue);
            UI.WaitForPage<MyNetworkPage>(); // no phone contacts: InviteContactsPage2 leads to the root page
            Assert.Equal(u.Login, MyLogin());

            Users.LogIn(u); // the keys made at sign-up decrypt at login
            Assert.Equal(u.Login, MyLogin());
        }

        [Fact]
        public void SignUpRefusesBadLoginMismatchAndTakenEmailOrLogin()
        {
            Users.FreshStart();
            var taken = Users.New();
            UI.Tap(BranoVikLoc.Register);
            var page = UI.WaitForPage<RegisterPage>();
            // Each row gives the login, email, second password and expected alert. The first
            // password is always "Secret123!", so only the second row has a mismatch. The first
            // three rows reuse "refused_01", so none of them may create that user.
            foreach (var (login, email, pwd2, message) in new[] {
                ("abc", "a1@example.org", "Secret123!", BranoVikLoc.WrongLogin),
                ("refused_01", "a1@example.org", "Other123!", BranoVikLoc.PasswordsDoNotMatch),
                ("refused_01", taken.Email, "Secret123!", BranoVikLoc.EmailExists),
                (taken.Login, "a1@example.org", "Secret123!", BranoVikLoc.ChooseAnotherLogin) })
            {
                // The answerer is armed before the tap so the alert raised by that tap is caught
                // and accepted.
                var alert = AppHost.AnswerNextAlert(true);
                Users.FillRegisterPage(login, email, "Secret123!", pwd2);
                UI.Tap(BranoVikLoc.Register);
                Assert.Equal(message, UI.Message(alert));
            }
            AppHost.WaitFor(() => !page.IsBusy, "RegisterPage unlocked");
            Assert.Same(page, AppHost.RunOnMain(() => Platform.CurrentPage));
            Assert.Null(TestServer.Store.UserByLogin("refused_01"));
        }

        [Fact]
        public void LogInByLoginOrEmailAndRefuseWrongPasswordOrUnknownUser()
        {
            Users.FreshStart();
            var u = Users.New();
            // The spaces around the login must be ignored. Whether login is by login or by email,
            // the saved "login" is the account's login.
            Users.LogIn("  " + u.Login + " ", u.Password);
            Assert.Equal((u.Login, u.Login), (MyLogin(), Saved("login")));
            Users.LogIn(u.Email, u.Password);
            Assert.Equal((u.Login, u.Login), (MyLogin(), Saved("login")));

            var page = Users.OpenLoginPage();
            // A wrong password for a known login and an unknown name must give different messages.
            foreach (var (login, message) in new[] { (u.Login, BranoVikLoc.WrongPassword), ("nobody_here", BranoVikLoc.WrongUserOrEmail) })
            {
                var alert = AppHost.AnswerNextAlert(true);
                UI.Type(BranoVikLoc.EmailOrLogin, login);
                UI.Type(BranoVikLoc.Password, "Wrong123!");
                UI.Tap(BranoVikLoc.Login);
                Assert.Equal(message, UI.Message(alert));
                AppHost.WaitFor(() => !page.IsBusy, "LoginPage unlocked");
                // The password entry must be cleared after each refusal.
                Assert.Null(UI.Entry(BranoVikLoc.Password).Text);
            }
            Assert.Same(page, AppHost.RunOnMain(() => Platform.CurrentPage));
            // The login saved by the earlier successful logins is gone by the end, and the failed
            // attempts do not save one.
            Assert.Null(Saved("login"));
        }

        [Fact]
        public void SavedAccountLogsInAtNextStartUntilTheServerRefusesIt()
        {
            Users.FreshStart();
            var u = Users.New();
            Users.LogIn(u);
            // On relaunch with a saved account, LoginWaitPage is the first page shown before the
            // app reaches MyNetworkPage.
            var shown = PagesShownBy(() => { AppHost.Launch(); UI.WaitForPage<MyNetworkPage>(); });
            Assert.Equal(typeof(LoginWaitPage), shown[0]);
            Assert.IsType<RootPage>(AppHost.RunOnMain(() => Application.Current.MainPage));
            Assert.Equal(u.Login, MyLogin());

            // Changing the stored password makes the next automatic login fail at the server. The
            // wrong-password alert is accepted, the app falls back to StartPage and the saved
            // login is dropped.
            SecureStorage.SetAsync("password", "Changed123!").Wait();
            var alert = AppHost.AnswerNextAlert(true);
            AppHost.Launch();
            Assert.Equal(BranoVikLoc.WrongPassword, UI.Message(alert));
            UI.WaitForPage<StartPage>();
            Assert.Null(Saved("login"));
        }

        [Fact]
        public void ForgottenPasswordSendsTheHintOfAKnownUserOnly()
        {
            Users.FreshStart();
            var u = Users.New();
            // One known email and one unknown name; each round must return to LoginPage.
            foreach (var (typed, message) in new[] { (u.Email, BranoVikLoc.CheckYourEmail), ("nobody_here", BranoVikLoc.WrongUserOrEmail) })
            {
                Users.OpenLoginPage();
                UI.Tap(BranoVikLoc.ForgottenPassword);
                UI.WaitForPage<ForgottenPasswordPage>();
                var alert = AppHost.AnswerNextAlert(true);
                UI.Type(BranoVikLoc.EmailOrLogin, typed);
                UI.Tap(BranoVikLoc.SendMyPasswordHint);
                Assert.Equal(message, UI.Message(alert));
                UI.WaitForPage<LoginPage>();
            }
            // Exactly one hint mail goes to the known user, at their email and with their clue;
            // the unknown name gets none.
            var mail = Assert.Single(TestServer.Store.HintMails, m => m.Login == u.Login);
            Assert.Equal((u.Email, "pet"), (mail.To, mail.Clue));
            Assert.DoesNotContain(TestServer.Store.HintMails, m => m.Login == "nobody_here");
        }

        [Fact]
        public void LogOutFromSettingsForgetsTheSavedAccount()
        {
            Users.FreshStart();
            Users.LogIn(Users.New());
            UI.OpenMenu<SettingsPage>(BranoVikLoc.Settings);
            UI.TapText(BranoVikLoc.Logout);
            UI.WaitForPage<StartPage>();
            Assert.Null(Saved("login"));
            Assert.Null(Saved("password"));
            var shown = PagesShownBy(() => { AppHost.Launch(); UI.WaitForPage<StartPage>(); });
            // After logout a relaunch shows exactly LoginWaitPage and then StartPage, with no
            // automatic login.
            Assert.Equal(new[] { typeof(LoginWaitPage), typeof(StartPage) }, shown);
        }

        [Fact]
        public void FacebookConnectOpensAndClosesWithoutLoggingIn()
        {
            var start = Users.FreshStart();
            var shown = PagesShownBy(() =>
            {
                UI.Tap(BranoVikLoc.LoginWithFacebook);
                AppHost.WaitFor(() => Platform.CurrentPage == start, "StartPage again");
            });
            Assert.Equal(new[] { typeof(FacebookConnectPage), typeof(StartPage) }, shown);
            // No page may remain on the modal stack, and no login may be saved.
            Assert.Empty(AppHost.RunOnMain(() => Application.Current.MainPage.Navigation.ModalStack));
            Assert.Null(Saved("login"));
        }
    }
}
