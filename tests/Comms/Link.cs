using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Common;
using Common_DataTypes;
using CommunicationsHandlerSystem;

namespace Tests.Comms
{
    /// <summary>
    /// A communications handler set up from simulator settings as the main form sets it up, with
    /// what it raises collected.
    /// </summary>
    internal class Link
    {
        public static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        public readonly CommunicationsHandler Handler = new CommunicationsHandler();
        public readonly BlockingCollection<MessagePacket> Messages = new BlockingCollection<MessagePacket>();
        public readonly BlockingCollection<DataPacket> Packets = new BlockingCollection<DataPacket>();
        public readonly BlockingCollection<ConnectionArgs> Events = new BlockingCollection<ConnectionArgs>();
        public readonly BlockingCollection<byte[]> BufferTimeouts = new BlockingCollection<byte[]>();

        public Link(CommunicationSimulatorSettings settings)
        {
            Handler.StartTerminatorsForSending = Utilities.BracketsToBytes(settings.Send_Start_Chars, settings.Bracket_DataType);
            Handler.EndTerminatorsForSending = Utilities.BracketsToBytes(settings.Send_End_Chars, settings.Bracket_DataType);
            Handler.StartTerminatorsForReading = Utilities.BracketsToBytes(settings.Receive_Start_Chars, settings.Bracket_DataType);
            Handler.EndTerminatorsForReading = Utilities.BracketsToBytes(settings.Receive_End_Chars, settings.Bracket_DataType);
            Handler.RegExPatternForMessageDetection = settings.MessageDetection_RegEx;
            Handler.ReceiveTermMode = settings.Receive_End_Mode;
            Handler.Term_Byte_Count = settings.Termination_ByteCount;
            Handler.TerminatorTimeout = settings.Receive_End_Timeout;
            Handler.BufferCheckTimeout = settings.Buffer_Timeout;
            Handler.MessageReceived += (s, m) => Messages.Add(m);
            Handler.PacketRecevied += (s, p) => Packets.Add(p);
            Handler.ConnectionEvents += (s, e) => Events.Add(e);
            Handler.BufferHasDataTimeout += (s, d) => BufferTimeouts.Add(d);
        }

        public string NextMessage()
        {
            Assert(Messages.TryTake(out MessagePacket message, 5000), "no message");
            return Latin1.GetString(message.Data);
        }

        public ConnectionArgs NextEvent(ConnectionEventTypes type)
        {
            ConnectionArgs args;
            do
            {
                Assert(Events.TryTake(out args, 5000), "no " + type + " event");
            } while (args.connectionEventTypes != type);
            return args;
        }

        private static void Assert(bool condition, string message)
        {
            if (!condition) throw new TimeoutException(message);
        }

        /// <summary>
        /// socat joins two pseudo terminals, path + "A" and path + "B", as a serial cable would.
        /// </summary>
        public static System.Diagnostics.Process PseudoTerminalPair(string path)
        {
            var socat = System.Diagnostics.Process.Start("socat", "pty,raw,echo=0,link=" + path + "A pty,raw,echo=0,link=" + path + "B");
            for (int i = 0; (i < 50) && !System.IO.File.Exists(path + "B"); i++) System.Threading.Thread.Sleep(100);
            return socat;
        }

        public static int FreeTcpPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string Read(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            stream.ReadTimeout = 5000;
            for (int read = 0; read < count;)
            {
                read += stream.Read(buffer, read, count - read);
            }
            return Latin1.GetString(buffer);
        }

        public static void Write(NetworkStream stream, string text)
        {
            var bytes = Latin1.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
