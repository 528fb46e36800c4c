/*
 * Tracks the device's current network interface type from network change notifications and uses it
 * to warn once about mobile data use. The handler records the type, sets the stored 3G prompt flag
 * when the connection becomes mobile broadband, and clears it otherwise.
 * CheckCurrentNetworkTypeIsMobileBroadbandAndNotifyMessage shows the warning while the flag is
 * set, then clears it. CheckCurrentNetworkType seeds the type for a connection made before the
 * handler saw any event.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Threading;
using Microsoft.Phone.Net.NetworkInformation;

namespace Galrinia.Utilities
{
    public static class NetworkUtility
    {
        static NetworkUtility()
        {
            // Runs on first use of the class, so changes before then are missed unless
            // CheckCurrentNetworkType reads the type directly.
            DeviceNetworkInformation.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        private static void OnNetworkAvailabilityChanged(object sender, NetworkNotificationEventArgs e)
        {
            if (e.NotificationType == NetworkNotificationType.InterfaceConnected)
            {
                _currentNetworkType = e.NetworkInterface.InterfaceType;
                if (!CheckNetworkTypeIsMobileBroadband(_currentNetworkType))
                {
                    FileHelper.Set3gPromptFlag(false);
                }
                else
                {
                    FileHelper.Set3gPromptFlag(true);
                }
            }
            else if (e.NotificationType == NetworkNotificationType.CharacteristicUpdate)
            {
                // Only a change of interface type sets or clears the prompt flag, so updates on
                // the same connection keep the flag as it was.
                if (e.NetworkInterface.InterfaceType != _currentNetworkType)
                {
                    _currentNetworkType = e.NetworkInterface.InterfaceType;
                    if (!CheckNetworkTypeIsMobileBroadband(_currentNetworkType))
                    {
                        FileHelper.Set3gPromptFlag(false);
                    }
                    else
                    {
                        FileHelper.Set3gPromptFlag(true);
                    }
                }
            }
            else if (e.NotificationType == NetworkNotificationType.InterfaceDisconnected)
            {
                // None counts as neither mobile nor WiFi, so no prompt appears after a disconnect
                // until a new connection is reported.
                _currentNetworkType = NetworkInterfaceType.None;
            }
        }

        private static NetworkInterfaceType _currentNetworkType = NetworkInterfaceType.None;

        public static void CheckCurrentNetworkTypeIsMobileBroadbandAndNotifyMessage()
        {
            if (DeviceNetworkInformation.IsNetworkAvailable
                && CheckNetworkTypeIsMobileBroadband(_currentNetworkType))
            {
                SynchronizationContext context = new DispatcherSynchronizationContext();
                // Send runs the callback synchronously, and clearing the flag afterwards limits
                // the warning to once per switch onto mobile broadband.
                context.Send((state) =>
                {
                    if (FileHelper.Get3GPromptFlag())
                    {
                        MessageBox.Show("正在使用3G网络，产生的流量费用请咨询网络提供商，" + "星河影音" + "不收取任何费用",
                            "星河影音", MessageBoxButton.OK);
                        FileHelper.Set3gPromptFlag(false);
                    }
                }
                , null);
            }
        }

        public static void CheckCurrentNetworkType()
        {
            _currentNetworkType = NetworkInterface.NetworkInterfaceType;
        }

        public static Boolean CheckNetworkTypeIsMobileBroadband(NetworkInterfaceType type)
        {
            return type == NetworkInterfaceType.MobileBroadbandGsm || type == NetworkInterfaceType.MobileBroadbandCdma;
        }

        public static Boolean CheckCurrentNetworkTypeIsWIFI()
        {
            return CheckNetworkTypeIsWIFI(_currentNetworkType);
        }

        public static Boolean CheckNetworkTypeIsWIFI(NetworkInterfaceType type)
        {
            // Ethernet counts as WiFi here.
            return type == NetworkInterfaceType.Wireless80211 || type == NetworkInterfaceType.Ethernet;
        }
    }
}
