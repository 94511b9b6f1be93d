// Stand-in for Plugin.Connectivity (Xam.Plugin.Connectivity): the phone's network switch and a real TCP reachability check.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
        Task<bool> IsRemoteReachable(Uri uri, TimeSpan timeout);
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
        public bool IsConnected => StandIn.Phone.NetworkOn;

        public Task<bool> IsRemoteReachable(Uri uri, TimeSpan timeout) =>
            Connect(uri.Host, uri.Port > 0 ? uri.Port : 80, timeout);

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
