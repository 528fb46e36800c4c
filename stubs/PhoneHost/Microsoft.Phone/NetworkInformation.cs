// Stand-in for the phone's Microsoft.Phone.Net.NetworkInformation (not .NET's System.Net.NetworkInformation types of
// the same names): whether a network is there, the type of the interface in use, and the change notices, all read
// from this machine's interfaces, unless a caller playing a network state has set IsNetworkAvailable or the
// interface type.
using System.Linq;
using SysNet = System.Net.NetworkInformation;

namespace Microsoft.Phone.Net.NetworkInformation
{
    /// <summary>
    /// This enum declares only five interface types, unlike the phone's. Any interface that is up
    /// and is neither Wi-Fi nor a WWAN type is reported as Ethernet.
    /// </summary>
    public enum NetworkInterfaceType
    {
        None = 0, Ethernet = 6, Wireless80211 = 71, MobileBroadbandGsm = 145, MobileBroadbandCdma = 146
    }

    public enum NetworkNotificationType { InterfaceConnected, InterfaceDisconnected, CharacteristicUpdate }

    public class NetworkInterfaceInfo
    {
        internal NetworkInterfaceInfo(NetworkInterfaceType interfaceType)
        {
            InterfaceType = interfaceType;
        }

        public NetworkInterfaceType InterfaceType { get; private set; }
    }

    public class NetworkNotificationEventArgs : System.EventArgs
    {
        internal NetworkNotificationEventArgs(NetworkNotificationType notificationType, NetworkInterfaceInfo networkInterface)
        {
            NotificationType = notificationType;
            NetworkInterface = networkInterface;
        }

        public NetworkNotificationType NotificationType { get; private set; }

        public NetworkInterfaceInfo NetworkInterface { get; private set; }
    }

    public static class DeviceNetworkInformation
    {
        static DeviceNetworkInformation()
        {
            // This event is raised only from .NET's availability changes and carries just the
            // interface type, where the phone's NetworkInterfaceInfo carries more.
            SysNet.NetworkChange.NetworkAvailabilityChanged += (sender, e) =>
            {
                System.EventHandler<NetworkNotificationEventArgs> handler = NetworkAvailabilityChanged;
                if (handler != null)
                    handler(null, new NetworkNotificationEventArgs(
                        e.IsAvailable ? NetworkNotificationType.InterfaceConnected : NetworkNotificationType.InterfaceDisconnected,
                        new NetworkInterfaceInfo(NetworkInterface.NetworkInterfaceType)));
            };
        }

        private static bool? _isNetworkAvailable;

        public static bool IsNetworkAvailable
        {
            get { return _isNetworkAvailable ?? SysNet.NetworkInterface.GetIsNetworkAvailable(); }
            // Setting this property raises no NetworkAvailabilityChanged. The phone's property has
            // no setter.
            set { _isNetworkAvailable = value; }
        }

        public static event System.EventHandler<NetworkNotificationEventArgs> NetworkAvailabilityChanged;
    }

    public static class NetworkInterface
    {
        private static NetworkInterfaceType? _networkInterfaceType;

        /// <summary>The type of the first interface that is up, other than loopback and tunnels.</summary>
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get
            {
                if (_networkInterfaceType != null)
                    return _networkInterfaceType.Value;
                SysNet.NetworkInterface nic = SysNet.NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                    n.OperationalStatus == SysNet.OperationalStatus.Up && n.NetworkInterfaceType != SysNet.NetworkInterfaceType.Loopback
                    && n.NetworkInterfaceType != SysNet.NetworkInterfaceType.Tunnel);
                if (nic == null)
                    return NetworkInterfaceType.None;
                switch (nic.NetworkInterfaceType)
                {
                    case SysNet.NetworkInterfaceType.Wireless80211: return NetworkInterfaceType.Wireless80211;
                    case SysNet.NetworkInterfaceType.Wwanpp: return NetworkInterfaceType.MobileBroadbandGsm;
                    case SysNet.NetworkInterfaceType.Wwanpp2: return NetworkInterfaceType.MobileBroadbandCdma;
                    default: return NetworkInterfaceType.Ethernet;
                }
            }
            set { _networkInterfaceType = value; }
        }
    }
}
