// Stand-in for the Fennera platform web API: host start-up (dotnet run, or FenneraServerHost.StartAsync from tests).
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging;

namespace FenneraServer
{
    public static class FenneraServerHost
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        public static Func<DateTime> Now { get; set; } = () => DateTime.Now;

        public static async Task<WebApplication> StartAsync(string url = DefaultUrl, string dataFile = null, string storageFolder = null)
        {
            var app = Build(new string[0], url, dataFile, storageFolder, false);
            await app.StartAsync();
            return app;
        }

        internal static WebApplication Build(string[] args, string url, string dataFile, string storageFolder, bool console)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory, ApplicationName = typeof(FenneraServerHost).Assembly.GetName().Name });
            builder.Logging.ClearProviders();
            if (console) builder.Logging.AddSimpleConsole(o => o.SingleLine = true).SetMinimumLevel(LogLevel.Information).AddFilter("Microsoft", LogLevel.Warning);
            dataFile = Path.GetFullPath(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
            storageFolder = Path.GetFullPath(storageFolder ?? Path.Combine(Path.GetDirectoryName(dataFile), "storage"));
            var platform = new Platform(dataFile, storageFolder);
            var app = builder.Build();
            app.Urls.Clear();
            app.Urls.Add(url ?? DefaultUrl);
            Api.Map(app, platform);
            return app;
        }
    }

    public static class Program
    {
        public static async Task Main(string[] args)
        {
            string Arg(string name, string env)
            {
                int i = Array.IndexOf(args, "--" + name);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable(env);
            }
            string url = Arg("urls", "FENNERA_URL") ?? FenneraServerHost.DefaultUrl;
            var app = FenneraServerHost.Build(args, url.Split(';')[0], Arg("data", "FENNERA_DATA"), Arg("storage", "FENNERA_STORAGE"), true);
            Console.WriteLine("Fennera stand-in server on " + url.Split(';')[0]);
            await app.RunAsync();
        }
    }
}
