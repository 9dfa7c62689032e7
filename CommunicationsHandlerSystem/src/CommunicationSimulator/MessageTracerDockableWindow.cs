using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Common;
using Common_DataTypes;
using MessageHandlerSystem;
using WeifenLuo.WinFormsUI.Docking;

namespace CommunicationSimulator
{
    /// <summary>
    /// Pairs each command sent with the first response that follows it.
    /// </summary>
    public class CommandAndResponsesHandler
    {
        /// <summary>
        /// The lock guards changes to the list. Changed is raised only after the lock is released.
        /// </summary>
        private readonly object mLock = new object();

        public event EventHandler Changed;

        public CommandsAndResponses CommandsAndResponses { get; set; } = new CommandsAndResponses();

        /// <summary>
        /// Starts a new pair.
        /// </summary>
        public MessagePacket CurrentCommand
        {
            set
            {
                lock (mLock)
                {
                    // Every command starts a new pair, even when the one before is still
                    // unanswered. That earlier pair then keeps no response.
                    CommandsAndResponses.Add(new CommandAndResponse() { Command = value });
                }
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Completes the last pair when it has no response yet; other responses answer no command.
        /// </summary>
        public MessagePacket CurrentResponse
        {
            set
            {
                lock (mLock)
                {
                    CommandAndResponse last = CommandsAndResponses.LastOrDefault();
                    // A response with no command, or one after the last pair was answered, is
                    // dropped and raises no Changed.
                    if ((last == null) || (last.Response != null))
                    {
                        return;
                    }
                    last.Response = value;
                }
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Clear()
        {
            lock (mLock)
            {
                CommandsAndResponses.Clear();
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Lists the command and response pairs; a pair can become an auto response or a device
    /// command.
    /// </summary>
    public class MessageTracerDockableWindow : DockContent
    {
        private readonly ListView listView_Trace = new ListView() { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public MessageTracerDockableWindow()
        {
            Text = "Message Tracer";
            ClientSize = new Size(600, 300);
            listView_Trace.Columns.Add("Time", 90);
            listView_Trace.Columns.Add("Command", 220);
            listView_Trace.Columns.Add("Response", 220);
            listView_Trace.Columns.Add("Delay ms", 60);
            var menu = new ContextMenuStrip();
            menu.Items.Add("Add as auto response", null, (s, e) => AddAsAutoResponse());
            menu.Items.Add("Add command to device commands", null, (s, e) => AddAsDeviceCommand());
            listView_Trace.ContextMenuStrip = menu;
            Controls.Add(listView_Trace);
            CommandAndResponsesHandler.Changed += (s, e) =>
            {
                // Changed may come from another thread, so the list is redrawn on the UI thread.
                // Changes before the handle exists appear only at the next Render.
                if (IsHandleCreated) BeginInvoke((Action)(() => Render(false)));
            };
            // Closing only hides the window, so it and its trace can be shown again.
            FormClosing += (s, e) => { e.Cancel = true; Hide(); };
        }

        public CommandAndResponsesHandler CommandAndResponsesHandler { get; } = new CommandAndResponsesHandler();

        public MessageHandler MessageHandlerRef { get; set; }

        public DeviceCommandsEditorDockableWindow DeviceCommandsEditorDockableWindowRef { get; set; }

        /// <summary>
        /// Shows the pairs; all of them anew, or only those not shown yet and the last one, which
        /// may have got its response.
        /// </summary>
        public void Render(bool all)
        {
            var pairs = CommandAndResponsesHandler.CommandsAndResponses.ToList();
            // Fewer pairs than rows means the list was cleared, so everything is drawn anew.
            if (all || (pairs.Count < listView_Trace.Items.Count))
            {
                listView_Trace.Items.Clear();
            }
            if (listView_Trace.Items.Count > 0)
            {
                // The last row is rebuilt because its pair may have been answered since. For
                // example, with 5 rows and 6 pairs, row 5 is removed and rows for pairs 5 and 6
                // are added.
                listView_Trace.Items.RemoveAt(listView_Trace.Items.Count - 1);
            }
            for (int i = listView_Trace.Items.Count; i < pairs.Count; i++)
            {
                CommandAndResponse pair = pairs[i];
                // The delay is whole milliseconds, truncated, from command to response. It stays
                // empty while the pair is unanswered.
                string delay = (pair.Response == null) ? "" : ((int)(pair.Response.TimeStamp - pair.Command.TimeStamp).TotalMilliseconds).ToString();
                listView_Trace.Items.Add(new ListViewItem(new[] { pair.Command.TimeStamp.ToString("HH:mm:ss.fff"), AsText(pair.Command), AsText(pair.Response), delay }) { Tag = pair });
            }
        }

        /// <summary>
        /// The bytes as the auto responses and device commands write them: whitespace in brackets.
        /// </summary>
        private static string AsText(MessagePacket packet)
        {
            // Either hex setting gives hex. Everything else, including missing settings, gives
            // decimal.
            bool hex = (Helpers.SimulatorSettings?.Bracket_DataType == BracketDataType.Hex) || (Helpers.SimulatorSettings?.Bracket_DataType == BracketDataType.HexSkipSpaces);
            // A null packet or null data shows as an empty string.
            return (packet?.Data == null) ? "" : Utilities.ReplaceWhitespaceWithBracketsInString(Utilities.ByteArrayToString(packet.Data), hex ? BracketDataType.HexSkipSpaces : BracketDataType.DecimalSkipSpaces);
        }

        private CommandAndResponse SelectedPair => listView_Trace.SelectedItems.Cast<ListViewItem>().FirstOrDefault()?.Tag as CommandAndResponse;

        private void AddAsAutoResponse()
        {
            if ((SelectedPair?.Response != null) && (MessageHandlerRef != null))
            {
                // The line matches exactly on the command's text, so it answers only those same
                // bytes. It needs a pair that has a response.
                MessageHandlerRef.AutoResponseLines.Add(new AutoResponseLine() { Mode = PatternMatchMode.Exact, ReceivedMessagePattern = AsText(SelectedPair.Command), ResponseMessage = AsText(SelectedPair.Response) });
            }
        }

        private void AddAsDeviceCommand()
        {
            if ((SelectedPair != null) && (DeviceCommandsEditorDockableWindowRef?.DeviceCommands != null))
            {
                string text = AsText(SelectedPair.Command);
                // The command text serves as both the name and what is sent.
                DeviceCommandsEditorDockableWindowRef.DeviceCommands.Add(new DeviceCommand() { Name = text, SendText = text });
            }
        }
    }
}
