// Stands in for Plugin.Connectivity: connected when a non-loopback network interface is up.
// The setting RALVITRA_CONNECTED (1/true or 0/false) overrides that, so offline and online runs
// can be chosen on any machine.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }

    public sealed class ConnectivityImplementation
    {
        public bool IsConnected
        {
            get
            {
                var setting = Environment.GetEnvironmentVariable("RALVITRA_CONNECTED")?.Trim().ToLowerInvariant();
                if (setting == "1" || setting == "true") return true;
                if (setting == "0" || setting == "false") return false;
                try
                {
                    return NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                        n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                }
                catch (NetworkInformationException) { return false; }
            }
        }
    }
}
