// Stand-in for Plugin.Connectivity (Xam.Plugin.Connectivity): the phone's network switch and a real TCP reachability check.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs { public bool IsConnected { get; set; } }
    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public interface IConnectivity
    {
        bool IsConnected { get; }
        Task<bool> IsRemoteReachable(Uri uri, TimeSpan timeout);
        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
        event ConnectivityChangedEventHandler ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new PhoneConnectivity();
    }

    class PhoneConnectivity : IConnectivity
    {
        ConnectivityChangedEventHandler changed;
        readonly Action relay;
        public PhoneConnectivity() { relay = () => changed?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = IsConnected }); }

        public bool IsConnected => StandIn.Phone.NetworkOn;

        public event ConnectivityChangedEventHandler ConnectivityChanged
        {
            add { if (changed == null) StandIn.Phone.NetworkChanged += relay; changed += value; }
            remove { changed -= value; if (changed == null) StandIn.Phone.NetworkChanged -= relay; }
        }

        public Task<bool> IsRemoteReachable(Uri uri, TimeSpan timeout) =>
            Connect(uri.Host, uri.Port > 0 ? uri.Port : 80, timeout);

        public Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            if (Uri.TryCreate(host, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host) && host.Contains("://"))
                return Connect(uri.Host, uri.Port > 0 ? uri.Port : port, TimeSpan.FromMilliseconds(msTimeout));
            return Connect(host, port, TimeSpan.FromMilliseconds(msTimeout));
        }

        async Task<bool> Connect(string host, int port, TimeSpan timeout)
        {
            if (!IsConnected || string.IsNullOrWhiteSpace(host)) return false;
            using var client = new TcpClient();
            var connect = client.ConnectAsync(host, port);
            try
            {
                if (await Task.WhenAny(connect, Task.Delay(timeout)).ConfigureAwait(false) != connect) return false;
                await connect.ConfigureAwait(false);
                return client.Connected;
            }
            catch (Exception) { return false; }
        }
    }
}
