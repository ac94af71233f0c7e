/*
 * Tracks whether the machine looks connected and notifies subscribers when that changes, judging
 * only from local interfaces and their traffic counters. System network change events are hooked
 * only while at least one subscriber exists. While hooked, availability is cached and updated from
 * those events; without subscribers, every read probes the interfaces again.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

namespace Daldarix.Rendering.ApplicationLayer.Network
{
    public static class NetworkStatus
    {
        /// <summary>
        /// Combined subscribers; whether it is null decides both the system event hookup and
        /// whether reads use the cached value.
        /// </summary>
        private static NetworkStatusChangedHandler _handler;

        static NetworkStatus()
        {
            IsInternetAvailable = IsNetworkAvailable();
        }

        public static event NetworkStatusChangedHandler AvailabilityChanged
        {
            // On a static accessor this locks on the type, so adds and removes cannot interleave
            // and hooking stays paired with the first and last subscriber.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                if (_handler == null)
                {
                    IsInternetAvailable = IsNetworkAvailable();
                    NetworkChange.NetworkAvailabilityChanged += OnAvailabilityChange;
                    NetworkChange.NetworkAddressChanged += OnAddressChange;
                }
                _handler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _handler -= value;
                if (_handler == null)
                {
                    NetworkChange.NetworkAvailabilityChanged -= OnAvailabilityChange;
                    NetworkChange.NetworkAddressChanged -= OnAddressChange;
                }
            }
        }

        private static bool _isInternetAvailable;

        public static bool IsInternetAvailable
        {
            get
            {
                // Without hooked system events the cached value cannot be trusted, so it is
                // rechecked on read.
                if (_handler == null)
                {
                    _isInternetAvailable = IsNetworkAvailable();
                }
                return _isInternetAvailable;
            }
            private set { _isInternetAvailable = value; }
        }

        private static void OnAvailabilityChange(object sender, NetworkAvailabilityEventArgs e)
        {
            RaiseNetworkAvailabilityChange(sender);
        }

        private static void OnAddressChange(object sender, EventArgs e)
        {
            RaiseNetworkAvailabilityChange(sender);
        }

        private static void RaiseNetworkAvailabilityChange(object sender)
        {
            bool isAvailable = IsNetworkAvailable();
            // While subscribers exist, the getter returns the cache, so this fires only on a real
            // transition and not on every address change.
            if (isAvailable != IsInternetAvailable)
            {
                IsInternetAvailable = isAvailable;
                _handler?.Invoke(sender, new NetworkStatusChangeEventArgs(IsInternetAvailable));
            }
        }

        private static bool IsNetworkAvailable()
        {
            // True only when the OS reports a network and some interface that is up, other than
            // loopback or tunnel, has IPv4 counters with bytes both received and sent; an idle
            // adapter does not count.
            if (NetworkInterface.GetIsNetworkAvailable() &&
                NetworkInterface.GetAllNetworkInterfaces().Where(
                        n => n.OperationalStatus == OperationalStatus.Up).Where(
                        netInterface =>
                            netInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                            netInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    .Select(netInterface => netInterface.GetIPv4Statistics()).Any(
                        statistics => statistics.BytesReceived > 0 && statistics.BytesSent > 0))
            {
                return true;
            }

            return false;
        }
    }
}
