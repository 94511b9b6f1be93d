using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FenneraServer;
using Microsoft.AspNetCore.Builder;
using StandIn;
using Xunit;

namespace NormeDor.Tests
{
    // The stand-in Fennera server, started once in-process on 127.0.0.1:5080 for every test that runs the app.
    public sealed class ServerFixture : IAsyncLifetime
    {
        public WebApplication Server { get; private set; }
        public string Storage { get; } = TempFolder("normedor-server-");

        public static string TempFolder(string prefix) => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"))).FullName;

        public async Task InitializeAsync() => Server = await FenneraServerHost.StartAsync(storageFolder: Storage);

        public async Task DisposeAsync()
        {
            await Server.StopAsync();
            await Server.DisposeAsync();
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<ServerFixture> { }

    // Base of the tests that launch the app: a fresh data folder, a scripted user, the phone closed at the end.
    [Collection("app")]
    public abstract class AppTest : IDisposable
    {
        protected readonly ServerFixture Server;
        protected PhoneApi Phone;
        protected readonly ScriptedUser User;
        protected Func<string, string, string[], string> Answer = (kind, prompt, choices) => choices != null && choices.Length > 0 ? choices[0] : null;

        protected AppTest(ServerFixture server)
        {
            Server = server;
            StandIn.Phone.NetworkOn = true;
            User = new ScriptedUser((kind, prompt, choices) => Answer(kind, prompt, choices));
        }

        protected PhoneApi Launch(string startRoute = null) => Phone = PhoneApi.Launch(startRoute, User, ServerFixture.TempFolder("normedor-phone-"));

        protected bool Toasted(string text) => Phone.WaitUntil(() => Phone.Shown.Any(s => s.Kind == "toast" && s.Text.Contains(text)));

        public void Dispose() => Phone?.Dispose();
    }
}
