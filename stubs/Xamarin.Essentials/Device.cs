// Stand-in for Xamarin.Essentials DeviceInfo, AppInfo, VersionTracking and Connectivity: the stand-in phone's values.
using System;
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string n) { name = n; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public bool Equals(DevicePlatform o) => name == o.name;
        public override bool Equals(object o) => o is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? "";
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string name;
        DeviceIdiom(string n) { name = n; }
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public bool Equals(DeviceIdiom o) => name == o.name;
        public override bool Equals(object o) => o is DeviceIdiom p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? "";
    }

    public enum DeviceType { Unknown, Physical, Virtual }

    public static class DeviceInfo
    {
        public static string Name => "StandIn Phone";
        public static string Model => "StandIn-1";
        public static string Manufacturer => "NormeDor StandIn";
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string VersionString => "11";
        public static DeviceType DeviceType => DeviceType.Virtual;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
    }

    public static class AppInfo
    {
        public static string PackageName => StandIn.Phone.PackageName;
        public static string Name => "NormeDor";
        public static string VersionString => "1.0";
        public static string BuildString => "1";
    }

    public static class VersionTracking
    {
        const string Shared = "standin.versiontracking";
        static string trackedDir;

        public static void Track()
        {
            if (trackedDir == StandIn.Phone.DataDirectory) return;
            trackedDir = StandIn.Phone.DataDirectory;
            var versions = History("versions");
            var builds = History("builds");
            if (!versions.Contains(CurrentVersion)) { versions.Add(CurrentVersion); Preferences.Set("versions", string.Join("|", versions), Shared); }
            if (!builds.Contains(CurrentBuild)) { builds.Add(CurrentBuild); Preferences.Set("builds", string.Join("|", builds), Shared); }
        }

        static List<string> History(string key)
        {
            var s = Preferences.Get(key, "", Shared);
            return new List<string>(s.Length == 0 ? new string[0] : s.Split('|'));
        }

        public static string CurrentVersion => AppInfo.VersionString;
        public static string CurrentBuild => AppInfo.BuildString;
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }
    public enum ConnectionProfile { Unknown, Bluetooth, Cellular, Ethernet, WiFi }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => StandIn.Phone.NetworkOn ? NetworkAccess.Internet : NetworkAccess.None;
        public static IEnumerable<ConnectionProfile> ConnectionProfiles => StandIn.Phone.NetworkOn ? new[] { ConnectionProfile.WiFi } : new ConnectionProfile[0];
    }
}
