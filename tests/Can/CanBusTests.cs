/*
 * Checks the CAN side of the simulator. The tests cover reading a DBC file into descriptors,
 * rendering a watched bit slice as each data type, and the transmit generators. They also cover
 * parsing ids typed into the transmit grid, the loopback device feeding a CanBus and its
 * statistics, and reloading a bus from XML. Message ids come out as decimal text, with a trailing
 * x for an extended id. The generator test swaps the shared simulator variables, so it holds
 * VariablesLock.Instance.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using CanCommunication;
using Common;
using Xunit;

namespace Tests.Can
{
    public class CanBusTests
    {
        [Fact]
        public void DbcFileGivesMessagesSignalsCommentsAndTypes()
        {
            string path = Path.GetTempFileName();
            // Each SG_ line follows the DBC layout start|length@order sign (factor,offset)
            // [min|max] unit. In it, @1 is little-endian, @0 big-endian, + unsigned and - signed;
            // SIG_VALTYPE_ 1 marks a 32-bit float.
            File.WriteAllText(path, string.Join("\n",
                "VERSION \"\"",
                "BO_ 256 Engine: 8 ECU",
                " SG_ Speed : 0|16@1+ (0.1,0) [0|6553.5] \"km/h\" Dash",
                " SG_ Temp : 16|8@1- (1,-40) [-40|215] \"degC\" Dash",
                "",
                "BO_ 2147484320 Gearbox: 8 TCU",
                " SG_ Mode : 0|4@0+ (1,0) [0|15] \"\" Dash",
                " SG_ Torque : 8|32@1- (1,0) [0|0] \"Nm\" Dash",
                "",
                "CM_ BO_ 256 \"Engine data\";",
                "CM_ SG_ 2147484320 Mode \"Operating mode\";",
                "SIG_VALTYPE_ 2147484320 Torque : 1;",
                ""));
            var dbc = new CanBusDescriptorFileDbc();
            var culture = Thread.CurrentThread.CurrentCulture;
            // A culture with a decimal comma reads the file's dot decimals all the same.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");

            dbc.LoadFile(path);
            dbc.LoadFile(path);
            // Restored right after loading, before any assert can throw and leave de-DE on the
            // thread.
            Thread.CurrentThread.CurrentCulture = culture;

            // BO_ 2147484320 has bit 31 set, the DBC flag for an extended id; clearing it leaves
            // 672, listed as 672x.
            Assert.Equal(new[] { "256", "672x" }, dbc.MessageDescriptors.Select(m => m.MessageID));
            Assert.Equal("Engine data", dbc.MessageDescriptors[0].Comment);
            // Reloading does not repeat the signals.
            Assert.Equal(4, dbc.SignalDescriptors.Count);
            var speed = dbc.GetSignalInfo("256", "Speed");
            // Speed is 16 unsigned little-endian bits, so UInt16 is expected; Temp's 8 signed bits
            // give SInt8.
            Assert.Equal((0, 16, "LSB", 0.1, 6553.5, "km/h", CanBusDataType.UInt16), (speed.StartBit, speed.Length, speed.ByteOrder, speed.Factor, speed.Max, speed.Unit, speed.RenderDataType));
            Assert.Equal(CanBusDataType.SInt8, dbc.GetSignalInfo("256", "Temp").RenderDataType);
            var mode = dbc.GetSignalInfo("672x", "Mode");
            // The 4-bit big-endian Mode is expected as RawBin, and its Dlc of 8 comes from the BO_
            // line's size.
            Assert.Equal(("MSB", CanBusDataType.RawBin, "Operating mode", 8), (mode.ByteOrder, mode.RenderDataType, mode.Comment, mode.MessageDescriptor.Dlc));
            // Torque is declared signed, but SIG_VALTYPE_ 1 makes it Float32.
            Assert.Equal(CanBusDataType.Float32, dbc.GetSignalInfo("672x", "Torque").RenderDataType);
            File.Delete(path);
        }

        [Theory]
        [InlineData("A5-00-FF-FF-00-00-80-3F", 0, 64, CanBusDataType.RawHex, "LSB", 1, "A5-00-FF-FF-00-00-80-3F")]
        [InlineData("A5", 4, 4, CanBusDataType.RawHex, "LSB", 1, "0a")]
        [InlineData("A5", 0, 3, CanBusDataType.RawDec, "LSB", 1, "5")]
        [InlineData("A5", 0, 4, CanBusDataType.RawBin, "LSB", 1, "1010")]
        [InlineData("A5", 7, 1, CanBusDataType.RawBit, "LSB", 1, "1")]
        [InlineData("A5", 6, 4, CanBusDataType.RawBin, "LSB", 1, "")]
        [InlineData("00-A5", 8, 8, CanBusDataType.RawDec, "LSB", 1, "165")]
        [InlineData("40-04-00-00-00-00-00-00", 0, 64, CanBusDataType.Float64, "MSB", 1, "2.5")]
        [InlineData("FF-FF-FF-FF-FF-FF-FF-FF", 0, 64, CanBusDataType.SInt64, "LSB", 1, "-1")]
        [InlineData("00-00-00-00-00-00-00-01", 0, 64, CanBusDataType.UInt64, "MSB", 1, "1")]
        [InlineData("00-00-80-3F", 0, 32, CanBusDataType.Float32, "LSB", 1, "1")]
        [InlineData("FF-FF-FF-FE", 0, 32, CanBusDataType.SInt32, "MSB", 1, "-2")]
        [InlineData("FF-FF-00-00", 0, 32, CanBusDataType.UInt32, "LSB", 1, "65535")]
        [InlineData("A5-00", 0, 16, CanBusDataType.SInt16, "MSB", 1, "-23296")]
        [InlineData("A5-00", 0, 16, CanBusDataType.UInt16, "LSB", 1, "165")]
        [InlineData("A5", 0, 8, CanBusDataType.SInt8, "LSB", 1, "-91")]
        [InlineData("A5", 0, 8, CanBusDataType.UInt8, "LSB", 0.5, "82.5")]
        [InlineData("3F", 0, 8, CanBusDataType.Ascii, "LSB", 1, "?")]
        [InlineData("00-00-60-40", 0, 64, CanBusDataType.RawHex, "LSB", 1, "00-00-60-40")]
        public void WatchedSliceIsRenderedAsItsDataType(string payload, int startBit, int length, CanBusDataType dataType, string byteOrder, double gain, string expected)
        {
            var frame = new CanRxMessage() { ChannelNumber = "1", MessageId = "256", RawBytes = payload.HexStringToByteArray() };

            // startBit counts from the lowest bit of the first byte. On A5 (10100101), bits 0 to 2
            // are 101, so RawDec gives 5, and bits 4 to 7 give RawHex 0a. RawBin lists bit 0
            // first, so bits 0 to 3 read 1010, and a 4-bit slice from bit 6 runs past the byte and
            // renders empty. With MSB, A5-00 as SInt16 is 0xA500 = 42240 - 65536 = -23296; with
            // LSB, UInt16 reads 0x00A5 = 165. UInt8 with Gain 0.5 gives 165 × 0.5 = 82.5.
            var watched = new RenderableCanMessage(frame, startBit, length, dataType, byteOrder, "") { Gain = gain };

            // A 64-bit RawHex slice over a 4-byte payload shows just the 4 bytes present.
            Assert.Equal(expected, watched.DataAsString);
        }

        [Fact]
        public void TransmitGeneratorsMakeWavesAndCloneReceivedFrames()
        {
            lock (VariablesLock.Instance)
            {
                // A fresh variable list is installed and Hz is set, so %Hz% in the sine's Data
                // resolves to 0.001.
                Utilities.SimulatorVariablesReference = new SyncList<AutoResponseStaticVariable>();
                Utilities.SetSimulatorVariableValue("Hz", "0.001");
                var bus = new CanBus();
                var sine = new CanTxMessage() { DataType = "UInt16", Function = "SineWave", Data = "%Hz%,10,30" };
                var square = new CanTxMessage() { DataType = "UInt16", Function = "SquareWave", Data = "0.001,10,30" };
                // 2_h1A0x names channel 2 and message 0x1A0 = 416, extended, which is the frame
                // added below as 416x.
                var clone = new CanTxMessage() { DataType = "RawHex", Function = "CloneChannel", Data = "2_h1A0x" };
                bus.CanTxMessages.Add(sine);
                bus.CanTxMessages.Add(square);
                bus.CanTxMessages.Add(clone);
                bus.AddOrUpdateCanMessage(new CanRxMessage() { ChannelNumber = "2", MessageId = "416x", RawBytes = new byte[] { 7, 8 } });

                // At the start of a slow wave the sine is at its middle and the square at its top.
                Assert.Equal(new byte[] { 20, 0 }, sine.DataFromGenerator);
                // The 10 and 30 in Data bound both waves, giving a middle of 20 and a top of 30,
                // each written as a UInt16 low byte first.
                Assert.Equal(new byte[] { 30, 0 }, square.DataFromGenerator);
                Assert.Equal(new byte[] { 7, 8 }, clone.DataFromGenerator);
            }
        }

        [Fact]
        public void FramesTheTransmitGridCannotSendAreRejected()
        {
            // Ids without h stay decimal text. h marks hex, may be followed by a space and yields
            // decimal, so h 100 becomes 256 and h2DFx becomes 735x.
            Assert.Equal("555", CanFrame.Parse("1", "555", new byte[0]).MessageId);
            Assert.Equal("735x", CanFrame.Parse("2", "h2DFx", new byte[8]).MessageId);
            Assert.Equal("256", CanFrame.Parse("1", "h 100", new byte[1]).MessageId);
            // Rejected in turn: a channel that is no number, and h800 = 2048, past 0x7FF, the
            // largest 11-bit standard id. Also rejected are a G that is no digit and 9 data bytes,
            // where a classic CAN frame carries at most 8.
            Assert.Throws<ArgumentException>(() => CanFrame.Parse("one", "555", new byte[0]));
            Assert.Throws<ArgumentException>(() => CanFrame.Parse("1", "h800", new byte[0]));
            Assert.Throws<ArgumentException>(() => CanFrame.Parse("1", "55G", new byte[0]));
            Assert.Throws<ArgumentException>(() => CanFrame.Parse("1", "555", new byte[9]));
        }

        [Fact]
        public void LoopbackDeviceFeedsTransmittedFramesToTheBusAndItsStatistics()
        {
            var bus = new CanBus();
            var known = CanDeviceRegistry.Discover().Devices.Single(d => d.HardwareID == LoopbackCanDevice.LoopbackHardwareID);
            Assert.Equal(new[] { 1, 2 }, known.Channels.Select(c => c.Number));
            ICanDevice device = CanDeviceRegistry.Create(known.HardwareID);
            device.CanBus = bus;
            Assert.True(device.Open(device.HardwareID));
            // Only channel 1 is enabled; the transmit on channel 2 below throws ArgumentException.
            device.Configure(new System.Collections.Generic.List<CanChannelConfiguration>
            {
                new CanChannelConfiguration() { Number = 1, BaudRate = 500000, Enabled = true },
                new CanChannelConfiguration() { Number = 2, BaudRate = 500000, Enabled = false }
            });

            device.TransmitMessage("1", "h100", new byte[] { 1, 2 });
            device.TransmitMessage("1", "555x", new byte[] { 3 });
            device.TransmitMessage("1", "h100", new byte[] { 4, 5 });
            Assert.Throws<ArgumentException>(() => device.TransmitMessage("2", "1", new byte[0]));
            device.ReadMessages();

            // The bus keeps one entry per id, so the second h100 frame replaces the first: 256
            // appears once and holds 4, 5.
            Assert.Equal(new[] { "256", "555x" }, bus.CanMessages.Select(m => m.MessageId));
            Assert.Equal(new byte[] { 4, 5 }, bus.CanMessages[0].RawBytes);
            // Three sends count as 3 transmitted and 3 received. The one failing call, on channel
            // 2, goes with the single error.
            Assert.Equal(3, bus.CanBusStatistics.GetStatisticAsInt("Messages Tx Total"));
            Assert.Equal(3, bus.CanBusStatistics.GetStatisticAsInt("Messages Rx Total"));
            Assert.Equal(1, bus.CanBusStatistics.GetStatisticAsInt("Errors Total"));
            device.Close();
            Assert.False(device.IsOpen);
        }

        [Fact]
        public void SavedBusLoadsBackWithOneSetOfStatistics()
        {
            var serializer = new XmlSerializer(typeof(CanBus));
            var text = new StringWriter();
            serializer.Serialize(text, new CanBus());

            var loaded = (CanBus)serializer.Deserialize(new StringReader(text.ToString()));

            // XmlSerializer runs the default constructor before filling collection properties.
            // Whatever the constructor puts into CanBusStatistics could therefore be joined by the
            // saved copies, and a count of 10 shows a single set.
            Assert.Equal(10, loaded.CanBusStatistics.Count);
        }
    }
}
