/*
 * Hosts a dockable window for editing a list of CAN transmit messages in a data grid whose columns
 * are built in code and bound by property name to CanTxMessage items. The grid's data source must
 * be a CanTxMessages list. The toolbar and context menu act on the bus's message list, so CanBus
 * must be set before they are used; the channel check is skipped while it is unset. Combo,
 * checkbox and ID cells commit as soon as they turn dirty, so the bound message updates at once.
 * New rows get default strings, and picking a signal in the channel browser fills the row, after
 * which GenerateDefaultTransmitData writes a payload placeholder suited to its data type. Closing
 * only hides the window, and the bus's render-type event keeps the ID format label in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DataGridViewTextButton;
using DataGridViewTextButton.DataGridViewElements.TextButton;
using WeifenLuo.WinFormsUI.Docking;


namespace CanCommunication
{
    public partial class CanTransmitDockableWindow : DockContent
    {
        /// <summary>
        /// Backing field for CanBus; it stays null until a bus is assigned and should only be
        /// changed through the property, so event subscriptions stay paired.
        /// </summary>
        CanBus? canBus;
        /// <summary>
        /// CanBus object, contains all of the CAN request messages and other bits related to the CAN comms
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CanBus CanBus {
            // Returns null if no bus has been assigned yet, even though the property type is not
            // marked nullable.
            get { return canBus; }
            set {
                // The previous bus no longer sets the label.
                if (this.canBus != null)
                    this.canBus.MessageIDRenderTypeChanged -= CanBus_MessageIDRenderTypeChanged;
                // Replacing the bus is allowed at any time; assigning null leaves the window with
                // no subscription.
                this.canBus = value;
                if (this.canBus != null)
                {
                    // Removing before adding keeps a single subscription when the same bus is
                    // assigned twice, so the label handler never runs twice per change.
                    this.canBus.MessageIDRenderTypeChanged -= CanBus_MessageIDRenderTypeChanged;
                    this.canBus.MessageIDRenderTypeChanged += CanBus_MessageIDRenderTypeChanged;
                }
            }
        }

        /// <summary>
        /// The toolbar handlers cast this grid's DataSource to CanTxMessages, so whoever binds the
        /// grid must bind that type.
        /// </summary>
        public DataGridView DataGridView { //keep the name of this in memory, users may save and reload their window setups
            get { return this.dataGridView_CanBusTransmit; }
        }

        /// <summary>
        /// The sender carries the new render type as a boxed CanBusDataType value, not the bus
        /// itself, so the unboxing cast fails for any other sender. RawHex shows "Hex"; every other
        /// type shows "Dec".
        /// </summary>
        private void CanBus_MessageIDRenderTypeChanged(object? sender, EventArgs e)
        {
            if ((CanBusDataType)sender! == CanBusDataType.RawHex)
            {
                this.toolStripSplitButton_MessageIDFormat.Text = "Message ID Format (Hex)";
            }
            else
            {
                this.toolStripSplitButton_MessageIDFormat.Text = "Message ID Format (Dec)";
            }
        }

        /// <summary>
        /// constructor, build the window layout and the transmit grid columns
        /// </summary>

        public CanTransmitDockableWindow()
        {
            // Must run first, because it creates the grid and toolbar that the rest of the
            // constructor configures.
            InitializeComponent();

            // With automatic columns off, only the columns added below appear, and each one binds
            // to its item through DataPropertyName.
            this.dataGridView_CanBusTransmit.AutoGenerateColumns = false;
            // A fixed-width font keeps the dash-grouped byte strings aligned from row to row.
            this.dataGridView_CanBusTransmit.DefaultCellStyle.Font = new Font("Courier New", 8);

            //Column 0 = enabled Channel Number
            DataGridViewTextBoxColumn columnChannelNumber = new DataGridViewTextBoxColumn();
            // Column Name values are the keys used by the handlers (Columns["CHANNELNUMBER"] and
            // the like), so renaming one breaks those lookups. The order of Add calls fixes the
            // column indices; column 0 is the cell that the move buttons select.
            columnChannelNumber.Name = "CHANNELNUMBER";
            columnChannelNumber.HeaderText = "C#";
            columnChannelNumber.ToolTipText = "Channel number of CAN device to send message out.";
            columnChannelNumber.SortMode = DataGridViewColumnSortMode.Programmatic;
            columnChannelNumber.Width = 30;
            columnChannelNumber.DataPropertyName = "ChannelNumber";
            this.dataGridView_CanBusTransmit.Columns.Add(columnChannelNumber);
            // Only the channel column is checked, and only once a bus is assigned. Cancelling
            // keeps focus in the cell until the value parses to a channel in AvailableChannels.
            // For example, with channels 1 and 2, typing 3 sets "Choose an available CAN channel:
            // 1, 2". The empty new row is not checked: Mono enters it while binding the grid.
            this.dataGridView_CanBusTransmit.CellValidating += (s, e) =>
            {
                if (this.dataGridView_CanBusTransmit.Columns[e.ColumnIndex].Name == "CHANNELNUMBER" && this.canBus != null && !this.dataGridView_CanBusTransmit.Rows[e.RowIndex].IsNewRow)
                {
                    // FormattedValue is the text being committed; a null converts to an empty
                    // string, which fails the parse and is rejected like any other bad entry.
                    if (!int.TryParse(Convert.ToString(e.FormattedValue), out int ch) || !this.canBus.AvailableChannels.Contains(ch))
                    {
                        e.Cancel = true;
                        this.dataGridView_CanBusTransmit.Rows[e.RowIndex].ErrorText =
                            "Choose an available CAN channel: " + string.Join(", ",
                                this.canBus.AvailableChannels.Select(c => c.ToString()).ToArray());
                    }
                    else
                    {
                        // Clearing the text removes the row's error icon once a valid channel is
                        // entered.
                        this.dataGridView_CanBusTransmit.Rows[e.RowIndex].ErrorText = "";
                    }
                }
            };

            //Column 1 = enabled Message ID
            DataGridViewTextButtonColumn columnMessageID = new DataGridViewTextButtonColumn();
            columnMessageID.Name = "MESSAGEID";
            columnMessageID.HeaderText = "ID";
            columnMessageID.ToolTipText = "Message ID\n\nTrailing 'x' denotes extended id\n555 (11-Bit)\n555x (29-Bit)\n\nLeading 'h' denotes Message ID is hexadecimal\nh2DF";
            columnMessageID.SortMode = DataGridViewColumnSortMode.Programmatic;
            columnMessageID.Width = 120;
            // On a button click, the handler opens a channel browser for the current row's
            // channel. If a signal is picked, it copies the signal's ID, type, DLC, start bit,
            // byte order and name into the row's bound message.
            columnMessageID.ButtonClickHandler = (o, e) =>
            {
                // Marking the cell dirty raises CurrentCellDirtyStateChanged, whose handler lists
                // MESSAGEID and commits the edit right away.
                this.dataGridView_CanBusTransmit.NotifyCurrentCellDirty(true);

                // The current row is the row whose button was clicked, and its bound item is the
                // message that gets updated.
                CanTxMessage ctm = (CanTxMessage)this.dataGridView_CanBusTransmit.CurrentRow.DataBoundItem;

                int chNum = 0;

                // A channel that isn't an integer opens no browser and leaves the row unchanged.
                if (int.TryParse(ctm.ChannelNumber, out chNum))
                {
                    CanChannelBrowser ccb = new CanChannelBrowser(chNum, this.CanBus);
                    ccb.ShowDialog();
                    DbcSignalDescriptor sig = ccb.SelectedSignalDescriptor;
                    // The selection is read before disposal, so the descriptor stays usable after
                    // the dialog is gone.
                    ccb.Dispose();

                    // A null selection means no signal was picked, and the row stays as it was.
                    if (sig != null)
                    {
                        e.Text = sig.MessageID;
                        e.Handled = true;
                        ctm.MessageId = sig.MessageID;
                        ctm.DataType = sig.RenderDataTypeStr;
                        ctm.Dlc = sig.MessageDescriptor.Dlc;
                        ctm.StartBit = sig.StartBit;
                        ctm.ByteOrder = sig.ByteOrder;
                        ctm.Notes = sig.SignalName;

                        // The signal's Length in bits sizes the payload placeholder. For example,
                        // a RawBin signal of 12 bits gets twelve zeros, but only if the data cell
                        // still holds the hex default or is empty.
                        this.GenerateDefaultTransmitData(this.dataGridView_CanBusTransmit, this.dataGridView_CanBusTransmit.CurrentRow.Index, sig.Length);
                        this.dataGridView_CanBusTransmit.ClearSelection();
                        this.dataGridView_CanBusTransmit.Update();
                        this.dataGridView_CanBusTransmit.Refresh();

                    }
                }
            };
            columnMessageID.DataPropertyName = "MessageID";
            this.dataGridView_CanBusTransmit.Columns.Add(columnMessageID);

            //Column 2 = render as Data Type
            DataGridViewComboBoxColumn columnDataType = new DataGridViewComboBoxColumn();
            columnDataType.Name = "DATATYPE";
            columnDataType.HeaderText = "Data Type";
            columnDataType.SortMode = DataGridViewColumnSortMode.Programmatic;
            columnDataType.Width = 100;
            columnDataType.DataPropertyName = "DataType";
            // Each enum member becomes a pair: Name comes from its DescriptionAttribute and Value
            // is the member name. The cell therefore stores enum names as strings, as the
            // default-value handler does. A member without a DescriptionAttribute makes the "as"
            // cast yield null, and building the list then throws.
            columnDataType.DataSource = Enum.GetValues(typeof(CanBusDataType)).Cast<CanBusDataType>()
                .Select(p => new { Name = (Attribute.GetCustomAttribute(p.GetType().GetField(p.ToString()), typeof(DescriptionAttribute)) as DescriptionAttribute).Description, Value = p.ToString() }).ToList();
            columnDataType.DisplayMember = "Name";
            columnDataType.ValueMember = "Value";
            this.dataGridView_CanBusTransmit.Columns.Add(columnDataType);

            //Column 3 = transmit message function generators
            DataGridViewComboBoxColumn columnFunction = new DataGridViewComboBoxColumn();
            columnFunction.Name = "FUNCTION";
            columnFunction.HeaderText = "Generator";
            columnFunction.ToolTipText = "Function Generators\n\nSine, Sawtooth, Square, Triangle\nParameters => Hz, Min Value, Max Value\n\nClone (copy value from another messageID)  \nParameters => MessageId";
            columnFunction.SortMode = DataGridViewColumnSortMode.Programmatic;
            columnFunction.Width = 90;
            columnFunction.DataPropertyName = "Function";
            // This uses the same description/name pairing as the data type column, so FUNCTION
            // cells hold member names such as the one compared in GenerateDefaultTransmitData.
            columnFunction.DataSource = Enum.GetValues(typeof(CanBusTransmitFunction)).Cast<CanBusTransmitFunction>()
                .Select(p => new { Name = (Attribute.GetCustomAttribute(p.GetType().GetField(p.ToString()), typeof(DescriptionAttribute)) as DescriptionAttribute).Description, Value = p.ToString() }).ToList();
            columnFunction.DisplayMember = "Name";
            columnFunction.ValueMember = "Value";
            this.dataGridView_CanBusTransmit.Columns.Add(columnFunction);

            //Column 4 = data
            DataGridViewTextBoxColumn columnData = new DataGridViewTextBoxColumn();
            columnData.Name = "DATA";
            columnData.HeaderText = "Data / Parameters";
            columnData.SortMode = DataGridViewColumnSortMode.Programmatic;
            columnData.Width = 250;
            columnData.DataPropertyName = "Data";
            this.dataGridView_CanBusTransmit.Columns.Add(columnData);

            //Column 5 = Total Length in Bytes for the message
            DataGridViewTextBoxColumn columnDlc = new DataGridViewTextBoxColumn();
            columnDlc.Name = "DLC";
            columnDlc.HeaderText = "DLC";
            columnDlc.ToolTipText = "Total Byte Count For Message";
            columnDlc.SortMode = DataGridViewColumnSortMode.Programmatic;
            columnDlc.Width = 35;
            columnDlc.DataPropertyName = "Dlc";
            this.dataGridView_CanBusTransmit.Columns.Add(columnDlc);

            //Column 6 = byte order
            DataGridViewComboBoxColumn columnByteOrder = new DataGridViewComboBoxColumn();
            columnByteOrder.Name = "BYTEORDER";
            columnByteOrder.HeaderText = "Byte Order";
            columnByteOrder.SortMode = DataGridViewColumnSortMode.Programmatic;
            columnByteOrder.ToolTipText = "Endianness: MSB (Motorola) / LSB (Intel)";
            columnByteOrder.Width = 80;
            // The same pairing again; BYTEORDER cells hold the member name, with LSB as the
            // default for new and empty rows.
            columnByteOrder.DataSource = Enum.GetValues(typeof(CanBusByteOrder)).Cast<CanBusByteOrder>()
                .Select(p => new { Name = (Attribute.GetCustomAttribute(p.GetType().GetField(p.ToString()), typeof(DescriptionAttribute)) as DescriptionAttribute).Description, Value = p.ToString() }).ToList();
            columnByteOrder.DisplayMember = "Name";
            columnByteOrder.ValueMember = "Value";
            columnByteOrder.DataPropertyName = "ByteOrder";
            this.dataGridView_CanBusTransmit.Columns.Add(columnByteOrder);

            //Column 7 = Start Bit offset
            DataGridViewTextBoxColumn columnStartBit = new DataGridViewTextBoxColumn();
            columnStartBit.Name = "STARTBIT";
            columnStartBit.HeaderText = "Start Bit";
            columnStartBit.ToolTipText = "Number of bits to offset in to data";
            columnStartBit.SortMode = DataGridViewColumnSortMode.Programmatic;
            columnStartBit.Width = 40;
            columnStartBit.DataPropertyName = "StartBit";
            this.dataGridView_CanBusTransmit.Columns.Add(columnStartBit);

            //Column 8 = Gain multipler
            DataGridViewTextBoxColumn columnGain = new DataGridViewTextBoxColumn();
            columnGain.Name = "GAIN";
            columnGain.HeaderText = "Gain";
            columnGain.ToolTipText = "Gain value";
            columnGain.SortMode = DataGridViewColumnSortMode.Programmatic;
            columnGain.Width = 45;
            columnGain.DataPropertyName = "Gain";
            this.dataGridView_CanBusTransmit.Columns.Add(columnGain);

            //Column 9 = Offset
            DataGridViewTextBoxColumn columnOffset = new DataGridViewTextBoxColumn();
            columnOffset.Name = "OFFSET";
            columnOffset.HeaderText = "Offset";
            columnOffset.ToolTipText = "Offset value";
            columnOffset.SortMode = DataGridViewColumnSortMode.Programmatic;
            columnOffset.Width = 45;
            columnOffset.DataPropertyName = "Offset";
            this.dataGridView_CanBusTransmit.Columns.Add(columnOffset);


            //Column 10 = busObject Row Transmit button
            DataGridViewButtonColumn columnTransmit = new DataGridViewButtonColumn();
            // This column has no DataPropertyName, so it is not bound to the message, and
            // UseColumnTextForButtonValue gives every row the same "Transmit" caption.
            columnTransmit.Name = "TRANSMITBUTTON";
            columnTransmit.HeaderText = "Send";
            columnTransmit.ToolTipText = "Click to send a single message";
            columnTransmit.UseColumnTextForButtonValue = true;
            columnTransmit.Text = "Transmit";
            columnTransmit.Width = 80;
            this.dataGridView_CanBusTransmit.Columns.Add(columnTransmit);

            //Column 11 = Repeat interval
            DataGridViewComboBoxColumn columnRepeatMs = new DataGridViewComboBoxColumn();
            columnRepeatMs.Name = "REPEATMS";
            columnRepeatMs.HeaderText = "Repeat MS";
            columnRepeatMs.ToolTipText = "Send message every x milliseconds";
            columnRepeatMs.SortMode = DataGridViewColumnSortMode.Programmatic;
            columnRepeatMs.Width = 75;
            // The same pairing; REPEATMS cells hold the member name, and ms100 is the default for
            // new rows.
            columnRepeatMs.DataSource = Enum.GetValues(typeof(CanBusRepeatMS)).Cast<CanBusRepeatMS>()
                .Select(p => new { Name = (Attribute.GetCustomAttribute(p.GetType().GetField(p.ToString()), typeof(DescriptionAttribute)) as DescriptionAttribute).Description, Value = p.ToString() }).ToList();
            columnRepeatMs.DisplayMember = "Name";
            columnRepeatMs.ValueMember = "Value";
            columnRepeatMs.DataPropertyName = "RepeatMS";
            this.dataGridView_CanBusTransmit.Columns.Add(columnRepeatMs);

            //Column 12 = Repeat enabled
            DataGridViewCheckBoxColumn columnRepeat = new DataGridViewCheckBoxColumn();
            // Bound to RepeatEnabled. Because REPEAT is in the dirty-state handler's list, a tick
            // reaches the message without the user leaving the cell.
            columnRepeat.Name = "REPEAT";
            columnRepeat.HeaderText = "Repeat";
            columnRepeat.ToolTipText = "Enable Repeat";
            columnRepeat.Width = 50;
            columnRepeat.DataPropertyName = "RepeatEnabled";
            this.dataGridView_CanBusTransmit.Columns.Add(columnRepeat);

            //Column 13 = "notes" column
            DataGridViewTextBoxColumn columnNotes = new DataGridViewTextBoxColumn();
            columnNotes.Name = "NOTES";
            columnNotes.HeaderText = "Notes";
            columnNotes.SortMode = DataGridViewColumnSortMode.Programmatic;
            columnNotes.Width = 150;
            columnNotes.DataPropertyName = "Notes";
            this.dataGridView_CanBusTransmit.Columns.Add(columnNotes);

            // DoubleBuffered is protected on Control, so reflection with NonPublic is used to
            // switch it on. The mouse handlers below turn it off and back on the same way.
            Type dgvType = this.dataGridView_CanBusTransmit.GetType();
            PropertyInfo? pi = dgvType.GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            pi.SetValue(this.dataGridView_CanBusTransmit, true, null);
        }

        private void dataGridView_CanBusTransmit_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            // An index of -1 means a header cell rather than a data cell.
            Boolean validClick = (e.RowIndex != -1 && e.ColumnIndex != -1); //Make sure the clicked row/column is valid.
            var datagridview = sender as DataGridView;

            // Check to make sure the cell clicked is the cell containing the combobox 
            if (datagridview.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn ddl && validClick)
            {
                // BeginEdit(true) creates the editing ComboBox, and opening its list lets a single
                // click both enter the cell and show the choices.
                datagridview.BeginEdit(true);
                ((ComboBox)datagridview.EditingControl).DroppedDown = true;
            }
        }

        /// <summary>
        /// event to load defaults for the new row
        /// keeps combobox cells with no default dropdown value from generating errors when binding to the CanTxMessage list
        /// </summary>
        private void dataGridView_CanBusTransmit_DefaultValuesNeeded(object sender, DataGridViewRowEventArgs e)
        {
            // Values are written as strings to match the string-typed bound properties;
            // ChannelNumber, for instance, is later read back with int.TryParse.
            e.Row.Cells["CHANNELNUMBER"].Value = "1";
            e.Row.Cells["DLC"].Value = "8";
            e.Row.Cells["STARTBIT"].Value = "0";
            // This matches the placeholder tested in GenerateDefaultTransmitData, so a new row
            // counts as untouched and can still receive a type-specific default.
            e.Row.Cells["DATA"].Value = "00-00-00-00 - 00-00-00-00";
            e.Row.Cells["DATATYPE"].Value = CanBusDataType.RawHex.ToString();
            e.Row.Cells["FUNCTION"].Value = CanBusTransmitFunction.None.ToString();
            e.Row.Cells["BYTEORDER"].Value = CanBusByteOrder.LSB.ToString();
            e.Row.Cells["REPEAT"].Value = false;
            e.Row.Cells["REPEATMS"].Value = CanBusRepeatMS.ms100.ToString();
        }

        /// <summary>
        /// event to show default display values for empty cells
        /// keeps combobox cells with no value from generating errors when binding to the CanTxMessage list
        /// </summary>
        private void dataGridView_CanBusTransmit_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            //datatype
            if (e.ColumnIndex == this.dataGridView_CanBusTransmit.Columns["DATATYPE"].Index && e.Value == null)
            {
                // Only the displayed text changes; the bound value stays null until the user picks
                // an entry.
                e.Value = "Raw Hex";
            }
            //function
            if (e.ColumnIndex == this.dataGridView_CanBusTransmit.Columns["FUNCTION"].Index && e.Value == null)
            {
                e.Value = CanBusTransmitFunction.None.ToString();
            }
            //byte order
            if (e.ColumnIndex == this.dataGridView_CanBusTransmit.Columns["BYTEORDER"].Index && e.Value == null)
            {
                e.Value = CanBusByteOrder.LSB.ToString();
            }
            //transmit button
            if (e.ColumnIndex == this.dataGridView_CanBusTransmit.Columns["TRANSMITBUTTON"].Index && e.Value == null)
            {
                e.Value = "Transmit";
            }
        }

        /// <summary>
        /// force the the changed state of the combo boxes so the events fire immediately
        /// </summary>
        private void dataGridView_CanBusTransmit_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // The listed columns are combo boxes, a checkbox and the text-button ID. Each of them
            // commits as soon as it turns dirty, so the bound message changes without waiting for
            // the cell to lose focus. Text columns such as DATA keep the normal commit on leaving
            // the cell.
            if (((DataGridView)sender).CurrentCell.ColumnIndex == this.dataGridView_CanBusTransmit.Columns["REPEAT"].Index ||
                ((DataGridView)sender).CurrentCell.ColumnIndex == this.dataGridView_CanBusTransmit.Columns["REPEATMS"].Index ||
                ((DataGridView)sender).CurrentCell.ColumnIndex == this.dataGridView_CanBusTransmit.Columns["BYTEORDER"].Index ||
                ((DataGridView)sender).CurrentCell.ColumnIndex == this.dataGridView_CanBusTransmit.Columns["DATATYPE"].Index ||
                ((DataGridView)sender).CurrentCell.ColumnIndex == this.dataGridView_CanBusTransmit.Columns["FUNCTION"].Index ||
                ((DataGridView)sender).CurrentCell.ColumnIndex == this.dataGridView_CanBusTransmit.Columns["MESSAGEID"].Index)
            {
                if (this.dataGridView_CanBusTransmit.IsCurrentCellDirty)
                {
                    this.dataGridView_CanBusTransmit.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }

            }
        }

        /// <summary>
        /// Writes a placeholder payload into the row's DATA cell based on its DATATYPE and FUNCTION
        /// strings. It does so only when the cell holds the eight-byte hex default or is empty, so
        /// user-entered data is never overwritten. For raw hex, decimal, binary and ASCII it also
        /// resets FUNCTION to None unless the row is CloneChannel. totalBits only affects the
        /// binary case.
        /// </summary>
        public void GenerateDefaultTransmitData(object sender, int rowIndex, int totalBits)
        {
            DataGridView dgv = ((DataGridView)sender);
            if (dgv.Rows[rowIndex] == null)
            {
                return;
            }

            // FUNCTION and DATATYPE cells hold enum member names, so the comparisons below match
            // them against ToString() of each member.
            var function = (string)dgv.Rows[rowIndex].Cells[dgv.Columns["FUNCTION"].Index].Value;
            var dataType = (string)dgv.Rows[rowIndex].Cells[dgv.Columns["DATATYPE"].Index].Value;
            DataGridViewCell dataCell = dgv.Rows[rowIndex].Cells[dgv.Columns["DATA"].Index];

            // Both comparisons are always evaluated, because the operator is the non-short-circuit
            // form.
            if ((string)dataCell.Value == "00-00-00-00 - 00-00-00-00" | (string)dataCell.Value == "")
            {
                if (dataType == CanBusDataType.RawHex.ToString())
                {
                    dataCell.Value = $"00-00-00-00 - 00-00-00-00";
                    if (dgv.Rows[rowIndex].Cells[dgv.Columns["FUNCTION"].Index].Value.ToString() != CanBusTransmitFunction.CloneChannel.ToString())
                    {
                        dgv.Rows[rowIndex].Cells[dgv.Columns["FUNCTION"].Index].Value = CanBusTransmitFunction.None.ToString();
                    }
                }
                else if (dataType == CanBusDataType.RawDec.ToString())
                {
                    // Three digits per byte give the widest decimal form of a byte, 255.
                    dataCell.Value = $"000-000-000-000 - 000-000-000-000";
                    if (dgv.Rows[rowIndex].Cells[dgv.Columns["FUNCTION"].Index].Value.ToString() != CanBusTransmitFunction.CloneChannel.ToString())
                    {
                        dgv.Rows[rowIndex].Cells[dgv.Columns["FUNCTION"].Index].Value = CanBusTransmitFunction.None.ToString();
                    }
                }
                else if (dataType == CanBusDataType.RawBin.ToString())
                {
                    // Any width other than 64 bits gives an ungrouped run of zeros; for example,
                    // 16 gives "0000000000000000" and 0 gives an empty string. A negative count
                    // makes the string constructor throw.
                    if (totalBits != 64)
                    {
                        dataCell.Value = $"{new string('0', totalBits)}";
                    }
                    else
                    {
                        // At a full 64 bits the zeros are split into eight byte groups, matching
                        // the layout of the hex and decimal placeholders.
                        dataCell.Value = $"00000000-00000000-00000000-00000000 - 00000000-00000000-00000000-00000000";
                    }
                    if (dgv.Rows[rowIndex].Cells[dgv.Columns["FUNCTION"].Index].Value.ToString() != CanBusTransmitFunction.CloneChannel.ToString())
                    {
                        dgv.Rows[rowIndex].Cells[dgv.Columns["FUNCTION"].Index].Value = CanBusTransmitFunction.None.ToString();
                    }
                }
                else if (dataType == CanBusDataType.Float32.ToString() | dataType == CanBusDataType.Float64.ToString())
                {
                    if (function == CanBusTransmitFunction.SineWave.ToString() || function == CanBusTransmitFunction.SquareWave.ToString() || function == CanBusTransmitFunction.TriangleWave.ToString() || function == CanBusTransmitFunction.SawtoothWave.ToString())
                    {
                        // Following the generator tooltip's order of Hz, minimum and maximum, this
                        // is a 0.1 Hz wave between 0 and 10.
                        dataCell.Value = "0.1,0,10";
                    }
                    else
                    {
                        // Float types keep their FUNCTION setting, unlike the raw types, so a
                        // generator stays selected.
                        dataCell.Value = "0.0";
                    }
                }
                else if (dataType == CanBusDataType.SInt8.ToString() | dataType == CanBusDataType.SInt16.ToString() | dataType == CanBusDataType.SInt32.ToString() | dataType == CanBusDataType.SInt64.ToString() | dataType == CanBusDataType.UInt8.ToString() | dataType == CanBusDataType.UInt16.ToString() | dataType == CanBusDataType.UInt32.ToString() | dataType == CanBusDataType.UInt64.ToString())
                {
                    if (function == CanBusTransmitFunction.SineWave.ToString() || function == CanBusTransmitFunction.SquareWave.ToString() || function == CanBusTransmitFunction.TriangleWave.ToString() || function == CanBusTransmitFunction.SawtoothWave.ToString())
                    {
                        dataCell.Value = "0.1,0,10";
                    }
                    else
                    {
                        // Integer types also keep their FUNCTION; only the wave generators get the
                        // three-part parameter string.
                        dataCell.Value = "0";
                    }
                }
                else if (dataType == CanBusDataType.Ascii.ToString())
                {
                    dataCell.Value = "";
                    if (dgv.Rows[rowIndex].Cells[dgv.Columns["FUNCTION"].Index].Value.ToString() != CanBusTransmitFunction.CloneChannel.ToString())
                    {
                        dgv.Rows[rowIndex].Cells[dgv.Columns["FUNCTION"].Index].Value = CanBusTransmitFunction.None.ToString();
                    }
                }
                else
                {
                    // Any other type falls back to the hex placeholder and leaves FUNCTION
                    // untouched.
                    dataCell.Value = $"00-00-00-00 - 00-00-00-00";
                }
            }
        }
        /// <summary>
        /// Also called from the context menu with null arguments; neither argument is read.
        /// </summary>
        private void toolStripButton_Delete_Click(object sender, EventArgs e)
        {
            if (this.DataGridView.CurrentRow != null)
            {
                // The row is removed by taking its bound item out of the bus's message list, not
                // by removing the grid row.
                this.canBus.CanTxMessages.Remove((CanTxMessage)this.DataGridView.CurrentRow.DataBoundItem);
            }
        }

        /// <summary>
        /// Moves the current message one place toward the top and keeps it selected.
        /// </summary>
        private void toolStripButton_MoveUp_Click(object sender, EventArgs e)
        {
            if (this.DataGridView.CurrentRow != null)
            {
                CanTxMessage ctm = (CanTxMessage)this.DataGridView.CurrentRow.DataBoundItem;
                // The position is looked up in the grid's data source; index 0 means the row is
                // already first, so nothing moves.
                int index = ((CanTxMessages)this.DataGridView.DataSource!).IndexOf(ctm);
                if (!(index == 0))
                {
                    this.canBus.CanTxMessages.Remove(ctm);
                    this.canBus.CanTxMessages.Insert(index - 1, ctm);
                    // This moves the current cell with the item; for example, a message at index 3
                    // is reinserted at 2, and column 0 of row 2 becomes current.
                    this.DataGridView.CurrentCell = this.DataGridView[0, index - 1];
                }
            }
        }

        /// <summary>
        /// Moves the current message one place toward the bottom and keeps it selected.
        /// </summary>
        private void toolStripButton_MoveDown_Click(object sender, EventArgs e)
        {
            if (this.DataGridView.CurrentRow != null)
            {
                CanTxMessage ctm = (CanTxMessage)this.DataGridView.CurrentRow.DataBoundItem;
                int index = ((CanTxMessages)this.DataGridView.DataSource!).IndexOf(ctm);
                // The last index is Count - 1; with five messages, index 4 does not move.
                if (!(index == ((CanTxMessages)this.DataGridView.DataSource!).Count - 1))
                {
                    this.canBus.CanTxMessages.Remove(ctm);
                    this.canBus.CanTxMessages.Insert(index + 1, ctm);
                    this.DataGridView.CurrentCell = this.DataGridView[0, index + 1];
                }
            }
        }

        /// <summary>
        /// Also called from the context menu with null arguments, which it ignores.
        /// </summary>
        private void toolStripButton_Duplicate_Click(object sender, EventArgs e)
        {
            if (this.DataGridView.CurrentRow != null)
            {
                CanTxMessage ctm = (CanTxMessage)this.DataGridView.CurrentRow.DataBoundItem;
                CanTxMessages items = (CanTxMessages)this.DataGridView.DataSource!;
                // The copy constructor makes the new item, and inserting at the original's index
                // puts the copy above it, pushing the original down one row.
                items.Insert(items.IndexOf(ctm), new CanTxMessage(ctm));
            }
        }

        /// <summary>
        /// A left press on a column header switches double buffering off; MouseUp or MouseLeave
        /// turns it back on. A right press selects the row under the pointer and opens a
        /// Delete/Duplicate menu for it.
        /// </summary>
        private void dataGridView_CanBusTransmit_MouseDown(object sender, MouseEventArgs e)
        {
            // A hit on the header row gives RowIndex -1, and a hit on the row header gives
            // ColumnIndex -1.
            DataGridView.HitTestInfo hit = ((DataGridView)sender).HitTest(e.X, e.Y);
            if (e.Button == MouseButtons.Left && hit.ColumnIndex >= 0 && hit.RowIndex == -1)
            {
                Type dgvType = this.dataGridView_CanBusTransmit.GetType();
                PropertyInfo? pi = dgvType.GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                pi.SetValue(this.dataGridView_CanBusTransmit, false, null);
            }
            if (e.Button == MouseButtons.Right)
            {
                ((DataGridView)sender).ClearSelection();
                // A right click on the header row or an empty area gives RowIndex -1, so indexing
                // Rows throws. The empty catch then means no menu is shown.
                try
                {
                    ((DataGridView)sender).Rows[hit.RowIndex].Selected = true;
                    ((DataGridView)sender).CurrentCell = ((DataGridView)sender).Rows[hit.RowIndex].Cells[0];

                    // A new menu is built on each right click, and selecting the row first makes
                    // Delete and Duplicate act on the row that was clicked.
                    ContextMenuStrip cms = new ContextMenuStrip();
                    // Disposed once closed, after a chosen item's Click has run.
                    cms.Closed += (o, a) => { this.BeginInvoke(new Action(cms.Dispose)); };

                    ToolStripMenuItem tsmi = new ToolStripMenuItem("Delete");
                    tsmi.Click += (o, a) => { this.toolStripButton_Delete_Click(null, null); };
                    cms.Items.Add(tsmi);

                    tsmi = new ToolStripMenuItem("Duplicate");
                    tsmi.Click += (o, a) => { this.toolStripButton_Duplicate_Click(null, null); };
                    cms.Items.Add(tsmi);

                    cms.Show((DataGridView)sender, new Point(e.X, e.Y));
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Restores double buffering after a header press, and is harmless when it is already on.
        /// </summary>
        private void dataGridView_CanBusTransmit_MouseUp(object sender, MouseEventArgs e)
        {
            Type dgvType = this.dataGridView_CanBusTransmit.GetType();
            PropertyInfo? pi = dgvType.GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            pi.SetValue(this.dataGridView_CanBusTransmit, true, null);
        }

        /// <summary>
        /// Restores double buffering if the pointer leaves the grid before the button is released,
        /// where no MouseUp would reach the grid.
        /// </summary>
        private void dataGridView_CanBusTransmit_MouseLeave(object sender, EventArgs e)
        {
            Type dgvType = this.dataGridView_CanBusTransmit.GetType();
            PropertyInfo? pi = dgvType.GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            pi.SetValue(this.dataGridView_CanBusTransmit, true, null);
        }

        /// <summary>
        /// Cancelling the close and hiding the window keeps this instance, its grid binding and its
        /// bus subscription alive, so it can be shown again.
        /// </summary>
        private void CanTransmitDockableWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
        /// <summary>
        /// The split button starting hidden in the designer is the only caller; it sets the label
        /// directly and then the bus's render type. It needs CanBus to be assigned.
        /// </summary>
        private void hexToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.toolStripSplitButton_MessageIDFormat.Text = "Message ID Format (Hex)";
            this.canBus.MessageIDRenderType = CanBusDataType.RawHex;
        }

        /// <summary>
        /// The decimal counterpart of the hex item: it sets the label and switches the bus to
        /// RawDec.
        /// </summary>
        private void decToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.toolStripSplitButton_MessageIDFormat.Text = "Message ID Format (Dec)";
            this.canBus.MessageIDRenderType = CanBusDataType.RawDec;
        }
    }
}
