/*
 * Drives the contact features end to end: inviting by login and accepting, declining and blocking
 * received invites, deleting a contact, the invite search's refusals, and inviting phone contacts
 * by email after sign-up. Results are checked both in the app's lists and in TestServer.Store,
 * where Rel reads the one-way relation between two users. OpenInviteFromBell and OpenInvite reach
 * an inviter's detail page through the notifications list, and Confirm taps an action while
 * answering the alert it raises. Each test calls Users.FreshStart itself.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Translation;
using Xamarin.Forms;
using Xunit;

namespace ZalroDex.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// Looks up both users' ids and returns the type of the first relation from the first to
        /// the second, or null when the store holds none in that direction.
        /// </summary>
        static string Rel(TestUser from, TestUser to)
        {
            var s = TestServer.Store;
            int a = s.UserByLogin(from.Login).Id, b = s.UserByLogin(to.Login).Id;
            return s.Relations.FirstOrDefault(r => r.From == a && r.To == b)?.Type;
        }

        // On the main thread (in WaitFor): the list of the shown page, and the logins it shows on MyNetworkPage.
        static ListView ShownList() => UI.Tree(Xamarin.Forms.Platform.Android.Platform.CurrentPage).OfType<ListView>().FirstOrDefault();
        /// <summary>
        /// Flattens the grouped contact list into logins, and gives an empty array when no list is
        /// shown or its items are not contact groups.
        /// </summary>
        static string[] Listed() => (ShownList()?.ItemsSource as IEnumerable<BranoVikContactUserCollection>)?.SelectMany(g => g).Select(u => u.login).ToArray() ?? new string[0];

        /// <summary>
        /// Polls the shown list's invites until one from the sender appears, keeps it in the
        /// captured variable, then taps that row and waits for the user's detail page.
        /// </summary>
        static DetailUserPage OpenInvite(TestUser from)
        {
            var list = UI.Find<ListView>();
            BranoVikContact invite = null;
            AppHost.WaitFor(() => (invite = (list.ItemsSource as IEnumerable<BranoVikContact>)?.FirstOrDefault(i => i.user.login == from.Login)) != null, "invite of " + from.Login);
            UI.TapRow(list, invite);
            return UI.WaitForPage<DetailUserPage>();
        }

        /// <summary>
        /// The bell only shows once the network page has toolbar items; it is the item with an
        /// icon, and it opens the notifications list.
        /// </summary>
        static DetailUserPage OpenInviteFromBell(MyNetworkPage network, TestUser from)
        {
            AppHost.WaitFor(() => network.ToolbarItems.Count > 0, "notification bell");
            UI.TapToolbar(network, t => t.IconImageSource != null);
            UI.WaitForPage<NotificationsPage>();
            return OpenInvite(from);
        }

        /// <summary>
        /// Arms a yes answer before tapping the action, then checks that the alert raised was the
        /// expected warning.
        /// </summary>
        static void Confirm(string action, string warning)
        {
            var confirm = AppHost.AnswerNextAlert(true);
            UI.TapText(action);
            Assert.Equal(warning, UI.Message(confirm));
        }

        [Fact]
        public void InviteFoundByLoginAcceptedMakesBothContacts()
        {
            Users.FreshStart();
            var b = Users.New();
            var a = Users.New();
            Users.LogIn(a);
            UI.OpenMenu<InvitePage>(BranoVikLoc.InviteFriends);
            // Sending an invite raises two alerts, the confirmation and then invite sent, both
            // answered yes.
            var alerts = UI.AnswerAlerts(2);
            UI.Search(UI.Find<SearchBar>(), b.Login);
            Assert.Equal(new[] { BranoVikLoc.ConfirmInviteUser, BranoVikLoc.InviteSent }, UI.Messages(alerts));
            Assert.Equal("INVITE", Rel(a, b));

            // LogIn returns the network page, from whose bell b opens the invite from a.
            OpenInviteFromBell(Users.LogIn(b), a);
            Confirm(BranoVikLoc.AcceptInvite, BranoVikLoc.WarnAcceptInvite);
            // Accepting must leave a contact relation in both directions on the server.
            AppHost.WaitFor(() => Rel(a, b) == "CONTACT" && Rel(b, a) == "CONTACT", "contacts on the server");
            UI.OpenMenu<MyNetworkPage>(BranoVikLoc.MyNetwork);
            // Each side must see the other in its network list, checked for b here and for a after
            // logging back in.
            AppHost.WaitFor(() => Listed().Contains(a.Login), a.Login + " in the network of " + b.Login);
            Users.LogIn(a);
            AppHost.WaitFor(() => Listed().Contains(b.Login), b.Login + " in the network of " + a.Login);
        }

        [Fact]
        public void DeclineOneReceivedInviteAndBlockTheOtherSender()
        {
            Users.FreshStart();
            var a = Users.New();
            var b = Users.New();
            var c = Users.New();
            Users.Invite(b, a);
            Users.Invite(c, a);
            // The detail page is kept so it can be popped back to the notifications list after
            // declining.
            var detail = OpenInviteFromBell(Users.LogIn(a), b);
            Confirm(BranoVikLoc.DeclineInvite, BranoVikLoc.WarnDeclineInvite);
            // Declining removes b's invite relation to a.
            AppHost.WaitFor(() => Rel(b, a) == null, "invite declined");
            AppHost.RunOnMain(() => detail.Navigation.PopAsync());
            UI.WaitForPage<NotificationsPage>();
            // Only c's invite must remain listed.
            AppHost.WaitFor(() => (ShownList()?.ItemsSource as IEnumerable<BranoVikContact>)?.Count() == 1, "one invite left");

            OpenInvite(c);
            Confirm(BranoVikLoc.Block, BranoVikLoc.WarnBlockUser);
            // Blocking records a block from a to c and removes c's invite to a.
            AppHost.WaitFor(() => Rel(a, c) == "BLOCK" && Rel(c, a) == null, "sender blocked");
            UI.OpenMenu<InvitePage>(BranoVikLoc.InviteFriends);
            var alert = AppHost.AnswerNextAlert(true);
            UI.Search(UI.Find<SearchBar>(), c.Login);
            Assert.Equal(BranoVikLoc.UserNotFound, UI.Message(alert)); // blocked users are hidden from search
        }

        [Fact]
        public void DeleteAContactFromMyNetwork()
        {
            Users.FreshStart();
            var a = Users.New();
            var d = Users.New();
            Users.MakeContacts(d, a);
            Users.LogIn(a);
            AppHost.WaitFor(() => Listed().Contains(d.Login), d.Login + " listed");
            // The info button on d's cell opens the contact's detail page.
            UI.TapButtonIn(UI.Cell(UI.Find<ListView>(), i => (i as BranoVikContactUser)?.login == d.Login));
            UI.WaitForPage<DetailContactPage>();
            Confirm(BranoVikLoc.Delete, BranoVikLoc.WarnDeleteUser);
            UI.WaitForPage<MyNetworkPage>();
            Assert.Null(Rel(a, d));
            Assert.Null(Rel(d, a));
            // a's own login stays listed while d's disappears.
            AppHost.WaitFor(() => Listed().Contains(a.Login) && !Listed().Contains(d.Login), d.Login + " gone from the list");
        }

        [Fact]
        public void InviteSearchRefusesSelfContactUnknownAndAlreadyInvited()
        {
            Users.FreshStart();
            var b = Users.New();
            var c = Users.New();
            var a = Users.New();
            Users.MakeContacts(b, a);
            Users.Invite(a, c);
            Users.LogIn(a);
            var page = UI.OpenMenu<InvitePage>(BranoVikLoc.InviteFriends);
            // Each search term with the alerts it must raise; searching the already invited c
            // first asks for confirmation and then reports the existing invite.
            foreach (var (search, messages) in new[] {
                (a.Login, new[] { BranoVikLoc.ThisIsYourself }),
                (b.Login, new[] { BranoVikLoc.UserAlreadyInContacts }),
                ("nobody_here", new[] { BranoVikLoc.UserNotFound }),
                (c.Login, new[] { BranoVikLoc.ConfirmInviteUser, BranoVikLoc.UserAlreadyInvited }) })
            {
                var alerts = UI.AnswerAlerts(messages.Length);
                UI.Search(UI.Find<SearchBar>(), search);
                Assert.Equal(messages, UI.Messages(alerts));
                // The page stays busy while a search runs, so the next search waits until it is
                // free.
                AppHost.WaitFor(() => !page.IsBusy, "InvitePage unlocked");
            }
            // The refused repeat invite leaves the a to c relation as a single invite.
            Assert.Equal("INVITE", Rel(a, c));
        }

        [Fact]
        public void PhoneContactsInvitedByEmailAfterSignUp()
        {
            Users.FreshStart();
            var member = Users.New();
            // A contacts.json in the device directory supplies three phone contacts, the first
            // using the existing member's email; each is written as an object with name, email and
            // a null photo.
            File.WriteAllText(Path.Combine(AppHost.DeviceDir, "contacts.json"), "[" + string.Join(",",
                new[] { ("Member", member.Email), ("Friend", "friend@example.org"), ("Pal", "pal@example.org") }
                .Select(c => $"{{\"name\":\"{c.Item1}\",\"email\":\"{c.Item2}\",\"photo\":null}}")) + "]");
            // Signing up on the register page leads into the invite-contacts pages, the first of
            // them here.
            var u = Users.SignUpOnRegisterPage();
            var first = UI.WaitForPage<InviteContactsPage1>();
            UI.Tap(BranoVikLoc.Continue);
            UI.WaitForPage<InviteContactsPage3>();
            // Both pages under it keep their own background picture.
            var pages = AppHost.RunOnMain(() => first.Navigation.NavigationStack.ToList());
            Assert.Equal(new[] { typeof(InviteContactsPage1), typeof(InviteContactsPage2) }, pages.Select(p => p.GetType()));
            foreach (Page page in pages)
            {
                var background = (BackgroundImage)((ContentPage)page).Content;
                // Each background's Image must still have that same background as its parent.
                Assert.Same(background, AppHost.RunOnMain(() => background.Children.OfType<Image>().Single().Parent));
            }
            // Rows reads the emails of the shown list, and Invited reads the email invites stored
            // on the server for the new user.
            string[] Rows() => AppHost.RunOnMain(() => ((IEnumerable<DeviceContact>)ShownList().ItemsSource).Select(c => c.Email).ToArray());
            string[] Invited() => TestServer.Store.EmailInvites.Where(i => i.FromUserId == TestServer.Store.UserByLogin(u.Login).Id).Select(i => i.Email).ToArray();
            // The third page lists only the contact who is already a member.
            Assert.Equal(new[] { member.Email }, Rows());
            // Inviting all here invites the member and moves to the fourth page, which lists the
            // two non-members.
            UI.Tap(BranoVikLoc.InviteAllContacts);
            UI.WaitForPage<InviteContactsPage4>();
            Assert.Equal(new[] { "friend@example.org", "pal@example.org" }, Rows());
            Assert.Equal(new[] { member.Email }, Invited());

            var friend = AppHost.RunOnMain(() => ((IEnumerable<DeviceContact>)ShownList().ItemsSource).First(c => c.Email == "friend@example.org"));
            // Tapping the button on the friend's cell invites that one contact and sets its
            // EmailSent flag.
            UI.TapButtonIn(UI.Cell(UI.Find<ListView>(), c => c == friend));
            AppHost.WaitFor(() => friend.EmailSent, "friend invited");
            UI.Tap(BranoVikLoc.InviteAllContacts);
            UI.WaitForPage<MyNetworkPage>();
            // Inviting all on the last page ends at the network page with all three emails
            // invited, in that order.
            Assert.Equal(new[] { member.Email, "friend@example.org", "pal@example.org" }, Invited());
        }
    }
}
