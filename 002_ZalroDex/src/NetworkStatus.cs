/*
 * Reports whether the device has any connection, and whether Wi-Fi is among the current connection
 * types, reading the shared CrossConnectivity instance on each call.
 */
using System.Linq;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

namespace ZalroDex
{
    /// <summary>
    /// Network state as Plugin.Connectivity reports it.
    /// </summary>
    public class NetworkStatus
    {
        public bool IsNetworkAvailable()
            => CrossConnectivity.Current.IsConnected;

        public bool IsConnectedToWifi()
            => CrossConnectivity.Current.IsConnected && CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.WiFi);
    }
}
