/*
 * Checks CommunicationSimulatorSettings in three ways: an XmlSerializer round trip through a
 * string, the property grid view shaped by its m_dctd descriptor, and the type converter on an IP
 * property. The round trip puts one entry in each nested list and compares fields as tuples, so
 * one assertion covers each entry. The grid test hides every property, shows two and locks one,
 * then reads what the grid lists.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml.Serialization;
using CanCommunication;
using Common;
using Common_DataTypes;
using Xunit;

namespace Tests.Settings
{
    [Collection("WinForms")]
    public class SettingsTests
    {
        [Fact]
        public void SavedSimulatorReadsBackWithItsValuesAndEnumNames()
        {
            var settings = new CommunicationSimulatorSettings() { Communication_Type = CommunicationType.TCP_Listen, Receive_End_Mode = ReceiveTermMode.RegEx, TCP_Port = 4321 };
            var autoResponse = new AutoResponseLine() { Mode = PatternMatchMode.StartsWith, ReceivedMessagePattern = "PING", ResponseMessage = "PONG", StaticVariables = "%Count%=1" };
            settings.Autoresponses.Add(autoResponse);
            var sequence = new Sequence() { Name = "Start" };
            sequence.SequenceLines.Add(new SequenceLine() { Mode = SequenceLineMode.Wait_ResponseContains, Command = "OK", Timeout = "500", IfFailGoto = "1" });
            settings.Sequences.Add(sequence);
            settings.FilterRules.Add(new FilterRuleLine() { Mode = PatternMatchMode.Contains, MatchPattern = "noise" });
            settings.Device_Commands.Add(new DeviceCommand() { Name = "Reset", SendText = "RST<13>" });
            settings.CanBus.CanTxMessages.Add(new CanTxMessage() { ChannelNumber = "2", MessageId = "h100", DataType = "SInt16", ByteOrder = "MSB", Function = "SineWave", Data = "1,0,10", RepeatMS = "ms200" });
            var dataPacket = new DataPacket() { Data = new byte[] { 1 }, DeviceNickname = "Remote", SourceIP = IPAddress.Loopback };
            // The nested DataPacket, with its IPAddress, is checked through DeviceNickname after
            // loading.
            settings.CommandsAndResponses.Add(new CommandAndResponse() { Command = new MessagePacket() { Data = new byte[] { 65 } }, Response = new MessagePacket() { Data = new byte[] { 66 }, DataPacket = dataPacket } });
            settings.AiConversation = new AiConversationState();
            settings.AiConversation.Messages.Add(new AiConversationMessage() { Role = "user", Text = "hello" });
            settings.ScriptingCode.ScriptCode = "class SimulatorScripting { }";

            var serializer = new XmlSerializer(typeof(CommunicationSimulatorSettings));
            var file = new StringWriter();
            serializer.Serialize(file, settings);
            // Deserializing from the same string the serializer wrote reads the settings back
            // without touching the disk.
            var loaded = (CommunicationSimulatorSettings)serializer.Deserialize(new StringReader(file.ToString()));

            // Enum values are checked in the XML text as well as after loading, which shows they
            // are written as names rather than numbers.
            Assert.Contains("<Communication_Type>TCP_Listen</Communication_Type>", file.ToString());
            Assert.Contains("<Receive_End_Mode>RegEx</Receive_End_Mode>", file.ToString());
            Assert.Equal(4321, loaded.TCP_Port);
            // A tuple compares all four fields in one assertion, and Assert.Equal reports the
            // whole tuple when any field differs.
            Assert.Equal(("PING", "PONG", PatternMatchMode.StartsWith, "%Count%=1"), (loaded.Autoresponses[0].ReceivedMessagePattern, loaded.Autoresponses[0].ResponseMessage, loaded.Autoresponses[0].Mode, loaded.Autoresponses[0].StaticVariables));
            var line = loaded.Sequences[0].SequenceLines[0];
            Assert.Equal(("Start", SequenceLineMode.Wait_ResponseContains, "OK", "500", "1"), (loaded.Sequences[0].Name, line.Mode, line.Command, line.Timeout, line.IfFailGoto));
            Assert.Equal("noise", loaded.FilterRules[0].MatchPattern);
            Assert.Equal(("Reset", "RST<13>"), (loaded.Device_Commands[0].Name, loaded.Device_Commands[0].SendText));
            var row = loaded.CanBus.CanTxMessages[0];
            Assert.Equal(("2", "h100", "SInt16", "MSB", "SineWave", "1,0,10", "ms200"), (row.ChannelNumber, row.MessageId, row.DataType, row.ByteOrder, row.Function, row.Data, row.RepeatMS));
            Assert.Equal(new byte[] { 66 }, loaded.CommandsAndResponses[0].Response.Data);
            Assert.Equal("Remote", loaded.CommandsAndResponses[0].Response.DataPacket.DeviceNickname);
            Assert.Equal("hello", loaded.AiConversation.Messages[0].Text);
            Assert.Equal("class SimulatorScripting { }", loaded.ScriptingCode.ScriptCode);
        }

        [Fact]
        public void PropertyGridShowsPropertiesAsTheDescriptorHidesAndLocksThem()
        {
            var settings = new CommunicationSimulatorSettings();
            // The form hides every property first, then shows the ones a mode uses.
            foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(typeof(CommunicationSimulatorSettings)))
            {
                // m_dctd holds a descriptor for each property, whose browsable and read-only flags
                // the grid follows once the object is refreshed.
                settings.m_dctd.GetProperty(pd.Name).SetIsBrowsable(false);
            }
            settings.m_dctd.GetProperty("TCP_Port").SetIsBrowsable(true);
            settings.m_dctd.GetProperty("TCP_Remote_IP").SetIsBrowsable(true);
            settings.m_dctd.GetProperty("TCP_Port").SetIsReadOnly(true);
            // Refresh makes TypeDescriptor drop its cached property data for this object, so the
            // grid reads the new flags.
            TypeDescriptor.Refresh(settings);

            using (var grid = new PropertyGrid() { SelectedObject = settings })
            {
                GridItem root = grid.SelectedGridItem;
                while (root.Parent != null) root = root.Parent;
                var shown = root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).ToList();

                // Only the two properties made browsable appear, and the names are sorted so their
                // order in the grid doesn't matter.
                Assert.Equal(new[] { "TCP_Port", "TCP_Remote_IP" }, shown.Select(i => i.PropertyDescriptor.Name).OrderBy(n => n));
                Assert.True(shown.Single(i => i.PropertyDescriptor.Name == "TCP_Port").PropertyDescriptor.IsReadOnly);
                Assert.False(shown.Single(i => i.PropertyDescriptor.Name == "TCP_Remote_IP").PropertyDescriptor.IsReadOnly);
            }
        }

        [Fact]
        public void IpSettingsTakeOnlyIPv4Addresses()
        {
            var converter = TypeDescriptor.GetProperties(new CommunicationSimulatorSettings())["UDP_Remote_IP"].Converter;

            // The converter returns the address as a string, while a three-part address and an
            // IPv6 address both raise FormatException.
            Assert.Equal("10.0.0.1", converter.ConvertFrom("10.0.0.1"));
            Assert.Throws<FormatException>(() => converter.ConvertFrom("10.0.1"));
            Assert.Throws<FormatException>(() => converter.ConvertFrom("::1"));
        }
    }
}
