// Test helper: one in-process stub server for the "Server" collection, with the app's
// CommonConstant.URL_SERVER_DOMAIN pointed at it. The domain, RestService's session cookie, the
// Forms application and the navigation registrations are process-wide, so every test that uses
// them joins this collection ([Collection(ServerCollection.Name)]) and runs one at a time.
using System;
using RaldeVik.Shared;
using StubServer;
using Xunit;

namespace RaldeVik.Tests
{
    public sealed class ServerFixture : IDisposable
    {
        public ServerHost Server { get; }

        public ServerFixture()
        {
            // The app blocks pool threads on its replies (Task.Run(() => SendRequest(...).Result)), and the
            // server shares this process's pool: without spare threads the two starve each other.
            System.Threading.ThreadPool.SetMinThreads(100, 100);
            Server = ServerHost.Start();
            CommonConstant.URL_SERVER_DOMAIN = Server.BaseUrl;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition(Name)]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
        public const string Name = "Server";
    }
}
