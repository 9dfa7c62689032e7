/*
 * Builds three WinForms tool windows, drives them through their properties and simulated button
 * clicks, and checks the resulting child controls and state. Each test creates its own window, so
 * no state passes between them.
 */
using System.Linq;
using System.Windows.Forms;
using Common;
using Common_DataTypes;
using CommunicationSimulator;
using Xunit;

namespace Tests.Windows
{
    /// <summary>
    /// xunit runs test classes in the same named collection one at a time rather than in parallel.
    /// </summary>
    [Collection("WinForms")]
    public class ToolWindowTests
    {
        private static MessagePacket Packet(string text) => new MessagePacket() { Data = Utilities.StringToByteArray(text) };

        [Fact]
        public void TracerPairsEachCommandWithTheFirstResponseAfterIt()
        {
            var tracer = new MessageTracerDockableWindow();
            var handler = tracer.CommandAndResponsesHandler;

            // A response arriving before any command is dropped. The second response after A is
            // ignored, B gets no response, and C takes Z, as the expected pairs show.
            handler.CurrentResponse = Packet("UNASKED");
            handler.CurrentCommand = Packet("A");
            handler.CurrentResponse = Packet("X");
            handler.CurrentResponse = Packet("Y");
            handler.CurrentCommand = Packet("B");
            handler.CurrentCommand = Packet("C");
            handler.CurrentResponse = Packet("Z");

            // Each pair is written as the command text, then ">", then the response text, or
            // nothing when there is no response.
            Assert.Equal(new[] { "A>X", "B>", "C>Z" }, handler.CommandsAndResponses.Select(p => Utilities.ByteArrayToString(p.Command.Data) + ">" + (p.Response == null ? "" : Utilities.ByteArrayToString(p.Response.Data))));
            // Rendering gives one list item per pair, three here.
            tracer.Render(true);
            Assert.Equal(3, ((ListView)tracer.Controls[0]).Items.Count);
            handler.Clear();
            Assert.Empty(handler.CommandsAndResponses);
        }

        [Fact]
        public void DeviceCommandButtonsCarryTheTextTheySend()
        {
            var window = new DeviceCommandsToolDockableWindow();
            var commands = new DeviceCommands() { new DeviceCommand() { Name = "Reset", SendText = "RST<13>" } };
            object pressed = null;
            window.ButtonPressed += (s, e) => pressed = s;
            // The list is edited after it is assigned. The buttons still show the new entry and
            // the changed text, so they follow the list as it stands when the window is shown.
            window.Commands = commands;
            commands.Add(new DeviceCommand() { Name = "Status", SendText = "ST?" });
            commands[0].SendText = "RESET";

            window.Show();
            var buttons = window.Controls.OfType<FlowLayoutPanel>().Single().Controls.Cast<Button>().ToList();
            // Each button's Text is the command name, and its Tag is the text it sends.
            Assert.Equal(new[] { "Reset:RESET", "Status:ST?" }, buttons.Select(b => b.Text + ":" + b.Tag));
            buttons[1].PerformClick();
            // The sender of ButtonPressed is the clicked button itself.
            Assert.Same(buttons[1], pressed);
            window.Close();
        }

        [Fact]
        public void AdapterPickerOkWithNoAdapterSelectedSelectsNone()
        {
            using (var window = new PickNetworkAdapterWindow() { CommunicationsHelper = new CommunicationsHandlerSystem.CommunicationsHandler() })
            {
                window.Init("");
                window.Show();
                // As the list stands when no adapter can be captured on.
                window.Controls.OfType<ComboBox>().Single().SelectedIndex = -1;
                window.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                Assert.Equal(DialogResult.OK, window.DialogResult);
                // Pressing OK with nothing selected still closes the window as OK, but
                // SelectedAdapter stays null.
                Assert.Null(window.SelectedAdapter);
            }
        }
    }
}
