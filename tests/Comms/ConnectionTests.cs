using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CanCommunication;
using Common;
using Common_DataTypes;
using Xunit;

namespace Tests.Comms
{
    public class ConnectionTests
    {
        /// <summary>
        /// Waits for Listening before connecting, so the client never reaches the port before it is
        /// bound. It then waits for Opened, so the handler has accepted the connection.
        /// </summary>
        private static (Link link, TcpClient client) ListenAndConnect(CommunicationSimulatorSettings settings)
        {
            int port = Link.FreeTcpPort();
            var link = new Link(settings);
            link.Handler.TCP_Listen_SetupCommunications(port);
            link.Handler.OpenCommunications();
            link.NextEvent(ConnectionEventTypes.Listening);
            var client = new TcpClient("127.0.0.1", port);
            link.NextEvent(ConnectionEventTypes.Opened);
            return (link, client);
        }

        [Fact]
        public void TcpConnectExchangesMessagesWithAServer()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // Under the default settings a CR ends a message and is kept in it. SendData with true
            // appends a CR.
            var link = new Link(new CommunicationSimulatorSettings() { Receive_End_Mode = ReceiveTermMode.STX_ETX_Bytes });
            Assert.True(link.Handler.TCP_Connect_SetupCommunications("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port));
            link.Handler.OpenCommunications();
            using (var peer = server.AcceptTcpClient())
            {
                link.NextEvent(ConnectionEventTypes.Opened);
                Link.Write(peer.GetStream(), "HELLO\r");
                Assert.Equal("HELLO\r", link.NextMessage());

                link.Handler.SendData(Link.Latin1.GetBytes("PING"), true);
                Assert.Equal("PING\r", Link.Read(peer.GetStream(), 5));
            }
            link.Handler.CloseCommunications();
            link.NextEvent(ConnectionEventTypes.Closed);
            server.Stop();
        }

        [Fact]
        public void TcpListenExchangesMessagesWithAClient()
        {
            var (link, client) = ListenAndConnect(new CommunicationSimulatorSettings() { Receive_End_Mode = ReceiveTermMode.STX_ETX_Bytes });
            using (client)
            {
                Link.Write(client.GetStream(), "HELLO\r");
                Assert.Equal("HELLO\r", link.NextMessage());

                link.Handler.SendData(Link.Latin1.GetBytes("PING"), true);
                Assert.Equal("PING\r", Link.Read(client.GetStream(), 5));
            }
            // The client closing its side shows up on the listener as ForcedClosed.
            link.NextEvent(ConnectionEventTypes.ForcedClosed);
            link.Handler.CloseCommunications();
        }

        /// <summary>
        /// Chunks are split on |, written gapMs apart, and checked against the expected messages in
        /// order. STX/ETX messages keep their 02 and 03 bytes and may span chunks. Byte_Count cuts
        /// every 3 bytes whatever the chunking. RegEx keeps only text matching [A-Z]+;, drops x, y
        /// and z, and joins C and D across chunks. Timeout joins chunks sent 10 ms apart, within
        /// its 150 ms. Packet keeps chunks sent 300 ms apart separate.
        /// </summary>
        [Theory]
        [InlineData(ReceiveTermMode.STX_ETX_Bytes, "\u0002AB\u0003\u0002C|D\u0003", 100, "\u0002AB\u0003|\u0002CD\u0003")]
        [InlineData(ReceiveTermMode.Byte_Count, "ABCDE|F", 100, "ABC|DEF")]
        [InlineData(ReceiveTermMode.RegEx, "xAB;yC|D;zEF;|G;", 100, "AB;|CD;|EF;|G;")]
        [InlineData(ReceiveTermMode.Timeout, "AB|CD", 10, "ABCD")]
        [InlineData(ReceiveTermMode.Packet, "AB|CD", 300, "AB|CD")]
        public void MessagesAreCutAsTheTerminationModeSays(ReceiveTermMode mode, string chunks, int gapMs, string expected)
        {
            var settings = new CommunicationSimulatorSettings()
            {
                Receive_End_Mode = mode,
                Receive_Start_Chars = "<02>",
                Receive_End_Chars = "<03>",
                Termination_ByteCount = 3,
                MessageDetection_RegEx = "[A-Z]+;",
                Receive_End_Timeout = 150
            };
            var (link, client) = ListenAndConnect(settings);
            using (client)
            {
                foreach (string chunk in chunks.Split('|'))
                {
                    Link.Write(client.GetStream(), chunk);
                    Thread.Sleep(gapMs);
                }

                foreach (string message in expected.Split('|'))
                {
                    Assert.Equal(message, link.NextMessage());
                }
                // No leftover bytes may turn into an extra message.
                Assert.False(link.Messages.TryTake(out _, 300));
            }
            link.Handler.CloseCommunications();
        }

        [Fact]
        public void EndTerminatorsThatAreRegexSignsCutMessagesAsBytes()
        {
            // As a regex, $ is an end-of-input anchor, yet here it must match only the byte
            // itself.
            var (link, client) = ListenAndConnect(new CommunicationSimulatorSettings() { Receive_End_Mode = ReceiveTermMode.STX_ETX_Bytes, Receive_End_Chars = "$" });
            using (client)
            {
                Link.Write(client.GetStream(), "AB$CD$");
                Assert.Equal("AB$", link.NextMessage());
                Assert.Equal("CD$", link.NextMessage());
            }
            link.Handler.CloseCommunications();
        }

        [Fact]
        public void RegExModeCutsMessagesWhenNoEndTerminatorsAreSet()
        {
            var (link, client) = ListenAndConnect(new CommunicationSimulatorSettings() { Receive_End_Mode = ReceiveTermMode.RegEx, MessageDetection_RegEx = "[A-Z]+;" });
            // RegEx mode must still cut messages with no end terminators at all.
            link.Handler.EndTerminatorsForReading = null;
            using (client)
            {
                Link.Write(client.GetStream(), "AB;");
                Assert.Equal("AB;", link.NextMessage());
            }
            link.Handler.CloseCommunications();
        }

        [Fact]
        public void ScriptModeHandsOnlyPacketsOnAndDisabledModeKeepsTheBytes()
        {
            var (script, scriptClient) = ListenAndConnect(new CommunicationSimulatorSettings() { Receive_End_Mode = ReceiveTermMode.Script });
            // Receive_End_Mode stays at its default here, with a 100 ms buffer timeout.
            var (disabled, disabledClient) = ListenAndConnect(new CommunicationSimulatorSettings() { Buffer_Timeout = 100 });

            Link.Write(scriptClient.GetStream(), "AB\r");
            Link.Write(disabledClient.GetStream(), "AB\r");

            // Script mode passes raw packets on and leaves its buffer empty. The other handler
            // keeps the bytes, reports them after its buffer timeout and still returns them from
            // DumpBuffer. Neither handler forms a message.
            Assert.True(script.Packets.TryTake(out DataPacket packet, 5000));
            Assert.Equal("AB\r", Link.Latin1.GetString(packet.Data));
            Assert.True(disabled.BufferTimeouts.TryTake(out byte[] buffered, 5000));
            Assert.Equal("AB\r", Link.Latin1.GetString(buffered));
            // || stops at the first true. The 200 ms wait on the script side also gives the other
            // handler time, so it is checked without waiting.
            Assert.False(script.Messages.TryTake(out _, 200) || disabled.Messages.TryTake(out _, 0));
            Assert.Empty(script.Handler.DumpBuffer());
            Assert.Equal("AB\r", Link.Latin1.GetString(disabled.Handler.DumpBuffer()));
            scriptClient.Close();
            disabledClient.Close();
            script.Handler.CloseCommunications();
            disabled.Handler.CloseCommunications();
        }

        [Fact]
        public void TcpManInTheMiddleForwardsBothWays()
        {
            var device2 = new TcpListener(IPAddress.Loopback, 0);
            device2.Start();
            int listenPort = Link.FreeTcpPort();
            var settings = new CommunicationSimulatorSettings() { Receive_End_Mode = ReceiveTermMode.Packet };
            var toDevice1 = new Link(settings);
            var toDevice2 = new Link(settings);
            toDevice2.Handler.TCP_Connect_SetupCommunications("127.0.0.1", ((IPEndPoint)device2.LocalEndpoint).Port);
            toDevice1.Handler.TCP_Listen_SetupCommunications(listenPort);
            // As the main form does: the second leg opens once Device1 has connected, and each
            // side's packets are sent on by the other.
            toDevice1.Handler.ConnectionEvents += (s, e) => { if (e.connectionEventTypes == ConnectionEventTypes.Opened) toDevice2.Handler.OpenCommunications(); };
            // Packets from Device1 that arrive before the second leg is open are dropped.
            toDevice1.Handler.PacketRecevied += (s, p) => { if (toDevice2.Handler.PortsAlreadyOpen) toDevice2.Handler.SendData(p.Data); };
            toDevice2.Handler.PacketRecevied += (s, p) => toDevice1.Handler.SendData(p.Data);
            toDevice1.Handler.OpenCommunications();

            using (var device1 = new TcpClient("127.0.0.1", listenPort))
            using (var device2Side = device2.AcceptTcpClient())
            {
                // Device1 must not write before this, or its data would be dropped.
                toDevice2.NextEvent(ConnectionEventTypes.Opened);
                Link.Write(device1.GetStream(), "UP");
                Assert.Equal("UP", Link.Read(device2Side.GetStream(), 2));
                Link.Write(device2Side.GetStream(), "DOWN");
                Assert.Equal("DOWN", Link.Read(device1.GetStream(), 4));
            }
            toDevice1.Handler.CloseCommunications();
            toDevice2.Handler.CloseCommunications();
            device2.Stop();
        }

        [Fact]
        public void PortsInUseAndRefusedConnectionsAreReportedAsEvents()
        {
            var taken = new TcpListener(IPAddress.Any, 0);
            taken.Start();
            int port = ((IPEndPoint)taken.LocalEndpoint).Port;

            var listen = new Link(new CommunicationSimulatorSettings());
            listen.Handler.TCP_Listen_SetupCommunications(port);
            listen.Handler.OpenCommunications();
            // The main form restarts listening after ForcedClosed unless the code is "address in use".
            Assert.Equal(10048, listen.NextEvent(ConnectionEventTypes.ForcedClosed).errorCode);

            // 192.0.2.1 is a documentation address, which no adapter here has.
            var udp = new Link(new CommunicationSimulatorSettings());
            udp.Handler.UDP_SetupCommunications(Link.FreeTcpPort(), "192.0.2.1", 0, "127.0.0.1");
            // Binding to an address no adapter has fails. OpenCommunications returns false and
            // raises an Error event.
            Assert.False(udp.Handler.OpenCommunications());
            Assert.Contains("Could not bind", udp.NextEvent(ConnectionEventTypes.Error).Message);

            // With the listener stopped the port refuses connections. The handler reports this as
            // ConnectionTimeout and stays closed.
            taken.Stop();
            var connect = new Link(new CommunicationSimulatorSettings());
            connect.Handler.TCP_Connect_SetupCommunications("127.0.0.1", port);
            connect.Handler.OpenCommunications();
            connect.NextEvent(ConnectionEventTypes.ConnectionTimeout);
            Assert.False(connect.Handler.PortsAlreadyOpen);
        }

        [Fact]
        public void ConnectionsResetByThePeerAreReportedAsForcedClosed()
        {
            var (listen, client) = ListenAndConnect(new CommunicationSimulatorSettings());
            // Lingering on with a zero timeout makes Close send a reset instead of a normal
            // shutdown.
            client.LingerState = new LingerOption(true, 0);
            client.Client.Close();
            listen.NextEvent(ConnectionEventTypes.ForcedClosed);
            Assert.False(listen.Handler.PortsAlreadyOpen);
            listen.Handler.CloseCommunications();

            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var connect = new Link(new CommunicationSimulatorSettings());
            connect.Handler.TCP_Connect_SetupCommunications("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port);
            connect.Handler.OpenCommunications();
            // The same reset, this time sent from the server side.
            using (var peer = server.AcceptSocket())
            {
                connect.NextEvent(ConnectionEventTypes.Opened);
                peer.LingerState = new LingerOption(true, 0);
            }
            connect.NextEvent(ConnectionEventTypes.ForcedClosed);
            Assert.False(connect.Handler.PortsAlreadyOpen);
            connect.Handler.CloseCommunications();
            server.Stop();
        }

        [Fact]
        public void SerialPortSendsAndReceivesThroughAPseudoTerminal()
        {
            // The link opens the path plus "A", and the test plays the device on the path plus
            // "B".
            string port = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var socat = Link.PseudoTerminalPair(port);
            try
            {
                using (var device = new FileStream(port + "B", FileMode.Open, FileAccess.ReadWrite))
                {
                    var settings = new CommunicationSimulatorSettings() { Serial_Port_Name = port + "A", Receive_End_Mode = ReceiveTermMode.STX_ETX_Bytes };
                    var link = new Link(settings);
                    link.Handler.Serial_SetupCommunications(settings.Serial_Port_Name, settings.Serial_BaudRate, settings.Serial_DataBits, settings.Serial_Parity, settings.Serial_StopBits, settings.Serial_Handshake);

                    Assert.True(link.Handler.OpenCommunications(), "Opening a pty needs stubs/PtyModemLines preloaded (tests/run does it).");
                    link.NextEvent(ConnectionEventTypes.Opened);
                    device.Write(Link.Latin1.GetBytes("OK\r"), 0, 3);
                    device.Flush();
                    Assert.Equal("OK\r", link.NextMessage());

                    link.Handler.SendData(Link.Latin1.GetBytes("AT"), true);
                    var received = new byte[3];
                    // Read may return fewer bytes than asked for, so it loops until all three have
                    // arrived.
                    for (int read = 0; read < 3;) read += device.Read(received, read, 3 - read);
                    Assert.Equal("AT\r", Link.Latin1.GetString(received));
                    link.Handler.CloseCommunications();
                    link.NextEvent(ConnectionEventTypes.Closed);
                }
            }
            finally
            {
                // Killed in finally, so the process never outlives a failing test.
                socat.Kill();
            }
        }

        [Fact]
        public void UdpExchangesDatagramsWithAPeer()
        {
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = Link.FreeTcpPort();
                var link = new Link(new CommunicationSimulatorSettings() { Receive_End_Mode = ReceiveTermMode.STX_ETX_Bytes });
                link.Handler.UDP_SetupCommunications(port, "127.0.0.1", ((IPEndPoint)peer.Client.LocalEndPoint).Port, "127.0.0.1");
                Assert.True(link.Handler.OpenCommunications());

                peer.Send(Link.Latin1.GetBytes("HI\r"), 3, new IPEndPoint(IPAddress.Loopback, port));
                Assert.Equal("HI\r", link.NextMessage());
                link.Handler.SendData(Link.Latin1.GetBytes("YO"), true);
                IPEndPoint from = null;
                // Without a timeout, a lost reply would hang the test.
                peer.Client.ReceiveTimeout = 5000;
                Assert.Equal("YO\r", Link.Latin1.GetString(peer.Receive(ref from)));
                // Replies leave from the bound local port.
                Assert.Equal(port, from.Port);
                link.Handler.CloseCommunications();
            }
        }

        [Fact]
        public void VariableSyncReachesAnotherSimulatorOverMulticast()
        {
            // Two handlers set up as the main form sets up its variable synchroniser, on a group
            // of their own (tests/run routes multicast through lo).
            int port = Link.FreeTcpPort();
            // Both handlers use the same group and port, so what one sends the other receives.
            var simulators = Enumerable.Range(0, 2).Select(i => new Link(new CommunicationSimulatorSettings() { Receive_End_Mode = ReceiveTermMode.Packet })).ToList();
            foreach (var simulator in simulators)
            {
                simulator.Handler.UDP_SetupCommunications(port, "239.255.0.1", port, "239.255.0.1");
                Assert.True(simulator.Handler.OpenCommunications());
            }

            // In Packet mode this one datagram arrives as a single message.
            simulators[0].Handler.SendData(Link.Latin1.GetBytes("{\"LocalId\":\"1\",\"VaribleList\":[{\"Name\":\"V\",\"Value\":\"7\"}]}\r"));
            Assert.Contains("\"Value\":\"7\"", simulators[1].NextMessage());
            simulators.ForEach(simulator => simulator.Handler.CloseCommunications());
        }

        [Fact]
        public void CanModeOpensTheAdapterAndCarriesFramesToTheBus()
        {
            var settings = new CommunicationSimulatorSettings() { CAN_Device_ID = LoopbackCanDevice.LoopbackHardwareID };
            var link = new Link(settings);
            link.Handler.CANBus = settings.CanBus;
            link.Handler.CAN_SetupCommunications(settings.CAN_Device_ID, settings.CAN_Channel_1_Baud, "", settings.CAN_Channel_2_Baud, "");

            link.Handler.OpenCommunications();
            Assert.Contains("CAN Device Open", link.NextEvent(ConnectionEventTypes.Opened).Message);
            // h7FF is 2047, the highest 11-bit ID. Channel 2 accepts frames here.
            link.Handler.CanDevice.TransmitMessage("2", "h7FF", new byte[] { 1 });
            link.Handler.CanDevice.ReadMessages();
            Assert.Equal("2047", settings.CanBus.CanMessages.Single().MessageId);

            link.Handler.CloseCommunications();
            link.NextEvent(ConnectionEventTypes.Closed);
            // Closing the link closes the CAN device as well.
            Assert.False(link.Handler.CanDevice.IsOpen);
        }
    }
}
