/*
 * Shows a modal dialog with the signal descriptors of channel 1's or channel 2's DBC file in a
 * read-only grid, one row per signal. A double-click on a data row, the OK button or the Enter key
 * all run Choose. Choose sets SelectedSignalDescriptor and closes the dialog with OK only when the
 * current row is bound to a DbcSignalDescriptor. Cancel and Escape close through the Cancel
 * button's own DialogResult, and the caller reads SelectedSignalDescriptor once the dialog has
 * closed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CanCommunication
{
    /// <summary>
    /// Picks one signal of the DBC file loaded for a channel. SelectedSignalDescriptor stays null
    /// when the dialog is cancelled or the channel has no signals.
    /// </summary>
    public class CanChannelBrowser : Form
    {
        private readonly DataGridView dataGridView_Signals = new DataGridView();

        public CanChannelBrowser(int channelNumber, CanBus canBus)
        {
            Text = "CAN Channel " + channelNumber + " Signals";
            ClientSize = new Size(760, 400);
            StartPosition = FormStartPosition.CenterParent;

            dataGridView_Signals.Dock = DockStyle.Fill;
            dataGridView_Signals.AutoGenerateColumns = false;
            dataGridView_Signals.ReadOnly = true;
            dataGridView_Signals.AllowUserToAddRows = false;
            dataGridView_Signals.RowHeadersVisible = false;
            dataGridView_Signals.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView_Signals.MultiSelect = false;
            // Each name is used as header text and as DataPropertyName, so it must match a
            // DbcSignalDescriptor property exactly or its column stays empty.
            foreach (var column in new[] { "MessageID", "Node", "SignalName", "StartBit", "Length", "ByteOrder", "RenderDataTypeStr", "Unit", "Comment" })
            {
                dataGridView_Signals.Columns.Add(new DataGridViewTextBoxColumn() { Name = column, HeaderText = column, DataPropertyName = column, SortMode = DataGridViewColumnSortMode.Automatic });
            }
            // Any channel number other than 2 falls back to channel 1, so 0 or 3 shows channel 1's
            // signals. A null canBus or a channel without a file leaves the data source null and
            // the grid empty.
            CanBusDescriptorFileDbc descriptorFile = (channelNumber == 2) ? canBus?.Channel2CanBusDescriptorFile : canBus?.Channel1CanBusDescriptorFile;
            dataGridView_Signals.DataSource = descriptorFile?.SignalDescriptors;
            // A header row has RowIndex -1, so a double-click on a header does not choose a row.
            dataGridView_Signals.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) Choose(); };

            var buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // OK has no DialogResult of its own, so the dialog stays open when Choose finds
            // nothing to return.
            var ok = new Button() { Text = "OK" };
            ok.Click += (s, e) => Choose();
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;

            Controls.Add(dataGridView_Signals);
            Controls.Add(buttons);
        }

        public DbcSignalDescriptor SelectedSignalDescriptor { get; private set; }

        private void Choose()
        {
            // CurrentRow is null on an empty grid, and the as cast gives null for any other bound
            // type, so in both cases the property stays null.
            SelectedSignalDescriptor = dataGridView_Signals.CurrentRow?.DataBoundItem as DbcSignalDescriptor;
            if (SelectedSignalDescriptor != null)
            {
                DialogResult = DialogResult.OK;
            }
        }
    }
}
