// Stand-in for Plugin.Connectivity (Xam.Plugin.Connectivity): reads this machine's network interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType { Cellular, WiFi, Desktop, Wimax, Other, Bluetooth }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    /// <summary>
    /// The plugin's interface also has reachability checks, Bandwidths and a connection-type event;
    /// this one keeps three members.
    /// </summary>
    public interface IConnectivity
    {
        bool IsConnected { get; }
        IEnumerable<ConnectionType> ConnectionTypes { get; }
        event ConnectivityChangedEventHandler ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        static readonly Lazy<IConnectivity> impl = new Lazy<IConnectivity>(() => new ConnectivityImplementation());
        public static IConnectivity Current => impl.Value;
    }

    public class ConnectivityImplementation : IConnectivity
    {
        public event ConnectivityChangedEventHandler ConnectivityChanged;

        public ConnectivityImplementation()
        {
            NetworkChange.NetworkAvailabilityChanged += (s, e) =>
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = IsConnected });
        }

        // Loopback counts: this machine's service listens on it (Linux reports lo's state as Unknown).
        static IEnumerable<NetworkInterface> Up => NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up
            || (n.NetworkInterfaceType == NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Unknown));

        public bool IsConnected => Up.Any();

        /// <summary>
        /// Cellular, Wimax and Bluetooth never appear here; the plugin on Android reports mobile
        /// data as Cellular.
        /// </summary>
        public IEnumerable<ConnectionType> ConnectionTypes => Up.Select(n => n.NetworkInterfaceType switch
        {
            NetworkInterfaceType.Wireless80211 => ConnectionType.WiFi,
            NetworkInterfaceType.Ethernet => ConnectionType.Desktop,
            _ => ConnectionType.Other
        }).Distinct().ToList();
    }
}
