/*
 * Pairs a capture device with its hardware address, IP address list and descriptions, and turns
 * the IPv4 entries of that list into one comma-separated string.
 */
using Common;
using SharpPcap;
using System.Net.NetworkInformation;
using System.Net;


namespace CommunicationsHandlerSystem
{
   public class PCAP_Adapter
    {
        public ICaptureDevice Device { get; set; }

        public PhysicalAddress MAC { get; set; }    
        public System.Collections.Generic.List<IPAddress> IPs { get; set; } 
        public string Description { get; set; }
        public string FullDescription { get; set; } 

        public string IPsAsString
        {
            get
            {
                string result = "";
                // A null list, an empty list or a list with no IPv4 entries all yield an empty
                // string.
                if (IPs != null)
                {
                    foreach (IPAddress ip in IPs)
                    {
                        if (ip != null)
                        {
                            // Only 4-byte addresses (IPv4) are kept, so 16-byte IPv6 entries are
                            // skipped.
                            if (ip.GetAddressBytes().Length == 4)
                            {
                                // A comma goes only between entries, so two IPv4 addresses and one
                                // IPv6 address give two items and one comma.
                                if (result != "") result += ",";
                                result += Utilities.ByteArrayToIPV4String(ip.GetAddressBytes());
                            }
                        }
                    }
                    return result;
                }
                else
                    return "";
            }
        }

    }
}
