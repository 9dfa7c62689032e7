using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Common
{
    public static class NetworkTools
    {
        /// <summary>
        /// The IPv4 addresses of the adapters that are up, loopback left out, joined with the
        /// separator. No such address gives an empty string.
        /// </summary>
        public static string GetLocalIpAddressesAsString(string separator)
        {
            var addresses = new List<string>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if ((nic.OperationalStatus == OperationalStatus.Up) && (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                {
                    addresses.AddRange(GetIPv4Addresses(nic));
                }
            }
            return string.Join(separator, addresses);
        }

        /// <summary>
        /// The first IPv4 address of the adapter with this MAC address, or "0.0.0.0" when no
        /// adapter has it or the adapter has no IPv4 address.
        /// </summary>
        public static string GetIPForGivenMacAddress(byte[] mac)
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (Utilities.ByteArrayCompare(nic.GetPhysicalAddress().GetAddressBytes(), mac))
                {
                    return GetIPv4Addresses(nic).DefaultIfEmpty("0.0.0.0").First();
                }
            }
            return "0.0.0.0";
        }

        private static IEnumerable<string> GetIPv4Addresses(NetworkInterface nic)
        {
            return nic.GetIPProperties().UnicastAddresses
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString());
        }
    }
}
