// Stands in for the service's server: nodes, folders, search, timelines, previews, chunked uploads and downloads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;

namespace ZalroDex.Server
{
    static class ApiNodes
    {
        const string P = "/api/1.0/";
        static readonly FileExtensionContentTypeProvider MimeTypes = new FileExtensionContentTypeProvider();
        static readonly string[] ImageKinds = { "icon", "square", "poster", "original" };

        internal static void Map(WebApplication app, Store s)
        {
            app.MapGet(P + "nodes/{id}", (HttpContext ctx, string id) =>
            {
                lock (s)
                {
                    Node n = Visible(s, ctx, id, out IResult error);
                    return n == null ? error : Results.Json(s.NodeView(n, Api.Host(ctx), true));
                }
            });

            app.MapGet(P + "nodes/{id}/previews", (HttpContext ctx, string id) =>
            {
                lock (s)
                {
                    Node n = Visible(s, ctx, id, out IResult error);
                    if (n == null) return error;
                    string kind = Store.PreviewKind(n), url = "//" + Api.Host(ctx) + "/files/" + n.Id + "?k=";
                    if (kind == null) return Api.Err(404, "Preview::notFound", "no preview for this file");
                    // The file itself is the preview: same bytes, so the sizes are exact.
                    object preview = kind == "image" ? new { type = kind, image = url, imageByteSize = n.Size, icon = "//" + Api.Host(ctx) + "/files/" + n.Id + "/icon?", images = new[] { new { url, mimeType = n.Mime, byteSize = n.Size } } }
                        : kind == "pdf" ? new { type = kind, pdf = url, pdfByteSize = n.Size }
                        : new { type = kind, streams = new[] { new { mimeType = n.Mime, size = "original", byteSize = n.Size, url } } };
                    return Results.Json(new { url, preview, meta = (object)null, authorized = true });
                }
            });

            app.MapGet(P + "nodes", (HttpContext ctx) =>
            {
                string text = Api.Query(ctx, "search")?.Trim();
                bool mine = Api.Query(ctx, "mine") == "true";
                lock (s)
                {
                    User me = Api.Me(ctx);
                    List<object> results = string.IsNullOrEmpty(text) ? new List<object>()
                        : (mine ? new List<User> { me } : s.Visible(me)).SelectMany(u => u.Root.Descendants())
                            .Where(n => n.Name.Contains(text, StringComparison.OrdinalIgnoreCase)).OrderByDescending(n => n.Updated).Take(100)
                            .Select(n => s.NodeView(n, Api.Host(ctx), false)).ToList();
                    return Results.Json(new { results, from = 0, count = results.Count });
                }
            });

            app.MapPost(P + "nodes", async (HttpContext ctx) =>
            {
                JsonNode b = await Api.Body(ctx);
                string name = Api.Str(b, "name")?.Trim(), type = Api.Str(b, "type");
                lock (s)
                {
                    Node parent = s.NodeById(Api.Str(b, "parentId"));
                    if (parent == null || parent.Type != "folder") return Api.Err(404, "Node::notFound", "no such folder");
                    if (parent.OwnerId != Api.Me(ctx).Id) return Api.Err(403, "Node::forbidden", "not your folder");
                    // No stored file has this fid: the bytes must be sent, to the URL given with the 404.
                    if (type == "file") return Results.Json(new { uploadUrl = "//" + Api.Host(ctx) + "/upload?parent=" + parent.Id + "&k=" }, statusCode: 404);
                    if (type != "folder") return Api.Err(400, "Node::invalidType", "type must be folder or file");
                    if (!ValidName(name)) return Api.Err(400, "Node::invalidName", "invalid name");
                    return Results.Json(new { data = s.NodeView(s.Folder(parent, name), Api.Host(ctx), true) });
                }
            });

            app.MapGet(P + "timelines", (HttpContext ctx) =>
            {
                string owner = Api.Query(ctx, "owner"), host = Api.Host(ctx);
                lock (s)
                {
                    List<User> owners = s.Visible(Api.Me(ctx)).Where(u => owner == null || u.Id.ToString() == owner).ToList();
                    if (owners.Count == 0) return Api.Err(404, "Timeline::notFound", "no timeline for this user");
                    var entries = owners.Select(u => u.Root.Descendants().Where(n => n.Type == "file").OrderByDescending(n => n.Updated).Take(50).ToList())
                        .Where(f => f.Count > 0)
                        .Select(f => new { ownerId = f[0].OwnerId, start = f[0].Updated, end = f[^1].Updated, nbFiles = f.Count, nbFolders = 0, nodes = f.Select(n => s.NodeView(n, host, false)).ToList() })
                        .OrderByDescending(e => e.start).ToList();
                    return Results.Json(new { entries, from = entries.Count == 0 ? 0 : entries.Min(e => e.end), to = entries.Count == 0 ? 0 : entries.Max(e => e.start) });
                }
            });

            app.MapPost("/upload", async (HttpContext ctx) =>
            {
                MemoryStream body = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(body);
                lock (s) return Chunk(s, ctx, body.ToArray());
            });

            app.MapMethods("/files/{id}/{kind?}", new[] { "GET", "HEAD" }, (HttpContext ctx, string id, string kind) =>
            {
                string path, mime, name;
                lock (s)
                {
                    User me = s.UserByToken(Api.Query(ctx, "access_token"));
                    if (me == null) return Api.Err(401, "Auth::invalidToken", "missing or expired access token");
                    Node n = s.NodeById(id);
                    if (n == null || n.Type != "file" || (kind != null && (Store.PreviewKind(n) != "image" || !ImageKinds.Contains(kind)))) return Api.Err(404, "Node::notFound", "no such file");
                    if (!s.CanSee(me, n.OwnerId)) return Api.Err(403, "Node::forbidden", "not shared with you");
                    // Icons carry only the token; everything else also the owner's user key.
                    string key = Api.Query(ctx, "k");
                    if (kind != "icon" && (key == null || key != s.UserById(n.OwnerId).UserKey)) return Api.Err(403, "file::forbidden", "wrong user key");
                    (path, mime, name) = (n.FilePath, n.Mime, n.Name);
                }
                return Results.File(path, mime, Api.Query(ctx, "asDownload") == "1" ? name : null, enableRangeProcessing: true);
            });
        }

        static Node Visible(Store s, HttpContext ctx, string id, out IResult error)
        {
            Node n = s.NodeById(id);
            error = n == null ? Api.Err(404, "Node::notFound", "no such node") : !s.CanSee(Api.Me(ctx), n.OwnerId) ? Api.Err(403, "Node::forbidden", "not shared with you") : null;
            return error == null ? n : null;
        }

        static bool ValidName(string name) => !string.IsNullOrEmpty(name) && name.Length <= 255 && name.IndexOfAny(new[] { '/', '\\' }) < 0 && name != "." && name != "..";

        static string[] Parts(string path) => (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Where(ValidName).ToArray();

        /// <summary>
        /// One chunk (Content-Range "bytes S-E/TOTAL", Session-Id); replies "0-N/TOTAL" (N = next offset) until the last one,
        /// which stores the file under parent/b/p and replies [node]. Anything else makes the client restart at 0.
        /// </summary>
        static IResult Chunk(Store s, HttpContext ctx, byte[] data)
        {
            User me = s.UserByToken(Api.Query(ctx, "access_token"));
            if (me == null) return Api.Err(401, "Auth::invalidToken", "missing or expired access token");
            string key = Api.Query(ctx, "k"), sid = ctx.Request.Headers["Session-Id"];
            if (key == null || (me.UserKey != null && me.UserKey != key)) return Api.Err(403, "file::forbidden", "wrong user key");
            Match m = Regex.Match(ctx.Request.Headers["Content-Range"].ToString(), @"^bytes (\d+)-(\d+)/(\d+)$");
            if (string.IsNullOrEmpty(sid) || !m.Success) return Api.Err(400, "Upload::invalid", "Content-Range and Session-Id expected");
            long start = long.Parse(m.Groups[1].Value), end = long.Parse(m.Groups[2].Value), total = long.Parse(m.Groups[3].Value);
            if (end < start || end >= total || data.Length != end - start + 1) return Api.Err(400, "Upload::invalidRange", "the body does not match Content-Range");
            string session = me.Id + "/" + sid;
            s.Uploads.TryGetValue(session, out Upload up);
            if (start == 0)
            {
                Node parent = Api.Query(ctx, "parent") == null ? me.Root : s.NodeById(Api.Query(ctx, "parent"));
                if (parent == null || parent.OwnerId != me.Id || parent.Type != "folder") return Api.Err(403, "file::forbidden", "not your folder");
                if (me.Root.Size + total > ((long)s.OfferOf(me).storage << 30)) return Api.Err(403, "Limit::maxStorage", "storage limit reached");
                if (up != null) File.Delete(up.Temp);
                Match f = Regex.Match(ctx.Request.Headers["Content-Disposition"].ToString(), "filename=\"([^\"]*)\"");
                string name = f.Success ? Path.GetFileName(Uri.UnescapeDataString(f.Groups[1].Value).Replace('\\', '/')) : null;
                if (!ValidName(name)) name = "upload-" + sid;
                string mime = ctx.Request.ContentType?.Split(';')[0].Trim().ToLowerInvariant();
                if (string.IsNullOrEmpty(mime) || mime == "application/octet-stream") mime = MimeTypes.TryGetContentType(name, out string t) ? t : "application/octet-stream";
                Match d = Regex.Match(Api.Query(ctx, "mdate") ?? "", @"^\d+");
                up = s.Uploads[session] = new Upload
                {
                    Temp = Path.Combine(s.UploadsDir, me.Id + "-" + Store.RandomId(9)), Total = total, ParentId = parent.Id, Name = name, Mime = mime,
                    Folder = Api.Query(ctx, "b"), SubPath = Api.Query(ctx, "p"), Override = Api.Query(ctx, "mergePolicy") == "override",
                    MDate = d.Success && int.TryParse(d.Value, out int md) ? md : 0,
                };
                me.UserKey ??= key;
            }
            else if (up == null || up.Total != total) return Api.Err(409, "Upload::unknownSession", "no such upload session, start again at 0");
            else if (start != up.Received) return Results.Text("0-" + up.Received + "/" + total);
            using (FileStream file = new FileStream(up.Temp, FileMode.OpenOrCreate, FileAccess.Write))
            {
                file.Position = start;
                file.Write(data);
            }
            up.Received = end + 1;
            if (up.Received < total) return Results.Text("0-" + up.Received + "/" + total);
            s.Uploads.Remove(session);
            return Results.Json(new[] { s.NodeView(Finish(s, me, up), Api.Host(ctx), false) });
        }

        static Node Finish(Store s, User me, Upload up)
        {
            Node folder = s.NodeById(up.ParentId) ?? me.Root;
            string[] backup = Parts(up.Folder);
            foreach (string part in backup) folder = s.Folder(folder, part);
            if (backup.Length > 0) me.AutoSaveFolderId = folder.Id;
            foreach (string part in Parts(up.SubPath)) folder = s.Folder(folder, part);
            Node n = (up.Override ? folder.Children.FirstOrDefault(c => c.Type == "file" && c.Name == up.Name) : null) ?? s.AddNode(folder, up.Name, "file");
            n.Mime = up.Mime;
            n.Length = up.Total;
            n.Created = up.MDate > 0 ? up.MDate : Store.Now;
            n.FilePath = Path.Combine(s.FilesDir, n.Id);
            File.Move(up.Temp, n.FilePath, true);
            Store.Touch(n);
            return n;
        }
    }
}
