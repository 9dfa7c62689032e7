using System;
using PacketDotNet;

namespace CommunicationsHandlerSystem
{
    public partial class CommunicationsHandler
    {
        /// <summary>
        /// Writes the IP addresses and ports of a captured packet to the message window, as a
        /// message of its own from "Packet Log". Frames without an IP layer are not logged.
        /// </summary>
        private void ipPacketLogging(Packet p, DateTime receivedTime)
        {
            IPPacket ip = p.Extract<IPPacket>();
            if (ip == null)
            {
                return;
            }
            TransportPacket transport = (TransportPacket)p.Extract<TcpPacket>() ?? p.Extract<UdpPacket>();
            string protocol = (transport is TcpPacket) ? "TCP" : (transport is UdpPacket) ? "UDP" : ip.Protocol.ToString();
            string source = ip.SourceAddress + ((transport != null) ? ":" + transport.SourcePort : "");
            string destination = ip.DestinationAddress + ((transport != null) ? ":" + transport.DestinationPort : "");
            SendDirectStringMessage(receivedTime.ToString("HH:mm:ss.fff") + " " + protocol + " " + source + " -> " + destination + " (" + ip.TotalLength + " bytes)", "Packet Log");
        }
    }
}
