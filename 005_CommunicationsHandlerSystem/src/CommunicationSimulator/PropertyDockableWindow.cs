using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace CommunicationSimulator
{
    /// <summary>
    /// The simulator settings in a property grid.
    /// </summary>
    public class PropertyDockableWindow : DockContent
    {
        public PropertyDockableWindow()
        {
            Text = "Properties";
            ClientSize = new Size(350, 600);
            Properties = new PropertyGrid() { Dock = DockStyle.Fill };
            Controls.Add(Properties);
            FormClosing += (s, e) => { e.Cancel = true; Hide(); };
        }

        public PropertyGrid Properties { get; }

        /// <summary>
        /// Shows the settings again, after their values or attributes changed.
        /// </summary>
        public void refreshGrid()
        {
            Properties.Refresh();
        }
    }
}
