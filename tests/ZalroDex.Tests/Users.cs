using System.Threading;
using Translation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ZalroDex.Tests
{
    public record TestUser(string Login, string Email, string Password);

    // Shared steps: sign a fresh user up through the controller, log the app in through LoginPage.
    public static class Users
    {
        static int count;

        // An empty device and the app launched on StartPage.
        public static StartPage FreshStart()
        {
            AppHost.ResetDevice();
            AppHost.Launch();
            // As a fresh install: nothing left of an earlier test's session (caches, transfers, options).
            AppHost.RunOnMain(() => BranoVikClientController.GetInstance().Logout());
            return UI.WaitForPage<StartPage>();
        }

        static TestUser Next(string prefix)
        {
            _ = TestServer.Store;
            int n = Interlocked.Increment(ref count);
            return new TestUser($"{prefix}_{n:D4}", $"{prefix}{n}@example.org", "Secret123!");
        }

        // Needs a launched app; the controller is then signed in as the new user (its account saved on the device).
        public static TestUser New(string prefix = "user")
        {
            var u = Next(prefix);
            bool ok = false;
            AppHost.RunOnMain(async () => { ok = await BranoVikClientController.GetInstance()
                .CheckAndDoRegister(Platform.CurrentPage, u.Login, u.Email, u.Password, u.Password, "pet"); });
            Assert.True(ok, "sign-up of " + u.Login);
            return u;
        }

        public static void FillRegisterPage(string login, string email, string password, string password2)
        {
            UI.Type(BranoVikLoc.PlaceholderCreateNickname, login);
            UI.Type(BranoVikLoc.PlaceholderCreatePassword, password);
            UI.Type(BranoVikLoc.PlaceholderConfirmPassword, password2);
            UI.Type(BranoVikLoc.PlaceholderPasswordHint, "pet");
            UI.Type(BranoVikLoc.PlaceholderFillEmail, email);
        }

        // From StartPage: signs a fresh user up on RegisterPage (InviteContactsPage1 follows).
        public static TestUser SignUpOnRegisterPage()
        {
            var u = Next("newbie");
            UI.Tap(BranoVikLoc.Register);
            UI.WaitForPage<RegisterPage>();
            FillRegisterPage(u.Login, u.Email, u.Password, u.Password);
            UI.Tap(BranoVikLoc.Register);
            return u;
        }

        // Through the controller: from invites to (the controller ends signed in as from).
        public static void Invite(TestUser from, TestUser to) => AppHost.RunOnMain(async () =>
        {
            var c = BranoVikClientController.GetInstance();
            Assert.True(await c.CheckAndDoLogin(Platform.CurrentPage, from.Login, from.Password));
            Assert.NotNull(await c.SendUserInvite(await c.SearchUsers(null, to.Login)));
        });

        // Through the controller: a invites b, b accepts (the controller ends signed in as b).
        public static void MakeContacts(TestUser a, TestUser b)
        {
            Invite(a, b);
            AppHost.RunOnMain(async () =>
            {
                var c = BranoVikClientController.GetInstance();
                Assert.True(await c.CheckAndDoLogin(Platform.CurrentPage, b.Login, b.Password));
                Assert.True(await c.AcceptInvite(null, await c.SearchUsers(null, a.Login)));
            });
        }

        // Logs out as SettingsPage does (saved account gone), launches the app and opens LoginPage from StartPage.
        public static LoginPage OpenLoginPage()
        {
            AppHost.RunOnMain(() => { BranovikApp.Instance?.DeleteAccount(); BranoVikClientController.GetInstance().Logout(); });
            AppHost.Launch();
            UI.WaitForPage<StartPage>();
            UI.Tap(BranoVikLoc.Login);
            return UI.WaitForPage<LoginPage>();
        }

        // Logs in on LoginPage (OpenLoginPage first) and waits for RootPage (MyNetworkPage in it).
        public static MyNetworkPage LogIn(string login, string password)
        {
            OpenLoginPage();
            UI.Type(BranoVikLoc.EmailOrLogin, login);
            UI.Type(BranoVikLoc.Password, password);
            UI.Tap(BranoVikLoc.Login);
            AppHost.WaitFor(() => Application.Current.MainPage is RootPage, "RootPage");
            return UI.WaitForPage<MyNetworkPage>();
        }

        public static MyNetworkPage LogIn(TestUser u) => LogIn(u.Login, u.Password);
    }
}
