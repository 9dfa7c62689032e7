/*
 * A dockable version of the script editor that only raises events; compiling, saving and handling
 * start and stop are left to whoever subscribes. Closing only hides the window, so its text and
 * subscribers survive until it is shown again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace ScriptingHandlerSystem
{
    /// <summary>
    /// Edits the user script. Apply asks the main form to compile and use it, Save to save the
    /// simulator, and the checkable Play button is handed to the script as start and stop.
    /// </summary>
    public class ScriptingSystemEditorDockableWindow : DockContent
    {
        private readonly TextBox textBox_Code = ScriptingSystemEditor.NewCodeBox();

        public event EventHandler ApplyCodeChange;
        public event EventHandler DataChanged;
        public event EventHandler SaveFileEvent;
        public event EventHandler PlayButtonPressed;

        public ScriptingSystemEditorDockableWindow()
        {
            Text = "Script Editor";
            ClientSize = new Size(800, 500);
            var apply = new ToolStripButton("Apply");
            apply.Click += (s, e) => ApplyCodeChange?.Invoke(this, EventArgs.Empty);
            var save = new ToolStripButton("Save");
            // The sender is the Save button itself, not the window as with ApplyCodeChange.
            save.Click += (s, e) => SaveFileEvent?.Invoke(save, EventArgs.Empty);
            // CheckOnClick flips Checked before Click fires, so a PlayButtonPressed handler reads
            // the new state from the sender.
            var play = new ToolStripButton("Play") { CheckOnClick = true };
            play.Click += (s, e) => PlayButtonPressed?.Invoke(play, EventArgs.Empty);
            var toolStrip = new ToolStrip() { GripStyle = ToolStripGripStyle.Hidden };
            toolStrip.Items.AddRange(new ToolStripItem[] { apply, save, new ToolStripSeparator(), play });
            // Raised for every keystroke, and also whenever ScriptCode is set.
            textBox_Code.TextChanged += (s, e) => DataChanged?.Invoke(this, EventArgs.Empty);
            Controls.Add(textBox_Code);
            // Added last so that it docks first, taking the top edge; the code box fills what
            // remains.
            Controls.Add(toolStrip);
            // The close is cancelled and the window hidden instead, so it can be shown again
            // without being rebuilt.
            FormClosing += (s, e) => { e.Cancel = true; Hide(); };
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ScriptCode
        {
            get { return textBox_Code.Text; }
            set { textBox_Code.Text = value; }
        }
    }
}
