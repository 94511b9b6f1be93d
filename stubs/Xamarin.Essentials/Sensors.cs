// Stand-in for Xamarin.Essentials Permissions and Geolocation: the phone's user grants permissions and gives the position.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public class PermissionException : UnauthorizedAccessException { public PermissionException(string message) : base(message) { } }
    public class FeatureNotSupportedException : NotSupportedException { }

    public static partial class Permissions
    {
        const string Shared = "standin.permissions";

        public abstract class BasePermission
        {
            protected virtual string Name => GetType().Name;
            public virtual Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(Preferences.Get(Name, null, Shared) == "granted" ? PermissionStatus.Granted : PermissionStatus.Denied);
            public virtual async Task<PermissionStatus> RequestAsync()
            {
                if (Preferences.Get(Name, null, Shared) == "granted") return PermissionStatus.Granted;
                await Task.Yield();
                var answer = StandIn.Phone.Ask("permission", "Consentire a " + AppInfo.Name + " l'accesso: " + Name + "?", "yes", "no");
                if (string.Equals(answer?.Trim(), "no", StringComparison.OrdinalIgnoreCase)) return PermissionStatus.Denied;
                Preferences.Set(Name, "granted", Shared);
                return PermissionStatus.Granted;
            }
        }

        public class Camera : BasePermission { }
        public class Microphone : BasePermission { }
        public class LocationWhenInUse : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().CheckStatusAsync();
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().RequestAsync();
    }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }
    public enum DistanceUnits { Kilometers, Miles }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { DesiredAccuracy = accuracy; Timeout = timeout; }
        public TimeSpan Timeout { get; set; }
        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public class Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; Timestamp = DateTimeOffset.UtcNow; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public bool IsFromMockProvider { get; set; }

        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            double rad(double d) => d * Math.PI / 180.0;
            var dLat = rad(latitudeEnd - latitudeStart);
            var dLon = rad(longitudeEnd - longitudeStart);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(rad(latitudeStart)) * Math.Cos(rad(latitudeEnd)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            var km = 6371.0 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? km / 1.609344 : km;
        }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Latitude: {0}, Longitude: {1}", Latitude, Longitude);
    }

    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Locate("posizione (" + request.DesiredAccuracy + ")");

        static async Task<Location> Locate(string what)
        {
            if (await Permissions.RequestAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
                throw new PermissionException("LocationWhenInUse permission was not granted: Denied");
            var answer = StandIn.Phone.Ask("position", "Il dispositivo chiede la " + what + ": lat,lon | mock lat,lon | vuoto = nessuna")?.Trim();
            if (string.IsNullOrEmpty(answer)) return null;
            var mock = answer.StartsWith("mock", StringComparison.OrdinalIgnoreCase);
            if (mock) answer = answer.Substring(4).Trim();
            var parts = answer.Split(',');
            if (parts.Length != 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                return null;
            return new Location(lat, lon) { IsFromMockProvider = mock };
        }
    }
}
