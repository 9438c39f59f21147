// Stands in for the service's server: sign-in, accounts, look-ups, contacts/invites/blocks/reports, e-mail invites, hints,
// facebook, distant logs, offers and orders, avatars.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ZalroDex.Server
{
    static class ApiUsers
    {
        const string P = "/api/1.0/";
        static readonly Regex LoginRule = new Regex(@"^[0-9A-Za-z\u00C0-\u017F._-]{6,16}$");

        static IResult NotFound(string what = "User") => Api.Err(404, what + "::notFound", "no such " + what.ToLowerInvariant());
        static IResult Forbidden() => Api.Err(403, "User::forbidden", "not allowed for this account");

        internal static void Map(WebApplication app, Store s)
        {
            app.MapPost("/oauth/token", async (HttpContext ctx) =>
            {
                if (!ctx.Request.Headers.Authorization.ToString().StartsWith("Basic ")) return Results.Json(new { error = "invalid_client" }, statusCode: 401);
                IFormCollection f = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;
                if (f["grant_type"] != "password") return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
                lock (s)
                {
                    string token = s.SignIn(f["username"], f["password"]);
                    return token == null ? Results.Json(new { error = "invalid_grant", error_description = "wrong login or password" }, statusCode: 400)
                        : Results.Json(new { access_token = token, token_type = "bearer", expires_in = Store.TokenDays * 86400, scope = (string)f["scope"] });
                }
            });

            app.MapGet(P + "me", (HttpContext ctx) => { lock (s) return Results.Json(s.FullUserView(Api.Me(ctx), Api.Host(ctx), true)); });

            app.MapGet(P + "userexists", (HttpContext ctx) =>
            {
                lock (s)
                {
                    (int status, object body) = Exists(s, Api.Query(ctx, "login"), Api.Query(ctx, "email"), Api.Host(ctx));
                    return Results.Json(body, statusCode: status);
                }
            });

            app.MapPost(P + "batch", async (HttpContext ctx) =>
            {
                JsonNode b = await Api.Body(ctx);
                JsonArray requests = Api.Arr(b, "requests");
                if (requests == null || requests.Count > 250) return Api.Err(400, "Batch::invalid", "1 to 250 requests expected");
                JsonNode d = b["default"];
                lock (s)
                {
                    List<object> answers = new List<object>();
                    foreach (JsonNode r in requests)
                    {
                        string method = Api.Str(r, "method") ?? Api.Str(d, "method"), path = Api.Str(r, "path") ?? Api.Str(d, "path");
                        string Q(string k) => Api.Str((r as JsonObject)?["query"], k) ?? Api.Str((d as JsonObject)?["query"], k);
                        if (string.Equals(method, "GET", StringComparison.OrdinalIgnoreCase) && path?.Trim('/') == "userexists")
                        {
                            (int status, object body) = Exists(s, Q("login"), Q("email"), Api.Host(ctx));
                            answers.Add(new { status, response = body });
                        }
                        else answers.Add(new { status = 404, response = (object)new { scope = "Batch::unknownRequest", errorStr = "only GET userexists can be batched" } });
                    }
                    return Results.Json(answers);
                }
            });

            app.MapPost(P + "subscribe", async (HttpContext ctx) =>
            {
                JsonNode b = await Api.Body(ctx);
                JsonNode keys = (b as JsonObject)?["rsaKeys"], dek = (keys as JsonObject)?["dekInfo"];
                string login = Api.Str(b, "login"), email = Api.Str(b, "email")?.Trim();
                string[] required = { Api.Str(b, "password"), Api.Str(b, "salt"), Api.Str(b, "nodeKey"), Api.Str(keys, "publicKey"), Api.Str(keys, "privateKey"), Api.Str(dek, "iv"), Api.Str(dek, "salt") };
                if (login == null || !LoginRule.IsMatch(login)) return Api.Err(400, "Subscribe::invalidLogin", "6 to 16 letters, digits, '.', '_' or '-'");
                if (email == null || !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return Api.Err(400, "Subscribe::invalidEmail", "invalid e-mail address");
                if (required.Any(string.IsNullOrEmpty)) return Api.Err(400, "Subscribe::invalidKeys", "password, salt, nodeKey and rsaKeys are required");
                lock (s)
                {
                    if (s.UserByLogin(login) != null) return Api.Err(409, "Subscribe::loginExists", "login already taken");
                    if (s.UserByEmail(email) != null) return Api.Err(409, "Subscribe::emailExists", "e-mail already used");
                    User u = s.AddUser(0, login, email);
                    (u.Password, u.Salt, u.NodeKey, u.PublicKey, u.PrivateKey, u.AesIv, u.AesSalt) = (required[0], required[1], required[2], required[3], required[4], required[5], required[6]);
                    u.Clue = Api.Str(b, "clue");
                    // E-mail invites waiting for this address become invites, the inviter's key sealed for the newcomer.
                    foreach (EmailInvite i in s.EmailInvitesTo(email))
                    {
                        string key = Seal(i.Key, u.PublicKey);
                        if (key != null && s.UserById(i.FromUserId) != null) s.SetRel(i.FromUserId, u.Id, "INVITE", key);
                    }
                    return Results.Json(s.FullUserView(u, Api.Host(ctx), true));
                }
            });

            app.MapGet(P + "users/{id:int}", (HttpContext ctx, int id) =>
            {
                lock (s)
                {
                    User u = s.UserById(id);
                    return u == null ? NotFound() : Results.Json(s.FullUserView(u, Api.Host(ctx), u == Api.Me(ctx)));
                }
            });

            app.MapPut(P + "users/{id:int}", async (HttpContext ctx, int id) =>
            {
                string type = Api.Str(await Api.Body(ctx), "type");
                lock (s)
                {
                    if (s.UserById(id) == null) return NotFound();
                    if (type == null || id == Api.Me(ctx).Id) return Api.Err(400, "Report::invalid", "a report names a type and another user");
                    s.AddReport(new Report(Api.Me(ctx).Id, id, type, Store.Now));
                    return Api.Done();
                }
            });

            app.MapGet(P + "users", (HttpContext ctx) =>
            {
                string login = Api.Query(ctx, "login"), email = Api.Query(ctx, "email");
                lock (s)
                {
                    User u = login != null ? s.UserByLogin(login) : email != null ? s.UserByEmail(email) : null;
                    return u == null ? NotFound() : Results.Json(s.UserView(u, Api.Host(ctx)));
                }
            });

            app.MapGet(P + "users/{id:int}/users", (HttpContext ctx, int id) =>
            {
                string type = Api.Query(ctx, "type")?.ToUpperInvariant(), way = Api.Query(ctx, "way") ?? "in", host = Api.Host(ctx);
                lock (s)
                {
                    if (id != Api.Me(ctx).Id) return Forbidden();
                    // Each entry shows the other user with the key the caller needs (the other's key sealed for the caller).
                    List<Relation> list = type == "CONTACT" ? s.Rels(r => r.To == id && r.Type == type)
                        : type == "INVITE" && way == "out" ? s.Rels(r => r.From == id && r.Type == type)
                        : type == "INVITE" ? s.Rels(r => r.To == id && r.Type == type)
                        : type == "BLOCK" ? s.Rels(r => r.From == id && r.Type == type) : null;
                    if (list == null) return Api.Err(400, "Relation::invalidType", "type must be CONTACT, INVITE or BLOCK");
                    return Results.Json(list.Select(r => s.ContactView(r, s.UserById(r.From == id ? r.To : r.From), host)).ToList());
                }
            });

            app.MapPost(P + "users/{from:int}/users/{to:int}", async (HttpContext ctx, int from, int to) =>
            {
                JsonNode b = await Api.Body(ctx);
                string type = Api.Str(b, "type")?.ToUpperInvariant(), key = Api.Str(b, "key") ?? "", host = Api.Host(ctx);
                lock (s)
                {
                    User me = Api.Me(ctx), other = s.UserById(to);
                    if (from != me.Id) return Forbidden();
                    if (other == null) return NotFound();
                    if (to == from) return Api.Err(400, "Invitation::self", "not with oneself");
                    switch (type)
                    {
                        case "INVITE":
                            return Invite(s, me, other, key, host);
                        case "CONTACT":
                            if (!s.Is(to, from, "INVITE")) return Api.Err(423, "Invitation::notFound", "no pending invitation from this user");
                            if (s.ContactCount(from) >= Store.MaxContacts) return Api.Err(403, "Contact::maxContacts", "too many contacts");
                            if (s.ContactCount(to) >= Store.MaxContacts) return Api.Err(403, "Contact::otherMaxContacts", "the other user has too many contacts");
                            return Connect(s, me, other, key, host);
                        case "BLOCK":
                            foreach ((int x, int y) in new[] { (from, to), (to, from) })
                            {
                                s.RemoveRel(x, y, "CONTACT");
                                s.RemoveRel(x, y, "INVITE");
                            }
                            s.SetRel(from, to, "BLOCK", null);
                            return Results.Json(s.ContactView(s.Rel(from, to), other, host));
                        default:
                            return Api.Err(400, "Relation::invalidType", "type must be INVITE, CONTACT or BLOCK");
                    }
                }
            });

            app.MapDelete(P + "users/{a:int}/users/{b:int}", (HttpContext ctx, int a, int b) =>
            {
                string type = Api.Query(ctx, "type")?.ToUpperInvariant();
                lock (s)
                {
                    int me = Api.Me(ctx).Id;
                    if (me != a && me != b) return Forbidden();
                    if (type == "BLOCK") s.RemoveRel(me, me == a ? b : a, type);
                    else if (type == "INVITE" || type == "CONTACT")
                    {
                        s.RemoveRel(a, b, type);
                        s.RemoveRel(b, a, type);
                    }
                    else return Api.Err(400, "Relation::invalidType", "type must be CONTACT, INVITE or BLOCK");
                    return Api.Done();
                }
            });

            app.MapPost(P + "users/{id:int}/invites", async (HttpContext ctx, int id) =>
            {
                JsonNode b = await Api.Body(ctx);
                JsonArray emails = Api.Arr(b, "emails");
                if (emails == null) return Api.Err(400, "Invite::invalid", "emails expected");
                lock (s)
                {
                    if (id != Api.Me(ctx).Id) return Forbidden();
                    foreach (JsonNode e in emails)
                    {
                        string email = Api.Str(e, "email")?.Trim();
                        if (email != null && email.Contains('@'))
                            s.AddEmailInvite(new EmailInvite(id, email, Api.Str(e, "key"), Api.Str(b, "subject"), Api.Str(b, "message"), Api.Str(b, "lang"), Store.Now));
                    }
                    return Api.Done();
                }
            });

            app.MapPost(P + "sendclue", async (HttpContext ctx) =>
            {
                string text = Api.Str(await Api.Body(ctx), "message")?.Trim();
                lock (s)
                {
                    User u = text == null ? null : s.UserByLogin(text) ?? s.UserByEmail(text);
                    if (u == null || u.Email == null) return NotFound();
                    s.AddHint(new HintMail(u.Email, u.Login, u.Clue, Store.Now));
                    return Api.Done();
                }
            });

            // Facebook tokens can only be checked with Facebook, which this machine cannot reach.
            foreach (string fb in new[] { "facebook", "facebookmessage" })
            {
                app.MapPost(P + fb, () => Api.Err(401, "Facebook::invalidToken", "Facebook cannot be reached from this server"));
            }

            app.MapGet(P + "distantlogs", (HttpContext ctx) =>
            {
                string line = Api.Query(ctx, "line");
                if (line == null) return Api.Err(400, "Log::invalid", "line expected");
                lock (s) s.AddLog(new DistantLog(Api.Query(ctx, "uid") ?? "", line, Store.Now));
                return Api.Done();
            });

            app.MapGet(P + "offers", () => Results.Json(Store.Offers));
            app.MapGet(P + "androidoffer", () => Results.Json(Store.Offers.First(o => o.id == Store.AndroidOfferId)));
            app.MapGet(P + "orders", (HttpContext ctx) => { lock (s) return Results.Json(s.OrdersOf(Api.Me(ctx).Id).Select(OrderView).ToList()); });
            app.MapGet(P + "orders/{id:int}", (HttpContext ctx, int id) =>
            {
                lock (s)
                {
                    Order o = s.OrdersOf(Api.Me(ctx).Id).FirstOrDefault(x => x.id == id);
                    return o == null ? NotFound("Order") : Results.Json(OrderView(o));
                }
            });
            app.MapDelete(P + "orders/{id:int}", (HttpContext ctx, int id) =>
            {
                lock (s)
                {
                    Order o = s.OrdersOf(Api.Me(ctx).Id).FirstOrDefault(x => x.id == id);
                    if (o == null) return NotFound("Order");
                    s.RemoveOrder(o);
                    return Api.Done();
                }
            });

            app.MapGet("/avatars/{id:int}.png", (int id) =>
            {
                lock (s) if (s.UserById(id) == null) return NotFound();
                return Results.Bytes(Avatar(id), "image/png");
            });
        }

        static (int, object) Exists(Store s, string login, string email, string host)
        {
            User u = login != null ? s.UserByLogin(login) : email != null ? s.UserByEmail(email) : null;
            if (u == null) return (404, new { scope = "User::notFound", errorStr = "no such user" });
            return (200, new { id = u.Id, exists = true, login = u.Login, avatar = Store.Avatar(u, host), icon = Store.Avatar(u, host) });
        }

        static IResult Invite(Store s, User me, User other, string key, string host)
        {
            if (s.Is(me.Id, other.Id, "BLOCK") || s.Is(other.Id, me.Id, "BLOCK")) return Api.Err(403, "Invitation::blocked", "blocked");
            if (s.Is(me.Id, other.Id, "CONTACT")) return Api.Err(409, "Invitation::alreadyContact", "already a contact");
            if (s.Is(me.Id, other.Id, "INVITE")) return Api.Err(409, "Invitation::alreadyInvited", "already invited");
            if (s.ContactCount(me.Id) >= Store.MaxContacts) return Api.Err(403, "Invitation::maxContacts", "too many contacts");
            if (other.Id != Store.BotId && s.ContactCount(other.Id) >= Store.MaxContacts) return Api.Err(403, "Invitation::otherMaxContacts", "the other user has too many contacts");
            // The bot accepts at once, and so does a crossing invite.
            if (other.Id == Store.BotId || s.Is(other.Id, me.Id, "INVITE")) return Connect(s, me, other, key, host);
            if (s.Rels(r => r.From == me.Id && r.Type == "INVITE").Count >= Store.MaxPending) return Api.Err(403, "Invitation::maxSent", "too many pending invitations");
            if (s.Rels(r => r.To == other.Id && r.Type == "INVITE").Count >= Store.MaxPending) return Api.Err(403, "Invitation::maxReceived", "the other user has too many invitations");
            s.SetRel(me.Id, other.Id, "INVITE", key);
            return Results.Json(s.ContactView(s.Rel(me.Id, other.Id), other, host));
        }

        /// <summary>Both become contacts: me's key for other as posted, other's key for me from its invite ("" from the bot).</summary>
        static IResult Connect(Store s, User me, User other, string key, string host)
        {
            string back = s.Is(other.Id, me.Id, "INVITE") ? s.Rel(other.Id, me.Id).Key : "";
            s.SetRel(me.Id, other.Id, "CONTACT", key);
            s.SetRel(other.Id, me.Id, "CONTACT", back);
            return Results.Json(s.ContactView(s.Rel(other.Id, me.Id), other, host));
        }

        /// <summary>RSA PKCS#1 v1.5 of the text with a base64 DER public key, as the client seals keys; null when impossible.</summary>
        static string Seal(string text, string publicKey)
        {
            if (string.IsNullOrEmpty(text)) return null;
            try
            {
                using RSA rsa = RSA.Create();
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), RSAEncryptionPadding.Pkcs1));
            }
            catch (Exception)
            {
                return null;
            }
        }

        static object OrderView(Order o) => new { o.id, o.creationDate, o.startDate, o.currency, o.paidUntil, o.state, o.paymentProviderState, o.offerId, o.amount };

        /// <summary>A 96x96 PNG: a light disc on a colour picked from the user id.</summary>
        static byte[] Avatar(int id)
        {
            const int n = 96;
            uint c = (uint)id * 2654435761u;
            byte[] raw = new byte[n * (n * 3 + 1)];
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    bool disc = (x - n / 2) * (x - n / 2) + (y - n / 3) * (y - n / 3) < n * n / 25 || (x - n / 2) * (x - n / 2) + (y - n) * (y - n) < n * n / 6;
                    for (int k = 0; k < 3; k++) raw[y * (n * 3 + 1) + 1 + x * 3 + k] = disc ? (byte)235 : (byte)(60 + ((c >> (8 * k)) & 0x7F));
                }
            }
            MemoryStream z = new MemoryStream(), png = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            PngChunk(png, "IHDR", new byte[] { 0, 0, 0, n, 0, 0, 0, n, 8, 2, 0, 0, 0 });
            PngChunk(png, "IDAT", z.ToArray());
            PngChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void PngChunk(Stream s, string type, byte[] data)
        {
            byte[] b = new byte[data.Length + 12];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(b, data.Length);
            Encoding.ASCII.GetBytes(type).CopyTo(b, 4);
            data.CopyTo(b, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < b.Length - 4; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(b.Length - 4), ~crc);
            s.Write(b);
        }
    }
}
