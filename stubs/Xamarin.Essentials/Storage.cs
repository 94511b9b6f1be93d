// Stand-in for Xamarin.Essentials Preferences, SecureStorage and FileSystem: JSON files in the phone's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Directory.CreateDirectory(StandIn.Phone.DataDirectory).FullName;
        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(StandIn.Phone.DataDirectory, "cache")).FullName;
    }

    static class JsonFile
    {
        internal static readonly object Gate = new object();
        internal static string PathOf(string name) => Path.Combine(FileSystem.AppDataDirectory, name + ".json");
        internal static Dictionary<string, string> Load(string name)
        {
            var p = PathOf(name);
            if (!File.Exists(p)) return new Dictionary<string, string>();
            return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(p)) ?? new Dictionary<string, string>();
        }
        internal static void Save(string name, Dictionary<string, string> d)
        {
            var p = PathOf(name);
            File.WriteAllText(p + ".tmp", System.Text.Json.JsonSerializer.Serialize(d, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
            File.Move(p + ".tmp", p, true);
        }
        internal static T Edit<T>(string name, Func<Dictionary<string, string>, (T result, bool changed)> f)
        {
            lock (Gate)
            {
                var d = Load(name);
                var (r, changed) = f(d);
                if (changed) Save(name, d);
                return r;
            }
        }
    }

    public static class Preferences
    {
        static string FileOf(string sharedName) => "preferences." + (string.IsNullOrEmpty(sharedName) ? StandIn.Phone.PackageName : sharedName);

        public static bool ContainsKey(string key, string sharedName) => JsonFile.Edit(FileOf(sharedName), d => (d.ContainsKey(key), false));
        public static void Remove(string key, string sharedName) => JsonFile.Edit(FileOf(sharedName), d => (0, d.Remove(key)));
        public static string Get(string key, string defaultValue, string sharedName) => JsonFile.Edit(FileOf(sharedName), d => (d.TryGetValue(key, out var v) ? v : defaultValue, false));
        public static void Set(string key, string value, string sharedName) => JsonFile.Edit(FileOf(sharedName), d =>
        {
            if (value == null) return (0, d.Remove(key));
            d[key] = value; return (0, true);
        });
    }

    public static class SecureStorage
    {
        const string File = "securestorage";
        public static Task<string> GetAsync(string key) => Task.FromResult(JsonFile.Edit(File, d => (d.TryGetValue(key, out var v) ? Encoding.UTF8.GetString(Convert.FromBase64String(v)) : null, false)));
        public static Task SetAsync(string key, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            JsonFile.Edit(File, d => { d[key] = Convert.ToBase64String(Encoding.UTF8.GetBytes(value)); return (0, true); });
            return Task.CompletedTask;
        }
        public static bool Remove(string key) => JsonFile.Edit(File, d => { var r = d.Remove(key); return (r, r); });
    }
}
