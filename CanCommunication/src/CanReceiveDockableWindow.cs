/*
 * Shows received frames in a dockable window: a grid whose fixed columns are bound by property
 * name, and a tool strip whose toggles write Pause, DataRenderType, MessageIDRenderType and
 * DeltaAsMs onto the attached CanBus. Setting CanBus copies that bus's settings into the buttons
 * and subscribes to its DeltaTypeChanged event, so the Delta header follows the bus. This class
 * never sets the grid's data source, so callers reach the grid through the DataGridView property.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace CanCommunication
{
    /// <summary>
    /// The latest frame of every channel and ID. The data cell can be edited only to select bytes,
    /// which the main form offers to watch; the edit itself is dropped.
    /// </summary>
    public class CanReceiveDockableWindow : DockContent
    {
        private readonly DataGridView dataGridView_CanBusReceive = new DataGridView();
        /// <summary>
        /// Checked mirrors CanBus.Pause. Toggling it while no bus is attached changes only the
        /// button.
        /// </summary>
        private readonly ToolStripButton toolStripButton_Pause = new ToolStripButton("Pause") { CheckOnClick = true };
        private readonly ToolStripButton toolStripButton_Clear = new ToolStripButton("Clear");
        /// <summary>
        /// Checked means decimal data and unchecked means hex. A bus set to any other type, such as
        /// RawBin, shows unchecked, and toggling the button then moves it to RawDec or RawHex.
        /// </summary>
        private readonly ToolStripButton toolStripButton_DataFormat = new ToolStripButton("Data Dec") { CheckOnClick = true };
        /// <summary>
        /// The sense is the reverse of the data button: checked means hex IDs and unchecked means
        /// decimal IDs.
        /// </summary>
        private readonly ToolStripButton toolStripButton_MessageIDFormat = new ToolStripButton("ID Hex") { CheckOnClick = true };
        /// <summary>
        /// Checked means a rate per second, which is DeltaAsMs false.
        /// </summary>
        private readonly ToolStripButton toolStripButton_DeltaFormat = new ToolStripButton("Delta As Rate") { CheckOnClick = true };
        private CanBus canBus;

        public CanReceiveDockableWindow()
        {
            Text = "CAN Receive";
            ClientSize = new Size(800, 300);

            var toolStrip = new ToolStrip() { GripStyle = ToolStripGripStyle.Hidden };
            toolStrip.Items.AddRange(new ToolStripItem[] { toolStripButton_Pause, toolStripButton_Clear, new ToolStripSeparator(), toolStripButton_DataFormat, toolStripButton_MessageIDFormat, toolStripButton_DeltaFormat });
            // Each handler tests canBus first. canBus is null while the CanBus setter loads a
            // bus's settings into the buttons, so that loading writes nothing back to either the
            // old bus or the new one.
            toolStripButton_Pause.CheckedChanged += (s, e) => { if (canBus != null) canBus.Pause = toolStripButton_Pause.Checked; };
            toolStripButton_Clear.Click += (s, e) => canBus?.ClearCanLiveMessages();
            toolStripButton_DataFormat.CheckedChanged += (s, e) => { if (canBus != null) canBus.DataRenderType = toolStripButton_DataFormat.Checked ? CanBusDataType.RawDec : CanBusDataType.RawHex; };
            toolStripButton_MessageIDFormat.CheckedChanged += (s, e) => { if (canBus != null) canBus.MessageIDRenderType = toolStripButton_MessageIDFormat.Checked ? CanBusDataType.RawHex : CanBusDataType.RawDec; };
            toolStripButton_DeltaFormat.CheckedChanged += (s, e) => { if (canBus != null) canBus.DeltaAsMs = !toolStripButton_DeltaFormat.Checked; };

            dataGridView_CanBusReceive.Name = "dataGridView_CanBusReceive";
            dataGridView_CanBusReceive.Dock = DockStyle.Fill;
            dataGridView_CanBusReceive.AutoGenerateColumns = false;
            dataGridView_CanBusReceive.AllowUserToAddRows = false;
            dataGridView_CanBusReceive.AllowUserToDeleteRows = false;
            dataGridView_CanBusReceive.RowHeadersVisible = false;
            dataGridView_CanBusReceive.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView_CanBusReceive.EditMode = DataGridViewEditMode.EditOnEnter;
            dataGridView_CanBusReceive.DefaultCellStyle.Font = new Font("Courier New", 8);
            // The format strings take effect only when the bound TimeStamp and DeltaMS values are
            // a date/time and a number.
            AddColumn("TIMESTAMP", "Time", "TimeStamp", 90, true).DefaultCellStyle.Format = "HH:mm:ss.fff";
            // The "Delta" header lasts only until a bus is set, which replaces it with "Delta ms"
            // or "Rate /s".
            AddColumn("DELTA", "Delta", "DeltaMS", 70, true).DefaultCellStyle.Format = "0.0";
            AddColumn("CHANNELNUMBER", "C#", "ChannelNumber", 30, true);
            AddColumn("MESSAGEID", "ID", "MessageIdAsString", 90, true);
            AddColumn("DLC", "DLC", "DLC", 35, true);
            // Data is the one column left writable, and that is what lets EditOnEnter open an
            // editor in it.
            AddColumn("DATA", "Data", "DataAsString", 250, false);
            AddColumn("TXRX", "Tx/Rx", "TxRx", 45, true);
            AddColumn("NOTES", "Notes", "Notes", 250, true);

            Controls.Add(dataGridView_CanBusReceive);
            // The tool strip is added last, so it is docked first and takes the top edge, and the
            // Fill grid takes the rest.
            Controls.Add(toolStrip);
            // Closing only hides the window, so the main form can show it again.
            FormClosing += (s, e) => { e.Cancel = true; Hide(); };
        }

        /// <summary>
        /// Name is the key for lookups such as Columns["DELTA"]. The column is returned so a caller
        /// can chain a cell format onto it.
        /// </summary>
        private DataGridViewColumn AddColumn(string name, string headerText, string dataPropertyName, int width, bool readOnly)
        {
            var column = new DataGridViewTextBoxColumn() { Name = name, HeaderText = headerText, DataPropertyName = dataPropertyName, Width = width, ReadOnly = readOnly };
            dataGridView_CanBusReceive.Columns.Add(column);
            return column;
        }

        public DataGridView DataGridView
        {
            get { return dataGridView_CanBusReceive; }
        }

        /// <summary>
        /// The bus whose frames are shown; the tool strip shows its settings and changes them.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CanBus CanBus
        {
            get { return canBus; }
            set
            {
                // The window unsubscribes from the old bus first, so that bus's later delta
                // changes no longer rewrite this header.
                if (canBus != null)
                    canBus.DeltaTypeChanged -= CanBus_DeltaTypeChanged;
                canBus = null;
                if (value != null)
                {
                    toolStripButton_Pause.Checked = value.Pause;
                    toolStripButton_DataFormat.Checked = value.DataRenderType == CanBusDataType.RawDec;
                    toolStripButton_MessageIDFormat.Checked = value.MessageIDRenderType == CanBusDataType.RawHex;
                    toolStripButton_DeltaFormat.Checked = !value.DeltaAsMs;
                    DataGridView.Columns["DELTA"].HeaderText = value.DeltaAsMs ? "Delta ms" : "Rate /s";
                    // Removing the handler before adding it keeps exactly one subscription when
                    // the same bus is set twice.
                    value.DeltaTypeChanged -= CanBus_DeltaTypeChanged;
                    value.DeltaTypeChanged += CanBus_DeltaTypeChanged;
                }
                canBus = value;
            }
        }

        private void CanBus_DeltaTypeChanged(object sender, EventArgs e)
        {
            // The bus passes the new value as the sender.
            DataGridView.Columns["DELTA"].HeaderText = (bool)sender ? "Delta ms" : "Rate /s";
        }
    }
}
