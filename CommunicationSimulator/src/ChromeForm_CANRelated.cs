/*
 * Builds CAN and window behaviour for the main form: it renders CAN frame bytes as text in a
 * chosen data type and byte order, turns selections and right-clicks in the receive grid into
 * entries on the CAN bus watch list, and wires each dockable window's events back to form
 * handlers. The receive grid's right-click handler builds a context menu from the channel's CAN
 * descriptor file, and each menu item routes through MiDbc_Click to AddSignal, which reads that
 * descriptor again. Most edit events end in SetDirtyFlag, and filter and logging changes are
 * written into mSimulatorSettings. Some construct methods copy references to other windows or
 * handlers, so those objects must already exist when the methods are called. Two selection
 * handlers show the time between the first and last selected timestamps in the status bar.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CanCommunication;
using Common;
using Common_UI;
using FilterHandlerSystem;
using MessageHandlerSystem;
using ScriptingHandlerSystem;
using SequenceHandlerSystem;
using WeifenLuo.WinFormsUI.Docking;

namespace CommunicationSimulator
{
    public partial class ChromeForm : Form
    {
        /// <summary>
        /// Returns an empty string when the byte count does not match the type's width (8, 4, 2 or
        /// 1), for RawBit and other types not listed, and when any conversion throws. Work is done
        /// on a clone so the MSB reversal never changes the caller's array. A null array fails at
        /// the clone, which sits before the try, so that exception reaches the caller.
        /// </summary>
        private string ConvertBytesToString(byte[] data, CanBusByteOrder ByteOrder, CanBusDataType dataType)
        {
            string result = "";
            // Cloned because Array.Reverse below works in place.
            byte[] databytes = (byte [] )data.Clone();
            int length = databytes.Length;
            
            try
            {
                switch (dataType)
                {
                    case CanBusDataType.RawHex:
                        result = databytes.ByteArrayToHexString();
                        break;
                    case CanBusDataType.RawDec:
                        result = databytes.ByteArrayToDecString(" ");
                        break;
                    case CanBusDataType.Float64:
                        if (length == 8)
                        {
                            // BitConverter reads in the host's byte order, so on a little-endian
                            // host reversing an MSB-first array gives the big-endian value.
                            if (ByteOrder == CanBusByteOrder.MSB)
                            {
                                Array.Reverse(databytes);
                            }
                            result += BitConverter.ToDouble(databytes, 0).ToString();
                        }
                        break;
                    case CanBusDataType.SInt64:
                        if (length == 8)
                        {
                            if (ByteOrder == CanBusByteOrder.MSB)
                            {
                                Array.Reverse(databytes);
                            }
                            result += BitConverter.ToInt64(databytes, 0).ToString();
                        }
                        break;
                    case CanBusDataType.UInt64:
                        if (length == 8)
                        {
                            if (ByteOrder == CanBusByteOrder.MSB)
                            {
                                Array.Reverse(databytes);
                            }
                            result += BitConverter.ToUInt64(databytes, 0).ToString();
                        }
                        break;
                    case CanBusDataType.Float32:
                        if (length == 4)
                        {
                            if (ByteOrder == CanBusByteOrder.MSB)
                            {
                                Array.Reverse(databytes);
                            }
                            result += BitConverter.ToSingle(databytes, 0).ToString();
                        }
                        break;
                    case CanBusDataType.SInt32:
                        if (length == 4)
                        {
                            if (ByteOrder == CanBusByteOrder.MSB)
                            {
                                Array.Reverse(databytes);
                            }
                            result += BitConverter.ToInt32(databytes, 0).ToString();
                        }
                        break;
                    case CanBusDataType.UInt32:
                        if (length == 4)
                        {
                            if (ByteOrder == CanBusByteOrder.MSB)
                            {
                                Array.Reverse(databytes);
                            }
                            result += BitConverter.ToUInt32(databytes, 0).ToString();
                        }
                        break;
                    case CanBusDataType.SInt16:
                        if (length == 2)
                        {
                            if (ByteOrder == CanBusByteOrder.MSB)
                            {
                                Array.Reverse(databytes);
                            }
                            result += BitConverter.ToInt16(databytes, 0).ToString();
                        }
                        break;
                    // Example: bytes 01 02 give 513 for LSB, while for MSB they are reversed to 02
                    // 01 and give 258.
                    case CanBusDataType.UInt16:
                        if (length == 2)
                        {
                            if (ByteOrder == CanBusByteOrder.MSB)
                            {
                                Array.Reverse(databytes);
                            }
                            result += BitConverter.ToUInt16(databytes, 0).ToString();
                        }
                        break;
                    // The cast keeps the bit pattern, so byte 0xFF is shown as -1 here and as 255
                    // for UInt8.
                    case CanBusDataType.SInt8:
                        if (length == 1)
                        {
                            result = ((sbyte)databytes[0]).ToString();
                        }
                        break; 
                    case CanBusDataType.UInt8:
                        if (length == 1)
                        {
                            result = databytes[0].ToString();
                        }
                        break;
                    case CanBusDataType.Ascii:
                        result = databytes.ByteArrayToString();
                        break;
                    default:
                        result = "";
                        break;
                }
                return result;
            }
            catch
            {
                return "";
            }

        }

        /// <summary>
        /// Handles the watch-as menu items; the sender's Tag holds the data type and its Text
        /// decides the byte order. A cell in the receive grid must be in edit mode, because the
        /// start bit and length come from the caret and the selection in the editing text box.
        /// </summary>
        private void WatchAsDataType(object sender, EventArgs e)
        {
            CanBusDataType selectedDataType = (CanBusDataType)((ToolStripMenuItem)sender).Tag;
            string menuItemText = ((ToolStripMenuItem)sender).Text;

            // EditingControl is null when no cell is being edited, so the reads below would throw
            // in that case.
            TextBoxBase textboxEditControl = (TextBoxBase)mCanReceiveDockableWindow.DataGridView.EditingControl;

            string SelectedText = textboxEditControl.SelectedText;
            int selectionStart = textboxEditControl.SelectionStart;

            // Any menu text that contains "MSB" selects big-endian; every other item defaults to
            // LSB.
            string selectedByteOrder = "LSB";
            if (((ToolStripMenuItem)sender).Text.Contains("MSB"))
            {
                selectedByteOrder = "MSB";
            }

            // These defaults apply when the row is rendered as neither raw hex nor raw decimal.
            int startBit = 0;
            int length = 1;

            CanRxMessage selectedRow = (CanRxMessage)mCanReceiveDockableWindow.DataGridView.CurrentRow.DataBoundItem;
            if (selectedRow.DataRenderType == CanBusDataType.RawHex)
            {
                // Counts the bytes in the text before the selection and converts to bits; for
                // example, a prefix that parses to 2 bytes gives startBit 16, and one selected
                // byte gives length 8.
                startBit = ((TextBox)textboxEditControl).Text.Substring(0, selectionStart).HexStringToByteArray().Length * 8;
                length = SelectedText.HexStringToByteArray().Length * 8;
            }
            if (selectedRow.DataRenderType == CanBusDataType.RawDec)
            {
                startBit = ((TextBox)textboxEditControl).Text.Substring(0, selectionStart).DecStringToByteArray().Length * 8;
                length = SelectedText.DecStringToByteArray().Length * 8;
            }
            if (selectedDataType == CanBusDataType.RawBit)
            {
                // The first 8 characters of the item text hold the 1-based bit number, so "RawBit
                // 3" becomes "3" and then 2, an offset added to the byte start. Only one digit
                // fits in those 8 characters.
                int bit = Convert.ToInt32(menuItemText.Substring(0, 8).Replace("RawBit ", "")) - 1;
                startBit += bit;
                length = 1;
            }

            // The byte order is passed as text ("LSB" or "MSB"), and the row's Notes are passed as
            // the entry's name.
            RenderableCanMessage rcm = new RenderableCanMessage((CanRxMessage)mCanReceiveDockableWindow.DataGridView.CurrentRow.DataBoundItem, startBit, length, selectedDataType, selectedByteOrder, selectedRow.Notes);
            mCanBus.AddMessageToWatchList(rcm);
        }

        private void ConstructCanWatchDockableWindow()
        {
            // The watch grid shares the commit/dirty handler and the timestamp-difference handler
            // with the other grids, and it is bound to the bus's watch list.
            mCanWatchDockableWindow = new CanWatchDockableWindow();
            mCanWatchDockableWindow.DataGridView.CurrentCellDirtyStateChanged += new System.EventHandler(this.dataGridView_CurrentCellDirtyStateChanged);
            mCanWatchDockableWindow.DataGridView.DataSource = mCanBus.CanMessagesWatchList;
            mCanWatchDockableWindow.DataGridView.SelectionChanged += new System.EventHandler(this.DataGridView_SelectionChanged);
            mCanWatchDockableWindow.CanBus = mCanBus;
        }

        private void ConstructCanTransmitDockableWindow()
        {
            // Handlers are attached before the grid is bound to the bus's transmit message list.
            mCanTransmitDockableWindow = new CanTransmitDockableWindow();
            mCanTransmitDockableWindow.DataGridView.CellContentClick += new DataGridViewCellEventHandler(this.MCanTransmitDataGridView_CellContentClick);
            mCanTransmitDockableWindow.DataGridView.CellValueChanged += new DataGridViewCellEventHandler(this.MCanTransmitDataGridView_CellValueChanged);
            mCanTransmitDockableWindow.DataGridView.CurrentCellDirtyStateChanged += new System.EventHandler(this.dataGridView_CurrentCellDirtyStateChanged);

            mCanTransmitDockableWindow.CanBus = mCanBus;
            mCanTransmitDockableWindow.DataGridView.DataSource = mCanBus.CanTxMessages;
        }

        /// <summary>
        /// Regenerates default transmit data for the row, passing 64, when its data type or
        /// function column changes, so the data always matches the new choice.
        /// </summary>
        private void MCanTransmitDataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            //Setting Data column in dataGridView_CanTransmit to default values
            //if one of the columns has changed
            if (e.ColumnIndex == ((DataGridView)sender).Columns["DATATYPE"].Index ||
                e.ColumnIndex == ((DataGridView)sender).Columns["FUNCTION"].Index)
            {
                mCanTransmitDockableWindow.GenerateDefaultTransmitData(sender, e.RowIndex, 64);
            }
        }

        private void MCanTransmitDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // RowIndex is -1 for the column header, so clicks there never transmit.
            if (e.ColumnIndex == ((DataGridView)sender).Columns["TRANSMITBUTTON"].Index && e.RowIndex >= 0)
            {
                CanTxMessage selectedDataRow = (CanTxMessage)(((DataGridView)sender).Rows[e.RowIndex].DataBoundItem);
                TransmitRowData(selectedDataRow);
            }
        }

        /// <summary>
        /// Shows a descriptor-driven context menu on right-click, but only when no cell is in edit
        /// mode. The row under the cursor is selected first, because MiDbc_Click later reads
        /// SelectedRows[0].
        /// </summary>
        private void CanReceive_DataGridView_MouseDown(object sender, MouseEventArgs e)
        {
            if ((((DataGridView)sender).EditingControl == null) & (e.Button == MouseButtons.Right))
            {
                // Clicking below the last row gives RowIndex -1; indexing Rows with it throws, and
                // the catch below then skips the menu.
                DataGridView.HitTestInfo hit = ((DataGridView)sender).HitTest(e.X, e.Y);
                ((DataGridView)sender).ClearSelection();
                try
                {
                    ((DataGridView)sender).Rows[hit.RowIndex].Selected = true;
                    CanRxMessage selectedRow = (CanRxMessage)((DataGridView)sender).Rows[hit.RowIndex].DataBoundItem;

                    // Channels "1" and "2" with no loaded descriptor return without a menu. Any
                    // other channel value leaves this null, so the foreach throws and the catch
                    // hides the menu.
                    CanBusDescriptorFileDbc selectedCanDbc = null;
                    if ((selectedRow.ChannelNumber == "1") && (mCanBus.Channel1CanBusDescriptorFile != null))
                    {
                        selectedCanDbc = mCanBus.Channel1CanBusDescriptorFile;
                    }
                    else
                    {
                        if ((selectedRow.ChannelNumber == "1") && (mCanBus.Channel1CanBusDescriptorFile == null))
                        {
                            return;
                        }
                    }

                    if ((selectedRow.ChannelNumber == "2") && (mCanBus.Channel2CanBusDescriptorFile != null))
                    {
                        selectedCanDbc = mCanBus.Channel2CanBusDescriptorFile;
                    }
                    else
                    {
                        if ((selectedRow.ChannelNumber == "2") && (mCanBus.Channel2CanBusDescriptorFile == null))
                        {
                            return;
                        }
                    }




                    ContextMenuStrip contextMenu = new ContextMenuStrip();
                    // The Tag carries the channel number so that MiDbc_Click and AddSignal know
                    // which descriptor to query.
                    ToolStripMenuItem mi = new ToolStripMenuItem("Watch Message");

                    mi.Click += new System.EventHandler(MiDbc_Click);
                    mi.Tag = selectedRow.ChannelNumber;
                    contextMenu.Items.Add(mi);

                    // Every descriptor entry whose ID matches adds its own block of items, so the
                    // menu lists one signal item per signal after a separator, then "Watch All
                    // Signals".
                    foreach (DbcMessageDescriptor item in selectedCanDbc.MessageDescriptors)
                    {
                        if (item.MessageID == selectedRow.MessageId)
                        {
                            if (item.SignalDescriptors.Count > 0)
                            {
                                contextMenu.Items.Add(new ToolStripSeparator());
                                mi = new ToolStripMenuItem("Watch All Signals");
                                mi.Click += new System.EventHandler(MiDbc_Click);
                                string Signals = "";
                                foreach (DbcSignalDescriptor signal in item.SignalDescriptors)
                                {
                                    // Builds a leading-comma list of names; for channel "1" with
                                    // signals A and B the tag becomes "1,A,B", which MiDbc_Click
                                    // splits back apart.
                                    Signals += "," + signal.SignalName;
                                    ToolStripMenuItem si = new ToolStripMenuItem(signal.SignalName);
                                    si.Click += new System.EventHandler(MiDbc_Click);
                                    si.Tag = selectedRow.ChannelNumber;
                                    contextMenu.Items.Add(si);
                                }
                                if (!String.IsNullOrEmpty(Signals))
                                {
                                    mi.Tag = selectedRow.ChannelNumber + Signals;
                                }

                                ToolStripSeparator menuSeparator = new ToolStripSeparator();
                                contextMenu.Items.Add(menuSeparator);
                                contextMenu.Items.Add(mi);
                            }
                            else
                            {
                                contextMenu.Items.Add(new ToolStripSeparator());
                                mi = new ToolStripMenuItem("No signals found for message in CAN descriptor");
                                contextMenu.Items.Add(mi);
                            }
                        }
                    }

                    // Shown at the click point, relative to the grid.
                    contextMenu.Show(((DataGridView)sender), new Point(e.X, e.Y));

                }
                catch
                {
                    //nothing, just do not show the menu
                    //if the user clicks in a cell without anything
                    //not a valid row index
                }


            }
        }

        /// <summary>
        /// Dispatches on the clicked item's text. "Watch Message" watches the whole frame, 64 bits
        /// from bit 0 as raw hex LSB; "Watch All Signals" adds each name in its tag; any other item
        /// is a single signal whose text is the signal name and whose tag is the channel.
        /// </summary>
        private void MiDbc_Click(object sender, EventArgs e)
        {
            CanRxMessage selectedRow = (CanRxMessage)mCanReceiveDockableWindow.DataGridView.SelectedRows[0].DataBoundItem;
            string selectedText = ((ToolStripMenuItem)sender).Text;
            


            if (selectedText == "Watch Message")
            {
                RenderableCanMessage rcm = new RenderableCanMessage(selectedRow, 0, 64, CanBusDataType.RawHex, CanBusByteOrder.LSB.ToString(), selectedRow.Notes);
                mCanBus.AddMessageToWatchList(rcm);
            }
            else if (selectedText == "Watch All Signals")
            {
                string[] selectedSignals = ((ToolStripMenuItem)sender).Tag.ToString().Split(',');
                // Starts at 1 because element 0 of the split tag is the channel; for "1,A,B" this
                // calls AddSignal("1", row, "A") and then AddSignal("1", row, "B").
                for (int i = 1; i < selectedSignals.Length; i++) {
                    AddSignal(selectedSignals[0], selectedRow, selectedSignals[i]);
                }
            }
            else
            {
                AddSignal(((ToolStripMenuItem)sender).Tag.ToString(), selectedRow, selectedText);
            }
        }

        /// <summary>
        /// Channel "1" uses the first descriptor and every other value uses the second. When the
        /// descriptor has no matching signal, nothing is added. The signal's start bit, length,
        /// render type, byte order, offset and factor (stored as Gain) define the watch entry.
        /// </summary>
        private void AddSignal(string channelNumber, CanRxMessage canRxMessage, string SignalName)
        {

            DbcSignalDescriptor sig;

            if (channelNumber == "1")
            {
                sig = mCanBus.Channel1CanBusDescriptorFile.GetSignalInfo(canRxMessage.MessageId, SignalName);
                
            }
            else
            {
                sig = mCanBus.Channel2CanBusDescriptorFile.GetSignalInfo(canRxMessage.MessageId, SignalName);
            }
            if (sig != null)
            {
                RenderableCanMessage rcm = new RenderableCanMessage(canRxMessage, sig.StartBit, sig.Length, sig.RenderDataType, sig.ByteOrder, sig.SignalName);
                rcm.Offset = sig.Offset;
                rcm.Gain = sig.Factor;
                mCanBus.AddMessageToWatchList(rcm);
            }
        }

        /// <summary>
        /// Commits the edit as soon as a cell becomes dirty, so changes reach the bound data
        /// without the user leaving the cell. The form is then marked dirty.
        /// </summary>
        private void dataGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // The check matches grids by their Name, so it depends on the watch grid keeping that
            // name.
            if (
                (((DataGridView)sender).Name == "dataGridView_CanBusWatchList")
                && (((DataGridView)sender).CurrentCell.ColumnIndex == ((DataGridView)sender).Columns["VARIABLE"].Index)
                )
            {
                //not Commiting changes while editing, will stall the editing combobox
                return;
            }
            if (((DataGridView)sender).IsCurrentCellDirty)
            {
                ((DataGridView)sender).CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
            // Runs whenever this event fires and the early return above is not taken, even if
            // nothing needed committing.
            SetDirtyFlag();
          
        }

        private void ConstructInitVariablesWindow()
        {
            mInitVariablesDockableWindow = new InitVariablesDockableWindow();
            mInitVariablesDockableWindow.DataChanged += new System.EventHandler(this.mInitVariablesWindow_DataChanged);

        }

        private void mInitVariablesWindow_DataChanged(object sender, EventArgs e)
        {
            SetDirtyFlag();
        }

        /// <summary>
        /// Copies the message handler and device-command editor references at this moment, so those
        /// must be built before this call or the tracer keeps nulls.
        /// </summary>
        private void ConstructMessageTracerWindow()
        {
            mMessageTracerDockableWindow = new MessageTracerDockableWindow();
            mMessageTracerDockableWindow.MessageHandlerRef = mMessageHandler;
            mMessageTracerDockableWindow.DeviceCommandsEditorDockableWindowRef = mDeviceCommandEditorDockableWindow;
        }

        private void ConstructScriptEditorWindow()
        {
            mScriptingSystemEditorDockableWindow = new ScriptingSystemEditorDockableWindow();
            mScriptingSystemEditorDockableWindow.ApplyCodeChange += new System.EventHandler(this.se_ApplyCodeChange);
            mScriptingSystemEditorDockableWindow.DataChanged += new System.EventHandler(this.mScriptingSystemEditorDockable_DataChanged);
            mScriptingSystemEditorDockableWindow.SaveFileEvent += new System.EventHandler(this.mScriptingSystemEditorDockable_SaveFileEvent);

        }

        private void mScriptingSystemEditorDockable_SaveFileEvent(object sender, EventArgs e)
        {
            // Saving from the script editor reuses the toolbar save handler, passing null event
            // args.
            toolStripButton_Save_Click(sender, null);
        }

        private void mScriptingSystemEditorDockable_DataChanged(object sender, EventArgs e)
        {

            SetDirtyFlag();
        }

        private void ConstructDeviceCommandEditorWindow()
        {
            mDeviceCommandEditorDockableWindow = new DeviceCommandsEditorDockableWindow();
            mDeviceCommandEditorDockableWindow.DataChanged += new System.EventHandler(this.mDeviceCommandEditorWindow_DataChanged);
        }

        private void mDeviceCommandEditorWindow_DataChanged(object sender, EventArgs e)
        {
            SetDirtyFlag();
        }

        /// <summary>
        /// The handler takes the bracket data type from settings, then takes the settings'
        /// init-variable and auto-response collections. ConstructEditor is called last, after both
        /// collections are assigned.
        /// </summary>
        private void ConstructAutoResponseSystem()
        {

            mMessageHandler = new MessageHandler(mSimulatorSettings.Bracket_DataType);
            mMessageHandler.AutoResponseUpdated += new AutoResponseLinesUpdatedEventArgs(mAutoResponseHelper_AutoResponseUpdated);


            mMessageHandler.IntiVariables = mSimulatorSettings.InitVariableValues;
            mMessageHandler.AutoResponseLines = mSimulatorSettings.Autoresponses;
            mMessageHandler.ConstructEditor();
        }

        private void ConstructEditFiltersWindow()
        {

            mEditFiltersDockableWindow = new EditFiltersDockableWindow();
            mEditFiltersDockableWindow.ChangesApplied += new FilterRuleLinesUpdatedEventArgs(mEditFiltersWindow_ChangesApplied);
        }


        private void ConstructWebClientWindow()
        {
            mWebHttpClientDockableWindow = new WebHttpClient.WebHttpClientDockableWindow();   
        }
        private void ConstructNetStatWindow()
        {
            mNetStatDockableWindow = new NetStatHelperSystem.NetStatDockableWindow();
        }
        /// <summary>
        /// Takes the builder window from mSequenceHandler, so the sequence handler must already
        /// exist.
        /// </summary>
        private void ConstructSeqBuilderWindow()
        {

            mSequenceBuilderDockableWindow = mSequenceHandler.SequenceBuilderDockableWindow;
            mSequenceHandler.ChangesApplied += new SequenceHandler.SequenceTableUpdatedEventArgs(MSequenceHandler_ChangesApplied);
        }

        private void MSequenceHandler_ChangesApplied(object sender)
        {
            SetDirtyFlag();
        }

        /// <summary>
        /// Settings are updated first, and the filter handler then takes its rules and mode from
        /// settings, so both hold the same objects.
        /// </summary>
        private void mEditFiltersWindow_ChangesApplied(object sender, FilterSystemMode filterMode, FilterRuleLines filterRuleLines)
        {

            mSimulatorSettings.FilteringMode = filterMode;
            mSimulatorSettings.FilterRules = filterRuleLines;
            mFilterHandlerSystem.FilterRuleLines = mSimulatorSettings.FilterRules;
            mFilterHandlerSystem.FilterSystemMode = mSimulatorSettings.FilteringMode;
            SetDirtyFlag();
        }

        /// <summary>
        /// Stores the window in the field and returns it; every toolbar button and the send
        /// controls are wired to this form's handlers here.
        /// </summary>
        private CommunicationsDockableWindow ConstructCommunicationsForm()
        {

            mCommunicationsDockableWindow = new CommunicationsDockableWindow();
            mCommunicationsDockableWindow.ParentChromeForm = this;
            mCommunicationsDockableWindow.OutputWindow.SelectionChanged += new System.EventHandler(this.mCommunicationsFormOutputWindow_SelectionChanged);
            mCommunicationsDockableWindow.SendText.KeyDown += new KeyEventHandler(CommunicationsFormSendTextCombobox_KeyDown);
            mCommunicationsDockableWindow.SendButton.Click += new EventHandler(CommunicationsFormSendButton_Click);
            mCommunicationsDockableWindow.RepeatButton.Click += new EventHandler(CommunicationsFormRepeatButton_Click);
            mCommunicationsDockableWindow.RepeatDelayTextbox.KeyPress += new KeyPressEventHandler(CommunicationsFormRepeatDelayTextbox_KeyPress);
            
            mCommunicationsDockableWindow.PauseOutputWindowToolBarButton.CheckStateChanged += new EventHandler(PauseOutputWindowToolBarButton_CheckStateChanged);
            mCommunicationsDockableWindow.FilterOutputWindowToolBarButton.CheckStateChanged += new EventHandler(FilterOutputWindowToolBarButton_CheckStateChanged);
            mCommunicationsDockableWindow.EditFilterWindowToolBarButton.Click += new EventHandler(EditFilterWindowToolBarButton_Click);
            mCommunicationsDockableWindow.FilterOutputWindowToolBarButton.Click += new EventHandler(FilterOutputWindowToolBarButton_Click);
            mCommunicationsDockableWindow.ShowWhiteSpaceToolBarButton.Click += new EventHandler(ShowWhiteSpaceToolBarButton_Click);
            mCommunicationsDockableWindow.LogToFileToolBarButton.Click += new EventHandler(LogToFileToolBarButton_Click);
            mCommunicationsDockableWindow.ShowLogFolderToolBarButton.Click += new EventHandler(ShowLogFolderToolBarButton_Click);
            return mCommunicationsDockableWindow;


        }

        /// <summary>
        /// Creates the Logs folder under the application's start folder if it is missing, then
        /// opens it through the shell, which shows it in the system file browser.
        /// </summary>
        private void ShowLogFolderToolBarButton_Click(object sender, EventArgs e)
        {
            if (!System.IO.Directory.Exists(Application.StartupPath.ToString() + @"\Logs\"))
            {
                System.IO.Directory.CreateDirectory(Application.StartupPath.ToString() + @"\Logs\");
            }
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Application.StartupPath + @"\Logs\")
                {
                    UseShellExecute = true
                }
            );
        }

        private void LogToFileToolBarButton_Click(object sender, EventArgs e)
        {
            // Checking the button starts a new log file; unchecking it flushes the buffer and
            // closes the file. The setting mirrors the button each time.
            if(mCommunicationsDockableWindow.LogToFileToolBarButton.Checked)
            {
                mSimulatorSettings.Log_To_File = true;
                this.CreateNewLogFile();
            }
            else
            {
                mSimulatorSettings.Log_To_File = false;
                this.flushfileBufferToFileAndClose();
            }

        }

        private void ShowWhiteSpaceToolBarButton_Click(object sender, EventArgs e)
        {
            // Restarts the delay timer that refreshes the data property grid, and marks the form
            // dirty.
            mUpdateDataPropertyGridDelay.Start();
            SetDirtyFlag();
        }

        private void FilterOutputWindowToolBarButton_Click(object sender, EventArgs e)
        {
            // Both this Click handler and the CheckStateChanged handler write the same Checked
            // value, so one toggle sets the setting twice.
            mSimulatorSettings.FilterSystemEnabled = mCommunicationsDockableWindow.FilterOutputWindowToolBarButton.Checked;
        }

        private void EditFilterWindowToolBarButton_Click(object sender, EventArgs e)
        {
            if (mEditFiltersDockableWindow.IsHidden)
            {
                mEditFiltersDockableWindow.Show(dockPanel1);
                mEditFiltersDockableWindow.DockState = DockState.DockBottom;
            }
            else
            {
                mEditFiltersDockableWindow.Hide();
            }

        }

        private void FilterOutputWindowToolBarButton_CheckStateChanged(object sender, EventArgs e)
        {
            if (((System.Windows.Forms.ToolStripButton)sender).Checked)
            {
                mSimulatorSettings.FilterSystemEnabled = true;
            }
            else
            {
                mSimulatorSettings.FilterSystemEnabled = false;
            }
        }

        private void PauseOutputWindowToolBarButton_CheckStateChanged(object sender, EventArgs e)
        {
            if (((ToolStripButton)sender).Checked)
            {
                mSimulatorSettings.Freeze_Communication_Output_Window = true;
            }
            else
            {
                mSimulatorSettings.Freeze_Communication_Output_Window = false;
            }

            // Restarts the property-grid refresh delay after changing the freeze setting.
            mUpdateDataPropertyGridDelay.Start();
        }

        /// <summary>
        /// Finds hh:mm:ss.fff timestamps in the selected output text and shows the time from the
        /// first match to the last. The dot in the pattern matches any character. Hours are not
        /// shown; for example, 10:00:01.250 to 10:02:03.500 shows 2min(s) 2sec(s) 250mil(s).
        /// </summary>
        private void mCommunicationsFormOutputWindow_SelectionChanged(object sender, EventArgs e)
        {
            /*** Timestamp Diff Calculation ***/
            System.Text.RegularExpressions.MatchCollection timestamps = System.Text.RegularExpressions.Regex.Matches(((RichTextBox)sender).SelectedText.ToString(), @"\d\d:\d\d:\d\d.\d\d\d");
            if (timestamps.Count > 1)
            {
                // A time-only string parses onto today's date, so a selection that crosses
                // midnight gives negative parts.
                DateTime firstTime = DateTime.Parse(timestamps[0].Value);
                DateTime lastTime = DateTime.Parse(timestamps[timestamps.Count - 1].Value);
                TimeSpan span = lastTime.Subtract(firstTime);
                toolStripStatusLabel_TimeDiff.Text = span.Minutes.ToString() + "min(s) " + span.Seconds.ToString() + "sec(s) " + span.Milliseconds.ToString() + "mil(s) ";
            }
            else
            {
                // Fewer than two timestamps resets the label.
                toolStripStatusLabel_TimeDiff.Text = "0min(s) 0sec(s) 0mil(s)";
            }
            /*** Timestamp Diff Calculation ***/
        }

        /// <summary>
        /// Tries two sources in turn: first the selected cells, when the first and last are both in
        /// the TIMESTAMP column and hold DateTime values; then the first cell of the first and last
        /// selected rows. The first source that parses sets the label, and the label resets when
        /// neither does. Both subtract the last item from the first, which is the opposite order to
        /// the output-window handler.
        /// </summary>
        private void DataGridView_SelectionChanged(object sender, EventArgs e)
        {
            //Timestamp Difference Calucations
            if (((DataGridView)sender).SelectedCells.Count > 1 && ((((DataGridView)sender).SelectedCells[0].OwningColumn.Name == "TIMESTAMP") & (((DataGridView)sender).SelectedCells[((DataGridView)sender).SelectedCells.Count - 1].OwningColumn.Name == "TIMESTAMP")))
            {
                try
                {
                    //trying selected cells
                    string lastCellText = ((DateTime)((DataGridView)sender).SelectedCells[((DataGridView)sender).SelectedCells.Count - 1].Value).ToString("MM/dd/yyyy HH:mm:ss.fff");
                    // The cast throws when a cell does not hold a DateTime; the catch then falls
                    // through to the row-based attempt.
                    string firstCellText = ((DateTime)((DataGridView)sender).SelectedCells[0].Value).ToString("MM/dd/yyyy HH:mm:ss.fff");
                    System.Text.RegularExpressions.Match m2 = System.Text.RegularExpressions.Regex.Match(lastCellText, @"\d\d:\d\d:\d\d.\d\d\d");
                    System.Text.RegularExpressions.Match m1 = System.Text.RegularExpressions.Regex.Match(firstCellText, @"\d\d:\d\d:\d\d.\d\d\d");
                    if (m1.Success && m2.Success)
                    {
                        DateTime time2 = DateTime.Parse(lastCellText);
                        DateTime time1 = DateTime.Parse(firstCellText);
                        TimeSpan span = time1.Subtract(time2);
                        toolStripStatusLabel_TimeDiff.Text = span.Minutes.ToString() + "min(s) " + span.Seconds.ToString() + "sec(s) " + span.Milliseconds.ToString() + "mil(s) ";
                        return;
                    }
                }

                catch
                {
                    //doesn't work
                }

            }
            //trying selectedRows
            if (((DataGridView)sender).SelectedRows.Count > 1)
            {
                try
                {
                    // Reads column 0 of each row as text and parses only the matched time part.
                    string lastCellText = ((DataGridView)sender).SelectedRows[((DataGridView)sender).SelectedRows.Count - 1].Cells[0].Value.ToString();
                    string firstCellText = ((DataGridView)sender).SelectedRows[0].Cells[0].Value.ToString();
                    System.Text.RegularExpressions.Match m2 = System.Text.RegularExpressions.Regex.Match(lastCellText, @"\d\d:\d\d:\d\d.\d\d\d");
                    System.Text.RegularExpressions.Match m1 = System.Text.RegularExpressions.Regex.Match(firstCellText, @"\d\d:\d\d:\d\d.\d\d\d");
                    if (m1.Success && m2.Success)
                    {
                        DateTime time2 = DateTime.Parse(m2.Value);
                        DateTime time1 = DateTime.Parse(m1.Value);
                        TimeSpan span = time1.Subtract(time2);
                        toolStripStatusLabel_TimeDiff.Text = span.Minutes.ToString() + "min(s) " + span.Seconds.ToString() + "sec(s) " + span.Milliseconds.ToString() + "mil(s) ";
                        return;
                    }
                }
                catch
                {
                }
            }
            toolStripStatusLabel_TimeDiff.Text = "0min(s) 0sec(s) 0mil(s)";
        }

        /// <summary>
        /// Saves the window position and size under the shared settings lock; a failure, or a lock
        /// not taken within the timeout, leaves the settings unsaved without notice.
        /// </summary>
        private void SaveMainFormSettings()
        {
            try
            {
                WithWindowSettingsLock(() =>
                {
                    Properties.Settings.Default.MainForm_Location = this.Location;
                    Properties.Settings.Default.MainForm_Size = this.Size;
                    Properties.Settings.Default.Save();
                });
            }
            catch { };
        }

        /// <summary>
        /// Runs the action only while holding a named mutex in the "Local\" namespace, which
        /// serializes settings writes across instances in the same session. It waits up to 2000 ms,
        /// and when the wait times out the action is skipped silently.
        /// </summary>
        internal static void WithWindowSettingsLock(System.Action action)
        {
            using (var mutex = new System.Threading.Mutex(false, @"Local\CommunicationSimulator.WindowSettings"))
            {
                bool lockTaken = false;
                try
                {
                    // An abandoned mutex still grants ownership to this thread, so it counts as
                    // taken.
                    try { lockTaken = mutex.WaitOne(2000); }
                    catch (System.Threading.AbandonedMutexException) { lockTaken = true; }
                    if (lockTaken)
                        action();
                }
                finally
                {
                    // Released in finally, so the mutex is freed even when the action throws; it
                    // is released only if it was acquired, because releasing an unowned mutex
                    // throws.
                    if (lockTaken) mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Adds a newline so each script message starts on its own line in the communications log.
        /// </summary>
        private void Utilities_ScriptWriteToOutputWindow(string message)
        {
            mCommunicationsDockableWindow.AppendTextToLog(message + Environment.NewLine);
        }

    }
}
