using System;
using System.IO;
using ZalroDex.Server;

namespace ZalroDex.Tests
{
    // Starts stubs/Server once per test run, at the address test.runsettings gives the app.
    public static class TestServer
    {
        static readonly Lazy<Store> store = new Lazy<Store>(() =>
        {
            ServerHost.Start(Environment.GetEnvironmentVariable("ZALRODEX_API_URL"), Path.Combine(Path.GetTempPath(), "zalrodex-server-" + Guid.NewGuid().ToString("N")));
            return ServerHost.Store;
        });

        public static Store Store => store.Value;
    }
}
