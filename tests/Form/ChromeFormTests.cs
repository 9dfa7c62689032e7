using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using CanCommunication;
using Common;
using Common_DataTypes;
using CommunicationSimulator;
using CommunicationsHandlerSystem;
using Tests.Comms;
using Xunit;

namespace Tests.Form
{
    /// <summary>
    /// The main window as the program builds it, reached through its own private members.
    /// </summary>
    public class MainWindow : IDisposable
    {
        public readonly ChromeForm Form = new ChromeForm();

        public MainWindow()
        {
            RemoveWhatTheFormKeepsBesideTheTestHost();
            // The form and its message window marshal work from the links' threads to their own
            // thread, which needs the window handles that showing them gives in the program.
            _ = Form.Handle;
            Call("MainForm_Load", Form, EventArgs.Empty);
            _ = Field<CommunicationsDockableWindow>("mCommunicationsDockableWindow").OutputWindow.Handle;
        }

        public T Field<T>(string name) => (T)typeof(ChromeForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);

        public void SetField(string name, object value) => typeof(ChromeForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, value);

        public object Call(string name, params object[] arguments)
        {
            try
            {
                return typeof(ChromeForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, arguments);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public void Dispose()
        {
            // The program's one form listens to scripts until the process ends; a test's form stops with it.
            Utilities.WriteToOutputWindowEvent -= (Action<string>)Delegate.CreateDelegate(typeof(Action<string>), Form, "Utilities_ScriptWriteToOutputWindow");
            Form.Dispose();
            RemoveWhatTheFormKeepsBesideTheTestHost();
        }

        /// <summary>
        /// The form keeps its layout, last file and script builds beside the executable, which
        /// here is the SDK's test host: no run may load what another left there.
        /// </summary>
        private static void RemoveWhatTheFormKeepsBesideTheTestHost()
        {
            string folder = Path.GetDirectoryName(Application.ExecutablePath);
            File.Delete(Path.Combine(folder, "CommunicationsSimulatorDesktop.settings"));
            File.Delete(Path.Combine(folder, "CommunicationsSimulatorLocalInstance.settings"));
            if (Directory.Exists(Path.Combine(folder, "temp")))
            {
                Directory.Delete(Path.Combine(folder, "temp"), true);
            }
        }
    }

    [Collection("WinForms")]
    public class ChromeFormTests : IClassFixture<MainWindow>
    {
        private readonly MainWindow mWindow;

        public ChromeFormTests(MainWindow window)
        {
            mWindow = window;
        }

        [Theory]
        [InlineData("RawHex", "12-34", 2, 0, "LSB", 1, 0, "12-34")]
        [InlineData("RawDec", "1 2 3", 3, 0, "LSB", 1, 0, "01-02-03")]
        [InlineData("RawBin", "101", 2, 3, "LSB", 1, 0, "28-00")]
        [InlineData("SInt16", "160", 8, 4, "LSB", 1, 0, "00-0A-00-00-00-00-00-00")]
        [InlineData("SInt16", "160", 2, 0, "MSB", 1, 0, "00-A0")]
        [InlineData("UInt8", "50", 1, 0, "LSB", 0.5, 10, "50")]
        [InlineData("Ascii", "AB", 2, 0, "LSB", 1, 0, "42-41")]
        public void CanRowsAreSentAsThePayloadsTheyDescribe(string dataType, string data, int dlc, int startBit, string byteOrder, double gain, double offset, string payload)
        {
            var handler = OpenLoopbackCan();
            string id = (1 + Array.IndexOf(new[] { "RawHex", "RawDec", "RawBin", "SInt16", "UInt8", "Ascii" }, dataType) * 10 + dlc).ToString();

            mWindow.Call("BuildAndTransmitCanRow", new CanTxMessage() { ChannelNumber = "1", MessageId = id, DataType = dataType, Data = data, Dlc = dlc, StartBit = startBit, ByteOrder = byteOrder, Gain = gain, Offset = offset, Function = "None" });
            handler.CanDevice.ReadMessages();

            Assert.Equal(payload, BitConverter.ToString(mWindow.Field<CanBus>("mCanBus").CanMessages.Single(m => m.MessageId == id).RawBytes));
        }

        private CommunicationsHandler OpenLoopbackCan()
        {
            var handler = mWindow.Field<CommunicationsHandler>("mCommunicationsHandler1");
            if (handler.CanDevice == null)
            {
                handler.CAN_SetupCommunications(LoopbackCanDevice.LoopbackHardwareID, "500000", "", "500000", "");
                handler.OpenCommunications();
            }
            return handler;
        }

        [Fact]
        public void WatchAsOnBytesSelectedInAnEditedCanCellWatchesThem()
        {
            var handler = OpenLoopbackCan();
            mWindow.Call("BuildAndTransmitCanRow", new CanTxMessage() { ChannelNumber = "1", MessageId = "768", DataType = "RawHex", Data = "11-22-33-44", Dlc = 4, ByteOrder = "LSB", Gain = 1, Function = "None" });
            handler.CanDevice.ReadMessages();
            var bus = mWindow.Field<CanBus>("mCanBus");
            var grid = mWindow.Field<CanReceiveDockableWindow>("mCanReceiveDockableWindow").DataGridView;
            grid.CurrentCell = grid.Rows[bus.CanMessages.IndexOf(bus.CanMessages.Single(m => m.MessageId == "768"))].Cells["DATA"];
            grid.BeginEdit(false);
            var text = (TextBox)grid.EditingControl;
            text.SelectAll();
            Action rightClick = () => typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(text, new object[] { new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0) });

            rightClick();
            // Mono keeps a text box's own menu where the ContextMenu property hides it, and shows it on the press, before the strip.
            Assert.Null(typeof(Control).GetField("context_menu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(text));
            text.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text.StartsWith("UnSigned Integer 32 (MSB)")).PerformClick();
            Assert.Equal("287454020", bus.CanMessagesWatchList.Last().DataAsString);

            // The edit ends; the old editing control still gets the next right click.
            grid.CancelEdit();
            grid.EndEdit();
            rightClick();
        }

        [Fact]
        public void ASavedSimulatorOpensAgainWithItsSettings()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".Simulator");
            mWindow.Call("toolStripButton_NewFile_Click", null, EventArgs.Empty);
            var settings = mWindow.Field<CommunicationSimulatorSettings>("mSimulatorSettings");
            settings.Communication_Type = global::Common.CommunicationType.TCP_Listen;
            settings.TCP_Port = 4321;
            settings.Device_Commands.Add(new global::Common.DeviceCommand() { Name = "Reset", SendText = "RST" });
            mWindow.SetField("mCurrentFullPathForSimulator", file);

            mWindow.Call("toolStripButton_Save_Click", "", EventArgs.Empty);
            mWindow.Call("toolStripButton_NewFile_Click", null, EventArgs.Empty);
            Assert.Equal(10000, mWindow.Field<CommunicationSimulatorSettings>("mSimulatorSettings").TCP_Port);
            Assert.True((bool)mWindow.Call("LoadSimulatorFile", file));

            var loaded = mWindow.Field<CommunicationSimulatorSettings>("mSimulatorSettings");
            Assert.Equal((global::Common.CommunicationType.TCP_Listen, 4321, "RST"), (loaded.Communication_Type, loaded.TCP_Port, loaded.Device_Commands.Single().SendText));

            // A file that is not a simulator loads the defaults and says so.
            File.WriteAllText(file, "<CommunicationSimulatorSettings><XMLFileVersion>");
            Assert.False((bool)mWindow.Call("LoadSimulatorFile", file));
            Assert.Contains("Could not load simulator file: " + file, mWindow.Field<CommunicationsDockableWindow>("mCommunicationsDockableWindow").OutputWindow.Text);
            File.Delete(file);
        }

        [Fact]
        public void CanTransmitRowsOfAFileReachTheTransmitWindow()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".Simulator");
            var settings = new CommunicationSimulatorSettings() { Communication_Type = global::Common.CommunicationType.CAN };
            settings.CanBus.CanTxMessages.Add(new CanTxMessage() { ChannelNumber = "1", MessageId = "h100", DataType = "RawHex", Data = "01", Dlc = 1, Notes = "start" });
            using (var writer = new StreamWriter(file))
            {
                new System.Xml.Serialization.XmlSerializer(typeof(CommunicationSimulatorSettings)).Serialize(writer, settings);
            }

            Assert.True((bool)mWindow.Call("LoadSimulatorFile", file));

            var grid = mWindow.Field<CanTransmitDockableWindow>("mCanTransmitDockableWindow").DataGridView;
            var rows = (CanTxMessages)grid.DataSource;
            Assert.Equal(("h100", "start"), (rows.Single().MessageId, rows.Single().Notes));
            File.Delete(file);

            // The transmit column's header is no row to send (Windows reports a click on it; Mono's grid does not).
            mWindow.Call("MCanTransmitDataGridView_CellContentClick", grid, new DataGridViewCellEventArgs(grid.Columns["TRANSMITBUTTON"].Index, -1));
        }

        [Fact]
        public void CanRowsTheBusCannotCarryAreRefused()
        {
            Assert.Throws<ArgumentException>(() => mWindow.Call("BuildAndTransmitCanRow", new CanTxMessage() { ChannelNumber = "1", MessageId = "1", DataType = "RawHex", Data = "00", Dlc = 9, Function = "None" }));
            Assert.Throws<ArgumentException>(() => mWindow.Call("BuildAndTransmitCanRow", new CanTxMessage() { ChannelNumber = "1", MessageId = "h800", DataType = "RawHex", Data = "00", Dlc = 1, Function = "None" }));
            Assert.Throws<ArgumentException>(() => mWindow.Call("BuildAndTransmitCanRow", new CanTxMessage() { ChannelNumber = "1", MessageId = "1", DataType = "UInt8", Data = "300", Dlc = 1, Function = "None" }));
        }
    }

    [Collection("WinForms")]
    public class ChromeFormLinkTests : IClassFixture<MainWindow>
    {
        private readonly MainWindow mWindow;

        public ChromeFormLinkTests(MainWindow window)
        {
            mWindow = window;
        }

        // Connection events reach the form from the link's threads, which wait for the form's thread.
        private static void PumpUntil(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(20);
            while (!condition() && (DateTime.Now < until))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }

        private CommunicationSimulatorSettings NewTcpListenSimulator()
        {
            mWindow.Call("toolStripButton_NewFile_Click", null, EventArgs.Empty);
            var settings = mWindow.Field<CommunicationSimulatorSettings>("mSimulatorSettings");
            settings.Communication_Type = global::Common.CommunicationType.TCP_Listen;
            settings.TCP_Port = Link.FreeTcpPort();
            return settings;
        }

        [Fact]
        public void AListenerListensAgainAfterItsClientLeavesAndConnectsAgainAfterADisconnect()
        {
            int port = NewTcpListenSimulator().TCP_Port;
            var handler = mWindow.Field<CommunicationsHandler>("mCommunicationsHandler1");
            var disconnect = mWindow.Field<ToolStripButton>("toolStripButtonCloseDisconnect");
            Func<bool> listening = () => disconnect.Enabled && !handler.PortsAlreadyOpen;

            mWindow.Call("toolStripButtonOpenConnect_Click", null, EventArgs.Empty);
            for (int client = 0; client < 2; client++)
            {
                PumpUntil(listening);
                using (new TcpClient("127.0.0.1", port))
                {
                    PumpUntil(() => handler.PortsAlreadyOpen);
                }
            }
            PumpUntil(listening);

            mWindow.Call("toolStripButtonCloseDisconnect_Click", null, EventArgs.Empty);
            Assert.True(mWindow.Field<ToolStripButton>("toolStripButtonOpenConnect").Enabled && !disconnect.Enabled);
            mWindow.Call("toolStripButtonOpenConnect_Click", null, EventArgs.Empty);
            PumpUntil(listening);
            mWindow.Call("toolStripButtonCloseDisconnect_Click", null, EventArgs.Empty);
        }

        [Fact]
        public void HeartbeatsReachThePeerWhenTheLineIsIdle()
        {
            var settings = NewTcpListenSimulator();
            (settings.Heartbeat_Message, settings.Heartbeat_Message_Repeat_Time) = ("HB", 200);
            var heartbeat = mWindow.Field<ToolStripButton>("toolStripButton_Heartbeat");
            heartbeat.PerformClick();
            var handler = mWindow.Field<CommunicationsHandler>("mCommunicationsHandler1");
            mWindow.Call("toolStripButtonOpenConnect_Click", null, EventArgs.Empty);
            using (var client = new TcpClient("127.0.0.1", settings.TCP_Port))
            {
                PumpUntil(() => handler.PortsAlreadyOpen);
                Assert.True((bool)mWindow.Call("CommunicationsFormSend", "X"));
                Assert.Equal("X\rHB", Link.Read(client.GetStream(), 4));

                // Turned off, no more heartbeats come, after one that may already be on its way.
                heartbeat.PerformClick();
                Thread.Sleep(300);
                client.GetStream().Read(new byte[client.Available], 0, client.Available);
                Thread.Sleep(1000);
                Assert.Equal(0, client.Available);
                mWindow.Call("toolStripButtonCloseDisconnect_Click", null, EventArgs.Empty);
            }
        }

        [Fact]
        public void AConnectAfterAFailedOpenShowsEachDatagramOnce()
        {
            mWindow.Call("toolStripButton_NewFile_Click", null, EventArgs.Empty);
            var settings = mWindow.Field<CommunicationSimulatorSettings>("mSimulatorSettings");
            var output = mWindow.Field<CommunicationsDockableWindow>("mCommunicationsDockableWindow").OutputWindow;
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Mono shares a UDP port between sockets unless the holder refuses to.
                using (var holder = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    holder.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                    holder.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                    (settings.Communication_Type, settings.Receive_End_Mode, settings.UDP_Local_IP, settings.UDP_Receive_Port, settings.UDP_Remote_IP, settings.UDP_Destination_Port) = (global::Common.CommunicationType.UDP, global::Common.ReceiveTermMode.STX_ETX_Bytes, "127.0.0.1", ((IPEndPoint)holder.LocalEndPoint).Port, "127.0.0.1", ((IPEndPoint)peer.Client.LocalEndPoint).Port);
                    mWindow.Call("toolStripButtonOpenConnect_Click", null, EventArgs.Empty);
                    PumpUntil(() => output.Text.Contains("Could not bind"));
                }
                mWindow.Call("toolStripButtonOpenConnect_Click", null, EventArgs.Empty);
                PumpUntil(() => mWindow.Field<CommunicationsHandler>("mCommunicationsHandler1").PortsAlreadyOpen);

                peer.Send(Link.Latin1.GetBytes("ONCE\r"), 5, new IPEndPoint(IPAddress.Loopback, settings.UDP_Receive_Port));
                PumpUntil(() => output.Text.Contains("ONCE"));
                Thread.Sleep(500);
                Application.DoEvents();
                Assert.Single(Regex.Matches(output.Text, "ONCE"));
                mWindow.Call("toolStripButtonCloseDisconnect_Click", null, EventArgs.Empty);
            }
        }

        [Fact]
        public void RepeatWithNoDelayTypedSendsAtTheStoredDelay()
        {
            var settings = NewTcpListenSimulator();
            settings.RepeatValue = 0.2f;
            var window = mWindow.Field<CommunicationsDockableWindow>("mCommunicationsDockableWindow");
            mWindow.Call("toolStripButtonOpenConnect_Click", null, EventArgs.Empty);
            using (var client = new TcpClient("127.0.0.1", settings.TCP_Port))
            {
                PumpUntil(() => mWindow.Field<CommunicationsHandler>("mCommunicationsHandler1").PortsAlreadyOpen);
                (window.SendText.Text, window.RepeatDelayTextbox.Text) = ("R", "");
                mWindow.Call("CommunicationsFormRepeatButton_Click", null, EventArgs.Empty);
                PumpUntil(() => client.Available >= 4);
                mWindow.Call("CommunicationsFormRepeatButton_Click", null, EventArgs.Empty);
                Assert.Equal(("R\rR\r", "0.2"), (Link.Read(client.GetStream(), 4), window.RepeatDelayTextbox.Text));
                mWindow.Call("toolStripButtonCloseDisconnect_Click", null, EventArgs.Empty);
            }
        }

        [Fact]
        public void ASnifferDeviceIpThatIsNoAddressIsShownAndTheOtherDeviceStillFiltered()
        {
            mWindow.Call("toolStripButton_NewFile_Click", null, EventArgs.Empty);
            var settings = mWindow.Field<CommunicationSimulatorSettings>("mSimulatorSettings");
            (settings.Communication_Type, settings.Device1_IP, settings.Device2_IP) = (global::Common.CommunicationType.LAN_Sniffer, "127.0.0.1", "");
            var handler = mWindow.Field<CommunicationsHandler>("mCommunicationsHandler1");
            int shown = 0;
            using (var closer = new System.Windows.Forms.Timer() { Interval = 100 })
            {
                closer.Tick += (s, e) => Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.Modal).ToList().ForEach(f => { shown++; f.Close(); });
                closer.Start();
                mWindow.Call("UpdateSupportSystemsWithCurrentSettings", handler, false, 1);
            }
            Assert.Equal(1, shown);
            Assert.Equal(IPAddress.Loopback, handler.SourceIpFilters.First());
        }

        [Fact]
        public void SettingsLockedFromALinksThreadReachTheGridOnTheWindowsThread()
        {
            var properties = mWindow.Field<PropertyDockableWindow>("mPropertyDockableWindow");
            _ = properties.Handle; // as showing it gives in the program
            Thread setOn = null;
            EventHandler recordThread = (s, e) => setOn = Thread.CurrentThread;
            properties.Properties.SelectedObjectsChanged += recordThread;

            var link = new Thread(() => mWindow.Call("SetConnectDisconnectReadonlys", false));
            link.Start();
            PumpUntil(() => !link.IsAlive);
            properties.Properties.SelectedObjectsChanged -= recordThread;
            Assert.Same(Thread.CurrentThread, setOn);
        }

        [Fact]
        public void SerialSnifferShowsWhatBothPortsReceive()
        {
            mWindow.Call("toolStripButton_NewFile_Click", null, EventArgs.Empty);
            var settings = mWindow.Field<CommunicationSimulatorSettings>("mSimulatorSettings");
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var cables = new[] { Link.PseudoTerminalPair(path + "1"), Link.PseudoTerminalPair(path + "2") };
            try
            {
                (settings.Communication_Type, settings.Serial_Port_Name, settings.Serial2_Port_Name, settings.Receive_End_Mode) = (global::Common.CommunicationType.Serial_Sniffer, path + "1A", path + "2A", global::Common.ReceiveTermMode.STX_ETX_Bytes);
                mWindow.Call("toolStripButtonOpenConnect_Click", null, EventArgs.Empty);
                foreach (var (end, text) in new[] { ("1B", "ONE\r"), ("2B", "TWO\r") })
                {
                    using (var device = new FileStream(path + end, FileMode.Open, FileAccess.Write))
                    {
                        device.Write(Link.Latin1.GetBytes(text), 0, text.Length);
                    }
                }
                var output = mWindow.Field<CommunicationsDockableWindow>("mCommunicationsDockableWindow").OutputWindow;
                PumpUntil(() => output.Text.Contains("ONE") && output.Text.Contains("TWO"));
                mWindow.Call("toolStripButtonCloseDisconnect_Click", null, EventArgs.Empty);
            }
            finally
            {
                Array.ForEach(cables, cable => cable.Kill());
            }
        }
    }
}
