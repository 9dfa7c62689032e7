using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Common;

namespace CommunicationSimulator
{
    /// <summary>
    /// Edits the device commands: a name and the text it sends.
    /// </summary>
    public class DeviceCommandsEditorDockableWindow : GridDockableWindow
    {
        public DeviceCommandsEditorDockableWindow() : base("Device Commands Editor", ("Name", "Name"), ("Send Text", "SendText"))
        {
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DeviceCommands DeviceCommands
        {
            get { return (DeviceCommands)List; }
            set { List = value; }
        }
    }

    /// <summary>
    /// Edits the values the variables start with when a simulator is loaded.
    /// </summary>
    public class InitVariablesDockableWindow : GridDockableWindow
    {
        public InitVariablesDockableWindow() : base("Initial Variables", ("Name", "Name"), ("Value", "Value"))
        {
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BindingList<AutoResponseStaticVariable> InitVariables { get; set; }

        /// <summary>
        /// Shows InitVariables, as set last.
        /// </summary>
        public void Init()
        {
            List = InitVariables;
        }
    }

    /// <summary>
    /// The variables as they are now, which scripts, sequences, auto responses and other
    /// simulators change; a value can be edited.
    /// </summary>
    public class LocalVariableToolDockableWindow : GridDockableWindow
    {
        public LocalVariableToolDockableWindow() : base("Variables", ("Name", "Name"), ("Value", "Value"))
        {
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SyncList<AutoResponseStaticVariable> LocalVariables
        {
            get { return (SyncList<AutoResponseStaticVariable>)List; }
            set { List = value; }
        }
    }

    /// <summary>
    /// One button per device command; a press sends the button, whose Tag is the command's text.
    /// </summary>
    public class DeviceCommandsToolDockableWindow : GridDockableWindow
    {
        private readonly FlowLayoutPanel mButtons = new FlowLayoutPanel() { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };

        public event System.EventHandler ButtonPressed;

        public DeviceCommandsToolDockableWindow() : base("Device Commands")
        {
            // Buttons in place of the grid; the commands are edited in their editor.
            Controls.Remove(Grid);
            Controls.Remove(ToolStrip);
            Controls.Add(mButtons);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DeviceCommands Commands
        {
            get { return (DeviceCommands)List; }
            set { List = value; OnListChanged(); }
        }

        protected override void OnListChanged()
        {
            mButtons.Controls.Clear();
            mButtons.Controls.AddRange(Commands.Select(command =>
            {
                var button = new Button() { Text = command.Name, Tag = command.SendText, Width = 200 };
                button.Click += (s, e) => ButtonPressed?.Invoke(s, e);
                return (Control)button;
            }).ToArray());
        }
    }
}
