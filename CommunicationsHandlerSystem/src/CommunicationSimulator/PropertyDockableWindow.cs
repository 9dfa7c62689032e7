using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Common_Win_UI;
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
            // Mono's grid does not follow TypeDescriptor.Refresh, which is how the settings
            // report properties hidden, shown or locked: it is given the object again, on the
            // window's thread, since the links' threads refresh the settings too.
            TypeDescriptor.Refreshed += e =>
            {
                if ((e.ComponentChanged != null) && (e.ComponentChanged == Properties.SelectedObject))
                {
                    ThreadHelpers.OnOwnerThread(this, () =>
                    {
                        Properties.SelectedObject = null;
                        Properties.SelectedObject = e.ComponentChanged;
                    });
                }
            };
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
