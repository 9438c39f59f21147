/*
 * Runs one HTTP server on a loopback port and serves registered local files under opaque ids.
 * GetFileUrl stores a path and MIME type under a new GUID and builds a URL with that id. Listen
 * accepts requests on a background task and passes each one to Serve. Serve looks up the id,
 * checks the method, applies at most one byte range and streams the bytes. The file table is
 * shared between callers and request tasks and is locked on each access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

// PlayerActivity calls it as ZalroDex.MediaHttpServer, so it lives in the ZalroDex namespace.
namespace ZalroDex
{
    /// <summary>
    /// Serves local files over HTTP on localhost (GET/HEAD with byte ranges) so a cast device can
    /// fetch them. Started on first use on a free port.
    /// </summary>
    public class MediaHttpServer
    {
        private static MediaHttpServer instance;
        private static readonly object instanceLock = new object();
        /// <summary>
        /// Maps each id to a path and MIME type pair. Entries are added but never removed, so each
        /// URL stays valid while its file exists.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<string, string>> files = new Dictionary<string, KeyValuePair<string, string>>();
        private readonly HttpListener listener = new HttpListener();
        private readonly int port;

        private MediaHttpServer()
        {
            // Binding to port 0 makes the OS pick a free port. The probe is then closed so
            // HttpListener can take that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            // The accept loop runs on the thread pool, and the constructor returns without waiting
            // for it.
            Task.Run(Listen);
        }

        public static MediaHttpServer GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                    instance = new MediaHttpServer();
                return instance;
            }
        }

        /// <summary>
        /// The URL under which the file at path is served with the given MIME type.
        /// </summary>
        public string GetFileUrl(string path, string mime)
        {
            // A path that does not exist as given is tried again percent-decoded, e.g. "%20" in
            // the name becomes a space.
            if (!File.Exists(path))
                path = Uri.UnescapeDataString(path);
            // A new id is made on every call, so registering the same file twice gives two URLs.
            string id = Guid.NewGuid().ToString("N");
            lock (files)
                files[id] = new KeyValuePair<string, string>(path, mime);
            // Serve only uses the id segment; the escaped file name after it is ignored when the
            // request is looked up.
            return "http://localhost:" + port + "/" + id + "/" + Uri.EscapeDataString(Path.GetFileName(path));
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContextAsync throws once the listener stops, which ends the loop.
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                // Each request runs on its own task, so a long transfer does not block accepting
                // the next request.
                _ = Task.Run(() => Serve(ctx));
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            var response = ctx.Response;
            try
            {
                // The first path segment is the id, e.g. "/abc/name.mp4" gives "abc".
                string id = ctx.Request.Url.AbsolutePath.TrimStart('/').Split('/')[0];
                KeyValuePair<string, string> file;
                bool known;
                lock (files)
                    known = files.TryGetValue(id, out file);
                if (!known || !File.Exists(file.Key))
                {
                    response.StatusCode = 404;
                    return;
                }
                if (ctx.Request.HttpMethod != "GET" && ctx.Request.HttpMethod != "HEAD")
                {
                    response.StatusCode = 405;
                    return;
                }
                using (var stream = File.OpenRead(file.Key))
                {
                    // Without a Range header the whole file is sent, from 0 to length-1 with
                    // status 200.
                    long length = stream.Length, start = 0, end = length - 1;
                    response.ContentType = file.Value;
                    response.AddHeader("Accept-Ranges", "bytes");
                    string range = ctx.Request.Headers["Range"];
                    if (range != null)
                    {
                        if (!ParseRange(range, length, out start, out end))
                        {
                            response.StatusCode = 416;
                            response.AddHeader("Content-Range", "bytes */" + length);
                            return;
                        }
                        response.StatusCode = 206;
                        response.AddHeader("Content-Range", "bytes " + start + "-" + end + "/" + length);
                    }
                    // Example: for the range 100-199 the length sent is 100.
                    response.ContentLength64 = end - start + 1;
                    if (ctx.Request.HttpMethod == "HEAD")
                        return;
                    stream.Position = start;
                    byte[] buffer = new byte[81920];
                    long left = end - start + 1;
                    int n;
                    // Each read asks for at most the bytes left in the range, so the copy stops
                    // exactly at end. It also stops early if the file ends sooner.
                    while (left > 0 && (n = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
                    {
                        response.OutputStream.Write(buffer, 0, n);
                        left -= n;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Closing in finally sends the status set above after an early return, and closes
                // the response after an error as well.
                try { response.Close(); } catch (Exception) { }
            }
        }

        /// <summary>
        /// One range of "bytes=S-E", "bytes=S-" or "bytes=-N"; false when it is malformed or unsatisfiable.
        /// </summary>
        private static bool ParseRange(string header, long length, out long start, out long end)
        {
            start = 0;
            end = length - 1;
            // Headers listing several ranges are refused, so at most one range is ever served.
            if (!header.StartsWith("bytes=") || header.Contains(","))
                return false;
            string[] parts = header.Substring(6).Split('-');
            if (parts.Length != 2)
                return false;
            if (parts[0] == "")
            {
                // A request for the last N bytes: with length 1000 and N 300, start becomes 700
                // and end stays 999. An N larger than the file starts at 0.
                if (!long.TryParse(parts[1], out long suffix) || suffix <= 0)
                    return false;
                start = Math.Max(0, length - suffix);
            }
            else
            {
                if (!long.TryParse(parts[0], out start))
                    return false;
                // An open end, as in "bytes=500-", keeps end at length-1.
                if (parts[1] != "" && (!long.TryParse(parts[1], out end) || end < start))
                    return false;
                // An end past the file is clamped, e.g. 0-5000 on a 1000-byte file becomes 0-999.
                end = Math.Min(end, length - 1);
            }
            // A start at or past the file's end, e.g. 1000 for a length of 1000, cannot be
            // satisfied and gives false.
            return start < length;
        }
    }
}
