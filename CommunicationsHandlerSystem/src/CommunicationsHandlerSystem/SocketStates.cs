using System.Net;
using System.Net.Sockets;

namespace CommunicationsHandlerSystem
{
    /// <summary>
    /// What a UDP receive carries from one datagram to the next.
    /// </summary>
    public class UDPData
    {
        public UdpClient client;
        public Socket receiveSocket;
        public IPEndPoint remote;
        // Holds the largest UDP datagram.
        public byte[] receiveBuffer = new byte[65507];
        // Passed by ref to the receive calls, which fill in the sender.
        public EndPoint receiveEndpoint = new IPEndPoint(IPAddress.Any, 0);
    }

    /// <summary>
    /// What a TCP listen receive carries from one chunk to the next.
    /// </summary>
    public class StateObject
    {
        public Socket workSocket;
        public byte[] buffer = new byte[1024];
    }
}
