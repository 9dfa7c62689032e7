/*
 * Shows in a dockable window one grid bound either to the bus's watch list or to its recording
 * log, chosen by the Show Recording button. The other tool strip buttons forward delete, clear,
 * record and clear-recording to the attached CanBus. Gain, Offset, Record, Variable and Notes are
 * the editable columns. The Variable combo's item list only grows: it gets the watch list's names
 * after each data bind, every simulator variable name when its editor opens, and any typed text
 * when the cell is validated.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Common;
using WeifenLuo.WinFormsUI.Docking;

namespace CanCommunication
{
    /// <summary>
    /// Watched slices of received frames, decoded by data type, and their recordings. A slice may
    /// feed a simulator variable, picked or typed in the VARIABLE column.
    /// </summary>
    public class CanWatchDockableWindow : DockContent
    {
        private readonly DataGridView dataGridView_CanBusWatchList = new DataGridView();
        private readonly DataGridViewComboBoxColumn columnVariable = new DataGridViewComboBoxColumn();
        private readonly ToolStripButton toolStripButton_Delete = new ToolStripButton("Delete");
        private readonly ToolStripButton toolStripButton_Clear = new ToolStripButton("Clear");
        private readonly ToolStripButton toolStripButton_Record = new ToolStripButton("Record") { CheckOnClick = true };
        private readonly ToolStripButton toolStripButton_ShowRecording = new ToolStripButton("Show Recording") { CheckOnClick = true };
        private readonly ToolStripButton toolStripButton_ClearRecording = new ToolStripButton("Clear Recording");
        private CanBus canBus;

        public CanWatchDockableWindow()
        {
            Text = "CAN Watch";
            ClientSize = new Size(900, 300);

            var toolStrip = new ToolStrip() { GripStyle = ToolStripGripStyle.Hidden };
            toolStrip.Items.AddRange(new ToolStripItem[] { toolStripButton_Delete, toolStripButton_Clear, new ToolStripSeparator(), toolStripButton_Record, toolStripButton_ShowRecording, toolStripButton_ClearRecording });
            toolStripButton_Delete.Click += (s, e) =>
            {
                // Delete acts only on the live watch list. While the recording is shown nothing is
                // removed, and a current row not bound to a RenderableCanMessage is ignored.
                if ((canBus != null) && !toolStripButton_ShowRecording.Checked && (DataGridView.CurrentRow?.DataBoundItem is RenderableCanMessage rcm))
                {
                    canBus.RemoveRenderableCanMessage(rcm);
                }
            };
            toolStripButton_Clear.Click += (s, e) => canBus?.ClearCanWatchMessages();
            // The button reaches the bus only when one is attached. The CanBus setter depends on
            // this to load the flag without writing it back.
            toolStripButton_Record.CheckedChanged += (s, e) => { if (canBus != null) canBus.EnableRecording = toolStripButton_Record.Checked; };
            // Show Recording only swaps the grid's data source, through ShowList, and leaves
            // recording itself unchanged.
            toolStripButton_ShowRecording.CheckedChanged += (s, e) => ShowList();
            toolStripButton_ClearRecording.Click += (s, e) => canBus?.ClearCanWatchRecordings();

            // The main form looks the grid up by this name.
            dataGridView_CanBusWatchList.Name = "dataGridView_CanBusWatchList";
            dataGridView_CanBusWatchList.Dock = DockStyle.Fill;
            dataGridView_CanBusWatchList.AutoGenerateColumns = false;
            dataGridView_CanBusWatchList.AllowUserToAddRows = false;
            dataGridView_CanBusWatchList.RowHeadersVisible = false;
            dataGridView_CanBusWatchList.EditMode = DataGridViewEditMode.EditOnEnter;
            dataGridView_CanBusWatchList.DefaultCellStyle.Font = new Font("Courier New", 8);
            AddColumn("TIMESTAMP", "Time", "TimeStamp", 90, true).DefaultCellStyle.Format = "HH:mm:ss.fff";
            AddColumn("CHANNELNUMBER", "C#", "ChannelNumber", 30, true);
            AddColumn("MESSAGEID", "ID", "MessageId", 70, true);
            AddColumn("DATA", "Value", "DataAsString", 160, true);
            AddColumn("DATATYPE", "Data Type", "DataType", 70, true);
            AddColumn("BYTEORDER", "Byte Order", "ByteOrder", 45, true);
            AddColumn("STARTBIT", "Start Bit", "StartBit", 40, true);
            AddColumn("LENGTH", "Length", "Length", 40, true);
            AddColumn("GAIN", "Gain", "Gain", 45, false);
            AddColumn("OFFSET", "Offset", "Offset", 45, false);
            // Record is a check box bound to each row's Record property and is left writable.
            dataGridView_CanBusWatchList.Columns.Add(new DataGridViewCheckBoxColumn() { Name = "RECORD", HeaderText = "Record", DataPropertyName = "Record", Width = 50 });
            columnVariable.Name = "VARIABLE";
            columnVariable.HeaderText = "Variable";
            // The combo starts with no items. AddVariableNames fills it, and a bound value must be
            // among its items to be shown.
            columnVariable.DataPropertyName = "VariableName";
            columnVariable.Width = 120;
            dataGridView_CanBusWatchList.Columns.Add(columnVariable);
            AddColumn("NOTES", "Notes", "Notes", 200, false);
            dataGridView_CanBusWatchList.EditingControlShowing += DataGridView_EditingControlShowing;
            dataGridView_CanBusWatchList.CellValidating += DataGridView_CellValidating;
            // After every rebind, the names already held by watch messages are added so those rows
            // display. With no bus the array is null, so only the empty entry is added.
            dataGridView_CanBusWatchList.DataBindingComplete += (s, e) => AddVariableNames(canBus?.CanMessagesWatchList.Select(m => m.VariableName).ToArray());

            Controls.Add(dataGridView_CanBusWatchList);
            Controls.Add(toolStrip);
            FormClosing += (s, e) => { e.Cancel = true; Hide(); };
        }

        private DataGridViewColumn AddColumn(string name, string headerText, string dataPropertyName, int width, bool readOnly)
        {
            var column = new DataGridViewTextBoxColumn() { Name = name, HeaderText = headerText, DataPropertyName = dataPropertyName, Width = width, ReadOnly = readOnly };
            dataGridView_CanBusWatchList.Columns.Add(column);
            return column;
        }

        public DataGridView DataGridView
        {
            get { return dataGridView_CanBusWatchList; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CanBus CanBus
        {
            get { return canBus; }
            set
            {
                // canBus is cleared while the Record button is set, so its CheckedChanged handler
                // does not write the bus's own value back. A null value leaves Record unchecked.
                canBus = null;
                toolStripButton_Record.Checked = (value != null) && value.EnableRecording;
                canBus = value;
                // With a null bus ShowList finds no list, so the grid keeps the list it had.
                ShowList();
            }
        }

        /// <summary>
        /// The watch list, or what was recorded from it.
        /// </summary>
        private void ShowList()
        {
            var list = toolStripButton_ShowRecording.Checked ? canBus?.CanMessagesLogWatchList : canBus?.CanMessagesWatchList;
            // The grid is rebound only when the list differs, so setting the same list again does
            // nothing. A null list keeps the current source.
            if ((list != null) && (DataGridView.DataSource != list))
            {
                // Clearing the current cell first leaves no cell of the old list current or in
                // edit mode when the rows are replaced.
                DataGridView.CurrentCell = null;
                DataGridView.DataSource = list;
            }
        }

        /// <summary>
        /// The combo offers every simulator variable and takes a typed new name too.
        /// </summary>
        private void DataGridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // The editing control of a combo column is a ComboBox. DropDown lets the user type a
            // name that is not in the list, unlike the combo cell's default drop-down-list style.
            if ((DataGridView.CurrentCell.OwningColumn == columnVariable) && (e.Control is ComboBox combo))
            {
                // The names are added each time the editor opens, so variables created since the
                // last open appear. A null reference adds only the empty entry.
                AddVariableNames(Utilities.SimulatorVariablesReference?.Select(v => v.Name).ToArray());
                combo.DropDownStyle = ComboBoxStyle.DropDown;
            }
        }

        private void DataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // This runs on every cell validation but acts only in the Variable column while its
            // combo editor is open. The typed text therefore reaches the cell even when no
            // drop-down item was picked.
            if ((DataGridView.Columns[e.ColumnIndex] == columnVariable) && (DataGridView.EditingControl is ComboBox combo))
            {
                // A typed name must be one of the combo's items before the cell can hold it.
                AddVariableNames(new[] { combo.Text });
                DataGridView.CurrentCell.Value = combo.Text;
            }
        }

        private void AddVariableNames(string[] names)
        {
            // The empty entry lets a cell be cleared to no variable. It is added once, however
            // often this method runs.
            if (!columnVariable.Items.Contains(""))
            {
                columnVariable.Items.Add("");
            }
            foreach (string name in names ?? new string[0])
            {
                // Null names and names already listed are skipped, so repeated calls never add
                // duplicates. Items are never removed.
                if ((name != null) && !columnVariable.Items.Contains(name))
                {
                    columnVariable.Items.Add(name);
                }
            }
        }
    }
}
