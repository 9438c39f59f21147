// Stands in for the service's server: hosting (Kestrel, HTTPS on 127.0.0.1), bearer authentication and shared HTTP helpers.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ZalroDex.Server
{
    public static class Program
    {
        /// <summary>Listen URL from --urls or ASPNETCORE_URLS, data folder from ZALRODEX_SERVER_DATA.</summary>
        public static void Main(string[] args)
        {
            string url = Environment.GetEnvironmentVariable("ASPNETCORE_URLS");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length) url = args[i + 1];
                else if (args[i].StartsWith("--urls=")) url = args[i].Substring(7);
            }
            string data = Environment.GetEnvironmentVariable("ZALRODEX_SERVER_DATA");
            if (string.IsNullOrEmpty(data)) data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".zalrodex", "server");
            WebApplication app = ServerHost.Start(string.IsNullOrEmpty(url) ? "https://localhost:47443" : url.Split(';')[0], data);
            Console.WriteLine("ZalroDex server on " + string.Join(", ", app.Urls) + ", data in " + data);
            app.WaitForShutdown();
        }
    }

    public static class ServerHost
    {
        /// <summary>The state of the server started last.</summary>
        public static Store Store { get; private set; }

        /// <summary>Binds 127.0.0.1 on the URL's port (https with localhost.crt/.key next to the assembly) and returns once listening.</summary>
        public static WebApplication Start(string url, string dataDir)
        {
            Uri uri = new Uri(url.Replace("://*", "://localhost").Replace("://+", "://localhost"));
            string dir = AppContext.BaseDirectory;
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = dir, Args = new[] { "--urls=" } });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            X509Certificate2 cert = null;
            if (uri.Scheme == "https")
            {
                using X509Certificate2 pem = X509Certificate2.CreateFromPemFile(Path.Combine(dir, "localhost.crt"), Path.Combine(dir, "localhost.key"));
                cert = X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
            }
            builder.WebHost.ConfigureKestrel(k =>
            {
                k.Limits.MaxRequestLineSize = 256 * 1024; // distantlogs carries whole stack traces in its query
                k.Listen(IPAddress.Loopback, uri.Port, l => { if (cert != null) l.UseHttps(cert); });
            });
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            Store store = new Store(dataDir);
            builder.Services.AddSingleton(store);
            WebApplication app = builder.Build();
            app.Use(async (ctx, next) =>
            {
                string path = ctx.Request.Path.Value ?? "";
                if (path.StartsWith("/api/1.0/", StringComparison.OrdinalIgnoreCase) && !path.Equals("/api/1.0/distantlogs", StringComparison.OrdinalIgnoreCase))
                {
                    string auth = ctx.Request.Headers.Authorization.ToString();
                    User me;
                    lock (store) me = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? store.UserByToken(auth.Substring(7).Trim()) : null;
                    if (me == null)
                    {
                        await Api.Err(401, "Auth::invalidToken", "missing or expired access token").ExecuteAsync(ctx);
                        return;
                    }
                    ctx.Items["me"] = me;
                }
                await next();
            });
            ApiUsers.Map(app, store);
            ApiNodes.Map(app, store);
            app.StartAsync().GetAwaiter().GetResult();
            Store = store;
            return app;
        }
    }

    static class Api
    {
        internal static IResult Err(int status, string scope, string message) => Results.Json(new { scope, errorStr = message }, statusCode: status);
        internal static IResult Done() => Results.Json(new { });
        internal static User Me(HttpContext ctx) => (User)ctx.Items["me"];
        internal static string Host(HttpContext ctx) => ctx.Request.Host.Value;
        internal static string Query(HttpContext ctx, string name) { string v = ctx.Request.Query[name]; return string.IsNullOrEmpty(v) ? null : v; }

        /// <summary>The JSON body with case-insensitive member names, or null when it is not JSON.</summary>
        internal static async Task<JsonNode> Body(HttpContext ctx)
        {
            try
            {
                string text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                return JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true });
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static string Str(JsonNode n, string key) => n is JsonObject o && o[key] is JsonValue v && v.TryGetValue(out string s) ? s : null;
        internal static JsonArray Arr(JsonNode n, string key) => n is JsonObject o ? o[key] as JsonArray : null;
    }
}
