using System.Net;
using System.Net.Sockets;

namespace NormeDor.Services
{
    /// <summary>
    /// Networking utility methods.
    /// </summary>
    static class NetUtils
    {
        /// <summary>
        /// Checks whether the address being to is formatted as an IPv4 address.
        /// </summary>
        internal static bool IsAddressIPv4(this string value)
        {
            // TryParse also accepts IPv6 text, so the address family check is what rejects it;
            // null or unparsable input returns false.
            IPAddress myAddress;

            // Try parsing the IP address
            if (IPAddress.TryParse(value, out myAddress))
            {
                // If it is an IPv4 address then the address family
                // for that address should be InterNetwork.
                return myAddress.AddressFamily == AddressFamily.InterNetwork;
            }

            // If we got here then the address is not valid.
            return false;
        }
    }
}
