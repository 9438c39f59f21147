// Stands in for the service's server: its state (accounts, relations, nodes, orders, recorded mails and logs) and JSON views.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ZalroDex.Server
{
    public class User
    {
        public int Id { get; internal set; }
        public string Login { get; internal set; }
        public string Email { get; internal set; }
        public string Password { get; internal set; }
        public string Salt { get; internal set; }
        public string Clue { get; internal set; }
        public string PublicKey { get; internal set; }
        public string PrivateKey { get; internal set; }
        public string AesIv { get; internal set; }
        public string AesSalt { get; internal set; }
        public string NodeKey { get; internal set; }
        /// <summary>The plain user key, learnt from the user's first upload; downloads must present it.</summary>
        public string UserKey { get; internal set; }
        public int Created { get; internal set; }
        public int LastSeen { get; internal set; }
        public int OfferId { get; internal set; } = 1;
        public int? OrderId { get; internal set; }
        public string AutoSaveFolderId { get; internal set; }
        public Node Root { get; internal set; }
    }

    public class Node
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public string Type { get; internal set; }
        public string Mime { get; internal set; }
        public int OwnerId { get; internal set; }
        public int Created { get; internal set; }
        public int Updated { get; internal set; }
        public Node Parent { get; internal set; }
        public List<Node> Children { get; } = new List<Node>();
        /// <summary>Where a file's bytes are kept (data folder/files/id).</summary>
        public string FilePath { get; internal set; }
        internal long Length;
        public long Size => Type == "file" ? Length : Children.Sum(c => c.Size);
        public int FileCount => Type == "file" ? 1 : Children.Sum(c => c.FileCount);
        public IEnumerable<Node> Descendants() => Children.SelectMany(c => new[] { c }.Concat(c.Descendants()));
    }

    /// <summary>One direction of a relation: Key is From's user key encrypted for To.</summary>
    public record Relation(int From, int To, string Type, string Key, int Date);
    public record HintMail(string To, string Login, string Clue, int Date);
    public record EmailInvite(int FromUserId, string Email, string Key, string Subject, string Message, string Lang, int Date);
    public record Report(int From, int To, string Type, int Date);
    public record DistantLog(string Uid, string Line, int Date);
    public record Offer(int id, string state, string duration, int storage, string billing, int amount, string currency, bool isApple);
    public record Order(int id, int userId, int offerId, int creationDate, int startDate, int paidUntil, string state, string paymentProviderState, string currency, double amount);

    public class Store
    {
        public const string LoginSalt = "LOGIN_SALT_PLACEHOLDER";
        public const string ServiceLogin = "mobileNoLog", ServicePassword = "YOUR_SERVICE_PASSWORD";
        public const int BotId = 1, ServiceId = 2, MaxContacts = 1000, MaxPending = 100, TokenDays = 30;
        internal static readonly Offer[] Offers =
        {
            new Offer(1, "ACTIVE", "UNLIMITED", 1, "FREE", 0, "EUR", false),
            new Offer(2, "ACTIVE", "MONTH", 100, "MONTHLY", 199, "EUR", false),
            new Offer(3, "ACTIVE", "MONTH", 1024, "MONTHLY", 999, "EUR", false),
            new Offer(4, "ACTIVE", "MONTH", 2048, "MONTHLY", 1799, "EUR", false),
            new Offer(5, "ACTIVE", "MONTH", 10240, "MONTHLY", 7999, "EUR", false),
        };
        internal const int AndroidOfferId = 3;

        readonly Dictionary<int, User> users = new Dictionary<int, User>();
        readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();
        readonly Dictionary<(int, int), Relation> rels = new Dictionary<(int, int), Relation>();
        readonly Dictionary<string, (int User, DateTime Until)> tokens = new Dictionary<string, (int, DateTime)>();
        readonly List<HintMail> hints = new List<HintMail>();
        readonly List<EmailInvite> emailInvites = new List<EmailInvite>();
        readonly List<Report> reports = new List<Report>();
        readonly List<DistantLog> logs = new List<DistantLog>();
        readonly List<Order> orders = new List<Order>();
        internal readonly Dictionary<string, Upload> Uploads = new Dictionary<string, Upload>();
        int nextUser = 100, nextOrder = 1;

        public string DataDir { get; }
        internal string FilesDir => Path.Combine(DataDir, "files");
        internal string UploadsDir => Path.Combine(DataDir, "uploads");
        internal static int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>Starts empty but for the bot and the anonymous service account; file bytes left by an earlier run are dropped.</summary>
        public Store(string dataDir)
        {
            DataDir = Path.GetFullPath(dataDir);
            foreach (string d in new[] { FilesDir, UploadsDir })
            {
                if (Directory.Exists(d)) Directory.Delete(d, true);
                Directory.CreateDirectory(d);
            }
            AddUser(BotId, "zalrobot", "zalrobot@files.example");
            User service = AddUser(ServiceId, ServiceLogin, "mobile@files.example");
            service.Password = Hash(ServicePassword, ServiceLogin + LoginSalt);
        }

        // ---- read-only views for tests (and the billing side) ----
        public User UserByLogin(string login) { lock (this) return users.Values.FirstOrDefault(u => string.Equals(u.Login, login, StringComparison.OrdinalIgnoreCase)); }
        public IReadOnlyList<HintMail> HintMails { get { lock (this) return hints.ToList(); } }
        public IReadOnlyList<EmailInvite> EmailInvites { get { lock (this) return emailInvites.ToList(); } }
        public IReadOnlyList<Report> Reports { get { lock (this) return reports.ToList(); } }
        public IReadOnlyList<DistantLog> DistantLogs { get { lock (this) return logs.ToList(); } }
        public IReadOnlyList<Relation> Relations { get { lock (this) return rels.Values.ToList(); } }

        /// <summary>Path of names under the user's root, "/"-separated ("" is the root); null when absent.</summary>
        public Node NodeByPath(string login, string path)
        {
            lock (this)
            {
                Node n = UserByLogin(login)?.Root;
                foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
                {
                    n = n?.Children.FirstOrDefault(c => c.Name == part);
                }
                return n;
            }
        }

        /// <summary>The billing side records a paid subscription (the app itself never pays here).</summary>
        public Order AddOrder(int userId, int offerId, int paidDays = 30)
        {
            lock (this)
            {
                Offer offer = Offers.First(o => o.id == offerId);
                Order order = new Order(nextOrder++, userId, offerId, Now, Now, Now + paidDays * 86400, "SUBSCRIBED", "SUBSCRIBED", offer.currency, offer.amount / 100.0);
                orders.Add(order);
                users[userId].OrderId = order.id;
                users[userId].OfferId = offerId;
                return order;
            }
        }

        // ---- accounts and tokens ----
        internal static string Hash(string raw, string salt) =>
            Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(raw), Encoding.UTF8.GetBytes(salt), 1024, HashAlgorithmName.SHA256, 16));

        internal static string RandomId(int bytes) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(bytes)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        internal User AddUser(int id, string login, string email)
        {
            if (id == 0) id = nextUser++;
            User u = new User { Id = id, Login = login, Email = email, Created = Now, LastSeen = Now };
            u.Root = new Node { Id = id.ToString(), Name = login, Type = "folder", OwnerId = id, Created = Now, Updated = Now };
            nodes[u.Root.Id] = u.Root;
            users[id] = u;
            return u;
        }

        internal User UserById(int id) => users.TryGetValue(id, out User u) ? u : null;
        internal User UserByEmail(string email) => users.Values.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));

        /// <summary>Password grant: PBKDF2 of the raw password with the canonical login + salt literal, as stored at subscribe.</summary>
        internal string SignIn(string login, string raw)
        {
            User u = UserByLogin(login);
            if (u == null || u.Password == null || raw == null || Hash(raw, u.Login + LoginSalt) != u.Password) return null;
            string token = RandomId(30);
            tokens[token] = (u.Id, DateTime.UtcNow.AddDays(TokenDays));
            u.LastSeen = Now;
            return token;
        }

        internal User UserByToken(string token) =>
            token != null && tokens.TryGetValue(token, out var t) && t.Until > DateTime.UtcNow ? UserById(t.User) : null;

        internal Offer OfferOf(User u) => Offers.First(o => o.id == u.OfferId);
        internal List<Order> OrdersOf(int userId) => orders.Where(o => o.userId == userId).ToList();

        /// <summary>Cancelling drops the order; a user left without one is back on the free offer.</summary>
        internal void RemoveOrder(Order o)
        {
            orders.Remove(o);
            User u = users[o.userId];
            Order last = orders.LastOrDefault(x => x.userId == u.Id);
            u.OrderId = last?.id;
            u.OfferId = last?.offerId ?? 1;
        }

        internal void AddHint(HintMail h) => hints.Add(h);
        internal void AddEmailInvite(EmailInvite i) => emailInvites.Add(i);
        internal List<EmailInvite> EmailInvitesTo(string email) => emailInvites.Where(i => string.Equals(i.Email, email, StringComparison.OrdinalIgnoreCase)).ToList();
        internal void AddReport(Report r) => reports.Add(r);

        internal void AddLog(DistantLog l)
        {
            logs.Add(l);
            File.AppendAllText(Path.Combine(DataDir, "distantlogs.log"), l.Date + "\t" + l.Uid + "\t" + l.Line.Replace("\n", "\\n") + "\n");
        }

        // ---- relations ----
        internal Relation Rel(int from, int to) => rels.TryGetValue((from, to), out Relation r) ? r : null;
        internal bool Is(int from, int to, string type) => Rel(from, to)?.Type == type;
        internal void SetRel(int from, int to, string type, string key) => rels[(from, to)] = new Relation(from, to, type, key, Now);
        internal void RemoveRel(int from, int to, string type) { if (Is(from, to, type)) rels.Remove((from, to)); }
        internal List<Relation> Rels(Func<Relation, bool> f) => rels.Values.Where(f).OrderBy(r => r.Date).ToList();
        internal int ContactCount(int id) => rels.Values.Count(r => r.From == id && r.Type == "CONTACT");
        internal bool CanSee(User me, int ownerId) => me.Id == ownerId || Is(ownerId, me.Id, "CONTACT");
        internal List<User> Visible(User me) => new[] { me }.Concat(Rels(r => r.To == me.Id && r.Type == "CONTACT").Select(r => users[r.From])).ToList();

        // ---- nodes ----
        internal Node NodeById(string id) => id != null && nodes.TryGetValue(id, out Node n) ? n : null;

        internal Node AddNode(Node parent, string name, string type)
        {
            Node n = new Node { Id = "n" + RandomId(9), Name = name, Type = type, OwnerId = parent.OwnerId, Parent = parent, Created = Now, Updated = Now };
            parent.Children.Add(n);
            nodes[n.Id] = n;
            Touch(parent);
            return n;
        }

        internal Node Folder(Node parent, string name) =>
            parent.Children.FirstOrDefault(c => c.Type == "folder" && c.Name == name) ?? AddNode(parent, name, "folder");

        internal static void Touch(Node n) { for (; n != null; n = n.Parent) n.Updated = Now; }

        internal static List<string> Ancestors(Node n)
        {
            List<string> l = new List<string>();
            for (Node p = n.Parent; p != null; p = p.Parent) l.Insert(0, p.Id);
            return l;
        }

        /// <summary>What the client can open online: image, mp4 video (the only stream it plays), audio, pdf.</summary>
        internal static string PreviewKind(Node n) =>
            n.Type != "file" ? null : n.Mime.StartsWith("image/") ? "image" : n.Mime == "video/mp4" ? "video"
            : n.Mime.StartsWith("audio/") ? "audio" : n.Mime == "application/pdf" ? "pdf" : null;

        // ---- JSON views (built under the lock, fully materialised) ----
        internal object NodeView(Node n, string host, bool children)
        {
            bool file = n.Type == "file";
            string kind = PreviewKind(n), b = "//" + host + "/files/" + n.Id;
            bool img = kind == "image";
            return new
            {
                id = n.Id, name = n.Name, type = n.Type, parentId = n.Parent?.Id, ancestors = Ancestors(n), ownerId = n.OwnerId,
                size = n.Size, creationDate = n.Created, lastUpdateDate = n.Updated, nbChildren = n.Children.Count, nbFiles = file ? 0 : n.FileCount,
                nodes = file || children ? n.Children.Select(c => NodeView(c, host, false)).ToList() : null,
                mimeType = file ? n.Mime : null, fid = (string)null, fkey = (string)null,
                previewState = kind == null ? 0 : img ? 7 : 4,
                url = file ? b + "?k=" : null, icon = img ? b + "/icon?" : null,
                square = img ? b + "/square?k=" : null, poster = img ? b + "/poster?k=" : null, original = img ? b + "/original?k=" : null,
                servers = (int?[])null, uploadUrl = (string)null,
            };
        }

        internal static string Avatar(User u, string host) => "//" + host + "/avatars/" + u.Id + ".png";

        internal Dictionary<string, object> UserView(User u, string host)
        {
            int idle = Now - u.LastSeen;
            return new Dictionary<string, object>
            {
                ["id"] = u.Id, ["login"] = u.Login, ["creationDate"] = u.Created, ["lastConnectionDate"] = u.LastSeen,
                ["activity"] = u.Id == BotId || idle < 7 * 86400 ? "VERY_ACTIVE" : idle < 30 * 86400 ? "ACTIVE" : "INACTIVE",
                ["country"] = null, ["gender"] = null, ["language"] = null, ["birthDate"] = null, ["description"] = null, ["name"] = u.Login,
                ["avatarUrl"] = Avatar(u, host), ["bigAvatarUrl"] = Avatar(u, host), ["contactCount"] = ContactCount(u.Id), ["maxContact"] = MaxContacts,
                ["tags"] = new string[0], ["isSeeder"] = u.Root.FileCount > 0 ? "YES" : "NO", ["publicKey"] = u.PublicKey,
                ["node"] = NodeView(u.Root, host, true), ["isNew"] = null,
            };
        }

        /// <summary>A full BranoVikUser: the public view plus the offer (and, for the user itself, keys and account data).</summary>
        internal Dictionary<string, object> FullUserView(User u, string host, bool self)
        {
            Dictionary<string, object> d = UserView(u, host);
            d["offer"] = OfferOf(u);
            d["maxStorage"] = OfferOf(u).storage;
            d["standardMaxStorage"] = Offers[0].storage;
            if (!self) return d;
            d["nodeKey"] = u.NodeKey;
            d["rsaKeys"] = new { publicKey = u.PublicKey, privateKey = u.PrivateKey, aesIv = u.AesIv, aesSalt = u.AesSalt };
            d["salt"] = u.Salt;
            d["email"] = u.Email;
            d["nextEmail"] = null;
            d["achievements"] = 0L;
            d["externalAccounts"] = new object[0];
            d["enticedUserCount"] = emailInvites.Where(i => i.FromUserId == u.Id && UserByEmail(i.Email)?.Created >= i.Date).Select(i => i.Email.ToLowerInvariant()).Distinct().Count();
            d["adultStatus"] = 0;
            d["facebookToken"] = null;
            d["autoSaveFolderId"] = u.AutoSaveFolderId;
            d["orderId"] = u.OrderId;
            d["unlimitedUntil"] = null;
            return d;
        }

        /// <summary>A relation as listed to its holder: other is the user shown, r.Key the key the holder needs.</summary>
        internal object ContactView(Relation r, User other, string host) => new
        {
            suggestedBy = new object[0], type = r.Type, creationDate = r.Date, user = UserView(other, host),
            favorite = false, isNew = (bool?)null, key = r.Key, initiator = UserById(r.From)?.Login,
        };
    }

    /// <summary>A chunked upload in progress, per user and Session-Id.</summary>
    internal class Upload
    {
        public string Temp, Name, Mime, ParentId, Folder, SubPath;
        public long Received, Total;
        public int MDate;
        public bool Override;
    }
}
