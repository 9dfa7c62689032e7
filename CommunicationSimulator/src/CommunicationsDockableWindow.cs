using System;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace CommunicationSimulator
{
    /// <summary>
    /// The message window, with the send box under it: what was sent and received, and the text
    /// to send, once or repeated.
    /// </summary>
    public class CommunicationsDockableWindow : DockContent
    {
        private ChromeForm mParentChromeForm;

        public CommunicationsDockableWindow()
        {
            Text = "Communications";
            ClientSize = new Size(800, 500);

            // WordWrap is off so each message stays on one line, in monospace columns.
            OutputWindow = new RichTextBox() { Dock = DockStyle.Fill, ReadOnly = true, HideSelection = false, Font = new Font(FontFamily.GenericMonospace, 9), WordWrap = false };
            PauseOutputWindowToolBarButton = new ToolStripButton("Pause") { CheckOnClick = true, ToolTipText = "Stop printing messages to the message window" };
            FilterOutputWindowToolBarButton = new ToolStripButton("Filter") { CheckOnClick = true, ToolTipText = "Hide the messages the filters mark" };
            EditFilterWindowToolBarButton = new ToolStripButton("Edit Filters");
            ShowWhiteSpaceToolBarButton = new BindableToolStripButton() { Text = "Whitespace", CheckOnClick = true, ToolTipText = "Show whitespace as bracket codes" };
            LogToFileToolBarButton = new ToolStripButton("Log to File") { CheckOnClick = true };
            ShowLogFolderToolBarButton = new ToolStripButton("Log Folder");
            var addNote = new ToolStripButton("Add Note") { ToolTipText = "Write a note of your own to the message window" };
            // The parent is set after construction; until then the button does nothing.
            addNote.Click += (s, e) => mParentChromeForm?.AddUserMessageToLog();
            var clear = new ToolStripButton("Clear");
            clear.Click += (s, e) => OutputWindow.Clear();
            var toolStrip = new ToolStrip() { GripStyle = ToolStripGripStyle.Hidden };
            toolStrip.Items.AddRange(new ToolStripItem[] { PauseOutputWindowToolBarButton, clear, addNote, new ToolStripSeparator(), FilterOutputWindowToolBarButton, EditFilterWindowToolBarButton, new ToolStripSeparator(), ShowWhiteSpaceToolBarButton, new ToolStripSeparator(), LogToFileToolBarButton, ShowLogFolderToolBarButton });

            SendText = new ComboBox() { Dock = DockStyle.Fill, Font = OutputWindow.Font };
            SendButton = new Button() { Text = "Send", Dock = DockStyle.Right, Width = 70, Enabled = false };
            RepeatButton = new Button() { Text = "Repeat", Dock = DockStyle.Right, Width = 70, Enabled = false };
            // The repeat delay is in seconds, as the label beside it shows.
            RepeatDelayTextbox = new TextBox() { Text = "1", Dock = DockStyle.Right, Width = 50, TextAlign = HorizontalAlignment.Right };
            var seconds = new Label() { Text = "s", Dock = DockStyle.Right, Width = 15, TextAlign = ContentAlignment.MiddleLeft };
            // The panel is the combo box's height plus the 2 px padding above and below, e.g. 21
            // gives 25.
            var sendPanel = new Panel() { Dock = DockStyle.Bottom, Height = SendText.PreferredHeight + 4, Padding = new Padding(2) };
            // Docking runs from the last control to the first. Repeat goes rightmost, then "s",
            // the delay box and Send, and the send box fills what is left.
            sendPanel.Controls.AddRange(new Control[] { SendText, SendButton, RepeatDelayTextbox, seconds, RepeatButton });

            // The filled output window comes first so it takes only the space the tool strip and
            // send panel leave.
            Controls.Add(OutputWindow);
            Controls.Add(sendPanel);
            Controls.Add(toolStrip);
            // Closing only hides the window, so this instance and its text stay to be shown again.
            FormClosing += (s, e) => { e.Cancel = true; Hide(); };
        }

        /// <summary>
        /// The main form, which writes the notes and provides the send box's context menu.
        /// </summary>
        public ChromeForm ParentChromeForm
        {
            get { return mParentChromeForm; }
            set
            {
                mParentChromeForm = value;
                // The menu comes from the parent; a null parent clears it.
                SendText.ContextMenuStrip = value?.SendTextContextMenu;
            }
        }

        public RichTextBox OutputWindow { get; }

        public ComboBox SendText { get; }

        public Button SendButton { get; }

        public Button RepeatButton { get; }

        public TextBox RepeatDelayTextbox { get; }

        public ToolStripButton PauseOutputWindowToolBarButton { get; }

        public ToolStripButton FilterOutputWindowToolBarButton { get; }

        public ToolStripButton EditFilterWindowToolBarButton { get; }

        public BindableToolStripButton ShowWhiteSpaceToolBarButton { get; }

        public ToolStripButton LogToFileToolBarButton { get; }

        public ToolStripButton ShowLogFolderToolBarButton { get; }

        /// <summary>
        /// Adds text to the message window from any thread, unless the window is paused.
        /// </summary>
        public void AppendTextToLog(string text)
        {
            if (OutputWindow.InvokeRequired)
            {
                // The text is posted to the window's thread without waiting, so a sending thread
                // is never blocked.
                OutputWindow.BeginInvoke((Action)(() => AppendTextToLog(text)));
                return;
            }
            // Text that comes in while paused is dropped, not kept for later.
            if (!PauseOutputWindowToolBarButton.Checked)
            {
                OutputWindow.AppendText(text);
                OutputWindow.ScrollToCaret();
            }
        }
    }
}
