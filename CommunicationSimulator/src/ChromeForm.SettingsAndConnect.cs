/*
 * Sends locally composed messages, keeps a rolling log file, binds loaded settings to the docked
 * windows and toolbar buttons, reacts to property-grid edits, and opens communications for the
 * selected communication type. Outgoing bytes pass through the filter system, the output window,
 * the sending-bytes manipulation script and the message tracer before mCommunicationsHandler1
 * sends them. Log lines collect in fileBuffer and are written in batches to the logFile/fs pair
 * that CreateNewLogFile opens, so that method must run before WriteToFile reaches its first dump.
 * SetupAndOpenCommunications subscribes both handlers to the form's receive methods, configures
 * them per communication type, refreshes their support systems and then opens a port or starts a
 * packet capture.
 */
#region Usings

using System;
using Common;
using Common_DataTypes;
using CommunicationsHandlerSystem;
using System.Timers;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using Console = System.Console;
using System.Net;
using SharpPcap;
using SharpPcap.LibPcap;

#endregion Usings

namespace CommunicationSimulator
{
    public partial class ChromeForm : Form
    {
        /// <summary>
        /// Wraps the bytes in a DataPacket stamped with the local nickname and the current time,
        /// then in a MessagePacket that reuses that timestamp. With includeTerminators the payload
        /// gets handler 1's sending terminators appended; otherwise the bytes go out as given. STX
        /// and ETX are filled in either way. The packet is only processed and sent when its Data is
        /// non-null and handler 1's ports are open; in any other case it is dropped without logging
        /// or an error.
        /// </summary>
        void RemoteModuleSendMessage(byte[] message, bool includeTerminators)
        {
            DataPacket dataPacket = new DataPacket();
            dataPacket.Data = message;
            dataPacket.DeviceNickname = mSimulatorSettings.Local_Nickname;
            dataPacket.TimeStamp = DateTime.Now;

            Common_DataTypes.MessagePacket newMessagePacket;

            if (includeTerminators == true)
            {
                // Data here is the result of AppendSendingTerminators, while DataPacket still
                // holds the bare message bytes.
                newMessagePacket = new Common_DataTypes.MessagePacket
                {
                    DataPacket = dataPacket,
                    Data = mCommunicationsHandler1.AppendSendingTerminators(message),
                    STX = mCommunicationsHandler1.StartTerminatorsForSending,
                    ETX = mCommunicationsHandler1.EndTerminatorsForSending,
                    TimeStamp = dataPacket.TimeStamp
                };
            }
            else
            {
                newMessagePacket = new Common_DataTypes.MessagePacket
                {
                    DataPacket = dataPacket,
                    Data = message,
                    STX = mCommunicationsHandler1.StartTerminatorsForSending,
                    ETX = mCommunicationsHandler1.EndTerminatorsForSending,
                    TimeStamp = dataPacket.TimeStamp
                };
            }


            if (newMessagePacket.Data != null)
            {
                if (mCommunicationsHandler1.PortsAlreadyOpen == true)
                {
                    // Order matters: the filtered packet is printed before the manipulation script
                    // runs. The output window therefore shows the bytes before scripting, while
                    // the tracer and the wire get the script's result.
                    newMessagePacket = mFilterHandlerSystem.Filter(newMessagePacket, mSimulatorSettings.Bracket_DataType,
                   CommunicationsHandler.MessageSource.Local, mSimulatorSettings.FilterSystemEnabled);

                    PrintMessagePacketToOutputWindow(newMessagePacket, CommunicationsHandler.MessageSource.Local);

                    newMessagePacket = mMessageHandler.SendingBytesManipulationScript(newMessagePacket);

                    // The tracer's current command is the packet as returned by the manipulation
                    // script, which is exactly what SendData is handed next.
                    SetAsCurrentCommandForMessageTracer(newMessagePacket);

                    // Each local send resets the heartbeat timer just before the data goes out.
                    ResetHeartbeatTimer();
                    mCommunicationsHandler1.SendData(newMessagePacket);
                }
            }
        }

        private void SetAsCurrentCommandForMessageTracer(Common_DataTypes.MessagePacket messagePacket)
        {
            this.mMessageTracerDockableWindow.CommandAndResponsesHandler.CurrentCommand = messagePacket;
        }

        /// <summary>
        /// Does nothing unless the log-to-file toolbar button is checked, so lines arriving while
        /// it is off are discarded, not queued. Lines fill fileBuffer from slot 0. When the pointer
        /// reaches 19, those 19 lines are written and flushed and the buffer is cleared.
        /// currentFileDumpCount adds each line's length plus two for the line break. For example,
        /// 19 lines of 100 characters add 1938. Once the total reaches 1044000, the file is closed
        /// and a new one is opened. The check runs only after a dump, so a file can exceed that
        /// figure by up to one batch.
        /// </summary>
        void WriteToFile(string message)
        {
            if (mCommunicationsDockableWindow.LogToFileToolBarButton.Checked == true)
            {
                fileBuffer[fileBufferPointer] = message;
                fileBufferPointer++;
                if (fileBufferPointer == 19)
                {
                    Console.Write("File Dump\r\n");
                    // write buffer out
                    foreach (string outPut in fileBuffer)
                    {
                        // Slots are filled in order and cleared after every dump, so the first
                        // null marks the end of the batch; slot 19 is never filled and always
                        // stops the loop.
                        if (outPut == null) { break; }
                        currentFileDumpCount += outPut.Length + 2;
                        logFile.Write(outPut + Environment.NewLine);
                    }

                    logFile.Flush();
                    // Resetting all 20 slots to null is what lets the null check above find the
                    // end of the next batch.
                    Array.Clear(fileBuffer, 0, 20);
                    fileBufferPointer = 0;

                    // Rollover closes the writer and then its stream before CreateNewLogFile
                    // replaces both fields, and restarts the character count from zero for the new
                    // file.
                    if (currentFileDumpCount >= 1044000)
                    {
                        logFile.Flush();
                        logFile.Close();
                        fs.Close();
                        CreateNewLogFile();
                        currentFileDumpCount = 0;
                        Console.Write("File Create\r\n");
                    }
                }
            }
        }

        /// <summary>
        /// Builds the log path in a Logs folder under the application's startup directory. The name
        /// is the simulator file's name without extension, then "_LogFile_", then a ddMMyy_HHmmss
        /// stamp, then ".txt"; for Pump.sim it starts "Pump_LogFile_". With no simulator path, the
        /// name starts with "_LogFile_". CreateDirectory does nothing when the folder already
        /// exists. Sets fs and logFile, which WriteToFile and flushfileBufferToFileAndClose both
        /// use.
        /// </summary>
        private void CreateNewLogFile()
        {
            // The file name carries the current time to the second. Two rollovers within the same
            // second produce the same name, and the second one appends to that file.
            DateTimeStringForLogFile = DateTime.Now.ToString("ddMMyy_HHmmss");
            string logFilePath = Application.StartupPath.ToString() + @"\Logs\" + Path.GetFileNameWithoutExtension(mCurrentFullPathForSimulator) + "_LogFile_" + DateTimeStringForLogFile + ".txt";

            Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));
            if (!File.Exists(logFilePath))
            {
                fs = File.Create(logFilePath);
            }
            else
            {
                fs = new FileStream(logFilePath, FileMode.Append);
            }
            // The writer wraps fs, which is why the closing code closes logFile before fs.
            logFile = new System.IO.StreamWriter(fs);
        }

        /// <summary>
        /// Writes any pending buffered lines, skipping null and empty entries, then resets the
        /// buffer, the pointer and the size counter. That first write is not guarded, so logFile
        /// must be open whenever lines are pending. The final flush and the two closes each sit in
        /// their own try, so a failure in one, such as an already-closed writer, still lets the
        /// others run. Afterwards CreateNewLogFile has to run again before WriteToFile next dumps a
        /// batch.
        /// </summary>
        void flushfileBufferToFileAndClose()
        {
            if (fileBufferPointer > 0)
            {
                // write buffer out
                foreach (string outPut in fileBuffer)
                {
                    if (!string.IsNullOrEmpty(outPut))
                    {
                        logFile.Write(outPut + Environment.NewLine);
                    }
                }

                logFile.Flush();
                Array.Clear(fileBuffer, 0, 20);
                fileBufferPointer = 0;
                currentFileDumpCount = 0;
            }
            try
            {
                logFile.Flush();
            }
            catch { }
            try
            {
                logFile.Close();
            }
            catch { }

            try
            {
                fs.Close();
            }
            catch { }
        }

        /// <summary>
        /// Timer callback that marshals to the UI thread with Invoke before touching the toolbar
        /// button. Any colour other than the system Control colour is reset to Control; otherwise
        /// the button turns red. Consecutive ticks therefore alternate and make the button blink at
        /// the timer's interval.
        /// </summary>
        private void mBlinkBufferButton_Elapsed(object sender, ElapsedEventArgs e)
        {
            Invoke((MethodInvoker)(() =>
            {
                if (toolStripButton_DataInBuffer.BackColor != SystemColors.Control)
                {
                    toolStripButton_DataInBuffer.BackColor = SystemColors.Control;
                    return;
                }

                toolStripButton_DataInBuffer.BackColor = Color.Red;
            }));
        }

        /// <summary>
        /// Replaces the settings' auto-response lines with the edited set and marks the settings as
        /// unsaved.
        /// </summary>
        private void mAutoResponseHelper_AutoResponseUpdated(object sender, AutoResponseLines autoresponselines)
        {
            mSimulatorSettings.Autoresponses = autoresponselines;
            SetDirtyFlag();
        }

        /// <summary>
        /// Points every docked window, helper and handler at the current mSimulatorSettings and its
        /// lists, so edits in those windows change the settings object directly. Each toolbar
        /// binding is cleared before it is added again, because Windows Forms rejects a second
        /// binding to the same Checked property. This keeps the method safe to call again after new
        /// settings are assigned.
        /// </summary>
        private void SetupGUIBinding()
        {
            mSimulatorSettingsPropertyGrid = mPropertyDockableWindow.Properties;
            mSimulatorSettingsPropertyGrid.SelectedObject = mSimulatorSettings;

            mPropertyDockableWindow.refreshGrid();

            // Unbound while the rows are added: Mono's grid fails on items added to an empty list
            // behind its new row. It is bound again below.
            mCanTransmitDockableWindow.DataGridView.DataSource = null;
            mCanBus.CanTxMessages.Load(mSimulatorSettings.CanBus.CanTxMessages);
            mCanBus.LoadRenderableCanMessages(mSimulatorSettings.CanBus.CanMessagesWatchList);

            mCanReceiveDockableWindow.CanBus = mCanBus;
            // The receive, watch, transmit and statistics windows all share the one mCanBus, and
            // their grids show its lists directly.
            mCanReceiveDockableWindow.DataGridView.DataSource = mCanBus.CanMessages;
            mCanWatchDockableWindow.CanBus = mCanBus;
            mCanWatchDockableWindow.DataGridView.DataSource = mCanBus.CanMessagesWatchList;
            mCanTransmitDockableWindow.CanBus = mCanBus;
            mCanTransmitDockableWindow.DataGridView.DataSource = mCanBus.CanTxMessages;
            mCanStatisticsDockableWindow.CanBus = mCanBus;
            mCanBus.DeltaAsMs = mSimulatorSettings.CanBus.DeltaAsMs;
            mCanBus.DataRenderType = mSimulatorSettings.CanBus.DataRenderType;
            mCanBus.MessageIDRenderType = mSimulatorSettings.CanBus.MessageIDRenderType;


            MessageHandlerSystem.Helpers.SimulatorSettings = mSimulatorSettings;

            toolStripButton_AutoRespond.DataBindings.Clear();
            // OnPropertyChanged writes the button's Checked state into Auto_Respond as soon as it
            // toggles. The grid handler below copies the other way when the property is edited in
            // the grid.
            Binding autoRespondBinding = new Binding("Checked", mSimulatorSettings, "Auto_Respond", false, DataSourceUpdateMode.OnPropertyChanged);
            toolStripButton_AutoRespond.DataBindings.Add(autoRespondBinding);

            toolStripButton_Heartbeat.DataBindings.Clear();
            Binding enableHeartBeatBinding = new Binding("Checked", mSimulatorSettings, "Heartbeat_Enabled", false, DataSourceUpdateMode.OnPropertyChanged);
            toolStripButton_Heartbeat.DataBindings.Add(enableHeartBeatBinding);

            mCommunicationsDockableWindow.ShowWhiteSpaceToolBarButton.DataBindings.Clear();
            Binding showWhitespaceBinding = new Binding("Checked", mSimulatorSettings, "Show_Whitespace", false, DataSourceUpdateMode.OnPropertyChanged);
            mCommunicationsDockableWindow.ShowWhiteSpaceToolBarButton.DataBindings.Add(showWhitespaceBinding);

            // Only handler 1 is ever passed true for the second argument in this form, the same
            // flag SetupAndOpenCommunications passes as compileScripts; handler 2 always gets
            // false.
            UpdateSupportSystemsWithCurrentSettings(mCommunicationsHandler1, true, 1);
            UpdateSupportSystemsWithCurrentSettings(mCommunicationsHandler2, false, 2);

            SelectGridItem("Communication Type");

            // The edit window and the filter system are given the same FilterRules object and the
            // same mode, so both work from one rule list.
            mEditFiltersDockableWindow.FilterSystemMode = mSimulatorSettings.FilteringMode;
            mEditFiltersDockableWindow.FilterRuleLines = mSimulatorSettings.FilterRules;
            mFilterHandlerSystem.FilterRuleLines = mSimulatorSettings.FilterRules;
            mFilterHandlerSystem.FilterSystemMode = mSimulatorSettings.FilteringMode;
            mCommunicationsDockableWindow.FilterOutputWindowToolBarButton.Checked = mSimulatorSettings.FilterSystemEnabled;

            mLocalVariableToolDockableWindow.LocalVariables = mGlobalVariables;

            mSequenceHandler.Sequences = mSimulatorSettings.Sequences;
            mSequenceHandler.CommunicationSimulatorSettings = mSimulatorSettings;
            mSequenceHandler.SelectedSeqIndex = mSimulatorSettings.SelectedSeqIndex;

            // The process ID serves as the local ID, which differs between running instances on
            // one machine.
            mVariableBrodcast.LocalId = Process.GetCurrentProcess().Id.ToString();
            mVariableBrodcast.VaribleList = mGlobalVariables;

            mCommunicationsDockableWindow.RepeatDelayTextbox.Text = mSimulatorSettings.RepeatValue.ToString();

            mScriptingSystemEditorDockableWindow.ScriptCode = mSimulatorSettings.ScriptingCode.ScriptCode;

            mMessageTracerDockableWindow.CommandAndResponsesHandler.CommandsAndResponses = mSimulatorSettings.CommandsAndResponses;
            mMessageTracerDockableWindow.Render(true);

            mDeviceCommandsToolDockableWindow.Commands = mSimulatorSettings.Device_Commands;

            mMessageHandler.uiContext = mSynchronizationContext;
            mMessageHandler.LocalVariables = mGlobalVariables;
            mMessageHandler.IntiVariables = mIntiVariables;
            // The handler gets the settings' list itself, so later edits through the auto-response
            // editor reach it without being copied again.
            mMessageHandler.AutoResponseLines = mSimulatorSettings.Autoresponses;
            // The same AutoResponseLines object is handed to the handler and to its AutoResponseEditor, so
            // both see later edits to it.
            mMessageHandler.AutoResponseEditor.AutoResponseLines = mSimulatorSettings.Autoresponses;

            mDeviceCommandEditorDockableWindow.DeviceCommands = mSimulatorSettings.Device_Commands;

            mInitVariablesDockableWindow.InitVariables = mSimulatorSettings.InitVariableValues;
            // Init is called only after InitVariables is assigned, so it works on the loaded
            // values.
            mInitVariablesDockableWindow.Init();


            // The CAN bus gets only the descriptor file paths here; the files themselves are
            // loaded when a CAN connection is opened.
            this.mCanBus.Channel1CanBusDescriptorFile.FilePath = mSimulatorSettings.CAN_Channel_1_Descriptor_File;
            this.mCanBus.Channel2CanBusDescriptorFile.FilePath = mSimulatorSettings.CAN_Channel_2_Descriptor_File;

            RefreshCanCapabilities();
            BindAiConversation();
        }

        /// <summary>
        /// Stops the delay timer before reopening, so the timer cannot fire again while
        /// SetupAndOpenCommunications is still running or showing one of its dialogs.
        /// </summary>
        private void mRestartListeningDelay_Elapsed(object sender, ElapsedEventArgs e)
        {
            Invoke((MethodInvoker)(() =>
            {
                mRestartListeningDelay.Stop();
                SetupAndOpenCommunications();
            }));
        }

        /// <summary>
        /// Same stop-then-open sequence as the Elapsed handler above, for the Tick event.
        /// </summary>
        private void RestartListeningDelay_Tick(object sender, EventArgs e)
        {
            Invoke((MethodInvoker)(() =>
            {
                mRestartListeningDelay.Stop();
                SetupAndOpenCommunications();
            }));
        }



        /// <summary>
        /// Stops itself, then refreshes the settings grid once on the UI thread.
        /// </summary>
        private void UpdateDataGridDelay_Tick(object sender, EventArgs e)
        {
            Invoke((MethodInvoker)(() =>
            {
                mUpdateDataPropertyGridDelay.Stop();
                mSimulatorSettingsPropertyGrid.Refresh();
            }));
        }

        /// <summary>
        /// Routes a settings-grid edit to whatever depends on it and always ends by marking the
        /// settings dirty. Properties whose name starts with "AI_" go only to the AI agent window;
        /// errors from that are shown in a message box, and the method returns early, skipping
        /// every check below. All other edits refresh both handlers' support systems and then run
        /// the label-specific updates.
        /// </summary>
        private void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // With no property descriptor, the null-conditional yields null and the comparison
            // with true is false, so such an item takes the normal path.
            if (e.ChangedItem.PropertyDescriptor?.Name.StartsWith("AI_", StringComparison.Ordinal) == true)
            {
                try
                {
                    mAiAgentWindow.ApplyConfiguration(e.ChangedItem.PropertyDescriptor.Name);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, "AI Agent settings");
                }

                mSimulatorSettingsPropertyGrid.Refresh();
                SetDirtyFlag();
                return;
            }

            string label = e.ChangedItem.Label.Trim();

            if (label == "Communication Type")
            {
                // Sets which side a blank line follows in the output. TCP_Listen and UDP map to
                // Local. TCP_Connect and Serial map to Remote. LAN_Sniffer, Serial_Sniffer and
                // TCP_MITM map to Deivce2. Serial_MITM, EtherCAT_Sniffer and CAN leave the
                // previous value in place.
                CommunicationType communicationType = (CommunicationType)(e.ChangedItem.Value);

                if (communicationType == CommunicationType.TCP_Listen || communicationType == CommunicationType.UDP)
                {
                    mSimulatorSettings.BlankLineAfter = CRPoints.Local;
                }

                if (communicationType == CommunicationType.TCP_Connect || communicationType == CommunicationType.Serial)
                {
                    mSimulatorSettings.BlankLineAfter = CRPoints.Remote;
                }

                if (communicationType == CommunicationType.LAN_Sniffer || communicationType == CommunicationType.Serial_Sniffer || communicationType == CommunicationType.TCP_MITM)
                {
                    mSimulatorSettings.BlankLineAfter = CRPoints.Deivce2;
                }

                // The CAN windows are shown only for the CAN type and hidden for every other type,
                // before the grid's sections are updated for the new type.
                if (communicationType == CommunicationType.CAN)
                {
                    OpenAllCanWindows();
                }
                else
                {
                    HideAllCanWindows();
                }

                HideOrExposePropertyGridSections();
            }

            // Only a change to one of the two script properties passes true to handler 1; every
            // other edit passes false to both.
            if (label == "Converter Script" || label == "Send/Receive Script")
            {
                UpdateSupportSystemsWithCurrentSettings(mCommunicationsHandler1, true, 1);
                UpdateSupportSystemsWithCurrentSettings(mCommunicationsHandler2, false, 2);
            }
            else
            {
                UpdateSupportSystemsWithCurrentSettings(mCommunicationsHandler1, false, 1);
                UpdateSupportSystemsWithCurrentSettings(mCommunicationsHandler2, false, 2);
            }

            // Both baud labels go to handler 1's CAN device, with the channel number as the first
            // argument. They are applied only while a device exists; otherwise the value stays in
            // the settings for the next open. The value arrives as a string and is converted to an
            // integer.
            if (e.ChangedItem.Label == "Channel 1 Baud" && mCommunicationsHandler1.CanDevice != null)
            {
                mCommunicationsHandler1.CanDevice.SetChannelBaudRate(1, Convert.ToInt32((string)e.ChangedItem.Value));
            }

            // This check matches the property name, unlike the others, which match the displayed
            // label.
            if (e.ChangedItem.PropertyDescriptor != null && e.ChangedItem.PropertyDescriptor.Name == "CAN_Device_ID")
            {
                RefreshCanCapabilities();
            }

            if (e.ChangedItem.Label == "Channel 2 Baud" && mCommunicationsHandler1.CanDevice != null)
            {
                mCommunicationsHandler1.CanDevice.SetChannelBaudRate(2, Convert.ToInt32((string)e.ChangedItem.Value));
            }

            if (e.ChangedItem.Label == "Auto Respond")
            {
                // Copies grid edits to the toolbar buttons; the bindings made in SetupGUIBinding
                // cover the button-to-settings direction.
                toolStripButton_AutoRespond.Checked = (bool)e.ChangedItem.Value;
            }

            if (e.ChangedItem.Label == "Heartbeat Enabled")
            {
                toolStripButton_Heartbeat.Checked = (bool)e.ChangedItem.Value;
            }

            if (e.ChangedItem.Label == "Pause Message Window")
            {
                mCommunicationsDockableWindow.PauseOutputWindowToolBarButton.Checked = (bool)e.ChangedItem.Value;

                // Calls the button's handler directly with null arguments so the pause takes
                // effect at once.
                PauseOutputWindowToolBarButton_CheckStateChanged(null, null);
            }

            if (e.ChangedItem.Label == "Show Whitespace")
            {
                mCommunicationsDockableWindow.ShowWhiteSpaceToolBarButton.Checked = (bool)e.ChangedItem.Value;
            }

            // Variable multicasting opens or closes its synchroniser immediately rather than
            // waiting for the next connect.
            if (e.ChangedItem.Label == "Variable Multicasting")
            {
                if ((bool)e.ChangedItem.Value)
                {
                    mCommunicationsHandlerVariablesynchroniser.OpenCommunications();
                }
                else
                {
                    mCommunicationsHandlerVariablesynchroniser.CloseCommunications();
                }
            }

            // These four checks read the new value back from mSimulatorSettings, which the grid
            // has already updated, and push it into mCanBus right away.
            if (e.ChangedItem.Label == "Channel 1 Descriptor File")
            {
                this.mCanBus.Channel1CanBusDescriptorFile.FilePath = mSimulatorSettings.CAN_Channel_1_Descriptor_File;
            }

            if (e.ChangedItem.Label == "Channel 2 Descriptor File")
            {
                this.mCanBus.Channel2CanBusDescriptorFile.FilePath = mSimulatorSettings.CAN_Channel_2_Descriptor_File;
            }

            if (e.ChangedItem.Label == "Enable Channel 1")
            {
                this.mCanBus.Channel1Enabled = mSimulatorSettings.CAN_Channel_1_Enabled;
            }

            if (e.ChangedItem.Label == "Enable Channel 2")
            {
                this.mCanBus.Channel2Enabled = mSimulatorSettings.CAN_Channel_2_Enabled;
            }

            SetDirtyFlag();
        }

        /// <summary>
        /// SetDirtyFlag and ClearDirtyFlag change only the flag and the window title; saving
        /// happens elsewhere.
        /// </summary>
        void SetDirtyFlag()
        {
            mSettingsDirty = true;
            UpdateFormTitle();
        }

        void ClearDirtyFlag()
        {
            mSettingsDirty = false;
            UpdateFormTitle();
        }

        /// <summary>
        /// With a saved file, the title is the file name without extension, then " - ", then
        /// mMainFormTitle; for a dirty Pump.sim it reads "*Pump - " followed by the main title.
        /// Without a path, "New" takes the place of the file name.
        /// </summary>
        private void UpdateFormTitle()
        {
            if (!String.IsNullOrEmpty(mCurrentFullPathForSimulator))
            {
                if (mSettingsDirty)
                {
                    this.Text = "*" + Path.GetFileNameWithoutExtension(mCurrentFullPathForSimulator) + " - " + mMainFormTitle;
                }
                else
                {
                    this.Text = Path.GetFileNameWithoutExtension(mCurrentFullPathForSimulator) + " - " + mMainFormTitle;
                }
            }
            else
            {
                if (mSettingsDirty)
                {
                    this.Text = "*New" + " - " + mMainFormTitle;
                }
                else
                {
                    this.Text = "New" + " - " + mMainFormTitle;
                }
            }
        }

        private void toolStripButtonOpenConnect_Click(object sender, EventArgs e)
        {
            SetupAndOpenCommunications();
        }

        /// <summary>
        /// Reading LibPcapLiveDeviceList.Instance makes SharpPcap load the native capture library
        /// and list devices. A missing library, a wrong architecture, a failed type initializer or
        /// a PcapException all give false. Any other exception propagates to the caller.
        /// </summary>
        private static bool CaptureRuntimeAvailable()
        {
            try
            {
                _ = LibPcapLiveDeviceList.Instance;
                return true;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (BadImageFormatException)
            {
                return false;
            }
            catch (TypeInitializationException)
            {
                return false;
            }
            catch (PcapException)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns at once while the open/connect button is disabled, which also blocks the
        /// restart-delay timers that call this. The sniffer types first need the capture runtime
        /// and an adapter; a missing runtime or a cancelled picker aborts before any handler is
        /// touched. The method then wires events, configures the handlers for the type, refreshes
        /// their support systems and either starts a capture or opens the handlers.
        /// </summary>
        private void SetupAndOpenCommunications(bool compileScripts = true)
        {
            string defaultAdapterIpAddress = "";
            PCAP_Adapter pcapAdapter = null;
            PickNetworkAdapterWindow pickNetworkAdapterWindow = null;

            if (toolStripButtonOpenConnect.Enabled == false)
            {
                return;
            }

            if (mSimulatorSettings.Communication_Type == CommunicationType.LAN_Sniffer || mSimulatorSettings.Communication_Type == CommunicationType.EtherCAT_Sniffer)
            {
                if (!CaptureRuntimeAvailable())
                {
                    MessageBox.Show(this,
                        "A compatible packet capture runtime could not be loaded. Install Npcap and try again.",
                        "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return;
                }
            }

            if (mSimulatorSettings.Communication_Type == CommunicationType.LAN_Sniffer || mSimulatorSettings.Communication_Type == CommunicationType.EtherCAT_Sniffer)
            {
                pickNetworkAdapterWindow = new PickNetworkAdapterWindow();
                pickNetworkAdapterWindow.CommunicationsHelper = mCommunicationsHandler1;

                if (mSimulatorSettings.Communication_Type == CommunicationType.LAN_Sniffer)
                {
                    defaultAdapterIpAddress = mSimulatorSettings.Sniffer_DefaultLocalAdapterIP;
                }

                if (mSimulatorSettings.Communication_Type == CommunicationType.EtherCAT_Sniffer)
                {
                    defaultAdapterIpAddress = mSimulatorSettings.EtherCAT_Sniffer_DefaultLocalAdapterIP;
                }

                // Init returns an adapter when it can settle on one from the default IP. Only when
                // it returns null is the picker shown; a cancel or an empty selection aborts.
                pcapAdapter = pickNetworkAdapterWindow.Init(defaultAdapterIpAddress);
                if (pcapAdapter == null)
                {
                    pickNetworkAdapterWindow.ShowDialog();
                    if (pickNetworkAdapterWindow.DialogResult == DialogResult.Cancel ||
                       pickNetworkAdapterWindow.SelectedAdapter == null)
                    {
                        return;
                    }
                    pcapAdapter = pickNetworkAdapterWindow.SelectedAdapter;
                }
            }

            // Both handlers report to the same four form methods, so traffic, connection events,
            // buffer timeouts and raw packets from either side go through one path.
            mCommunicationsHandler1.MessageReceived += MessagePacketReceived;
            mCommunicationsHandler1.ConnectionEvents += ConnectionEvents;
            mCommunicationsHandler1.BufferHasDataTimeout += BufferHasDataTimeout;
            mCommunicationsHandler1.PacketRecevied += DataPacketRecevied;

            mCommunicationsHandler2.MessageReceived += MessagePacketReceived;
            mCommunicationsHandler2.ConnectionEvents += ConnectionEvents;
            mCommunicationsHandler2.BufferHasDataTimeout += BufferHasDataTimeout;
            mCommunicationsHandler2.PacketRecevied += DataPacketRecevied;

            // The heartbeat message timeout is used as the response wait time for both handlers.
            mCommunicationsHandler1.WaitOnResponseTimeoutMS = mSimulatorSettings.Heartbeat_Message_Timeout;
            mCommunicationsHandler2.WaitOnResponseTimeoutMS = mSimulatorSettings.Heartbeat_Message_Timeout;

            // Single-port types use handler 1 with the Remote device ID. Two-sided types give
            // handler 1 Device1 and handler 2 Device2. CAN sets no device ID in this switch.
            switch (mSimulatorSettings.Communication_Type)
            {
                case CommunicationType.TCP_Connect:
                    mCommunicationsHandler1.DeviceID = CommunicationsHandler.MessageSource.Remote;
                    // TCP_Connect is the only type whose setup result is checked; an unresolved
                    // host is logged as a SYSTEM line and everything is closed again.
                    if (!mCommunicationsHandler1.TCP_Connect_SetupCommunications(mSimulatorSettings.TCP_Remote_IP, mSimulatorSettings.TCP_Port))
                    {
                        mCommunicationsDockableWindow.AppendTextToLog(GenerateMessageHeader("SYSTEM", DateTime.Now) + "Could not find host: " + mSimulatorSettings.TCP_Remote_IP + Environment.NewLine);
                        CloseAllCommunications();
                        return;
                    }
                    mCommunicationsHandler1.Remote1_Nickname = mSimulatorSettings.TCP_Remote_Nickname;
                    break;
                case CommunicationType.TCP_Listen:
                    mCommunicationsHandler1.DeviceID = CommunicationsHandler.MessageSource.Remote;
                    mCommunicationsHandler1.TCP_Listen_SetupCommunications(mSimulatorSettings.TCP_Port);
                    mCommunicationsHandler1.Remote1_Nickname = mSimulatorSettings.TCP_Remote_Nickname;
                    mCommunicationsHandler1.AutoTCPListenDisconnectTimeMS = mSimulatorSettings.AutoTCPListenDisconnectTimeMS;
                    break;
                case CommunicationType.UDP:
                    mCommunicationsHandler1.DeviceID = CommunicationsHandler.MessageSource.Remote;
                    mCommunicationsHandler1.UDP_SetupCommunications(mSimulatorSettings.UDP_Receive_Port, mSimulatorSettings.UDP_Local_IP, mSimulatorSettings.UDP_Destination_Port, mSimulatorSettings.UDP_Remote_IP);
                    mCommunicationsHandler1.Remote1_Nickname = mSimulatorSettings.UDP_Remote_Nickname;
                    break;
                case CommunicationType.Serial:
                    mCommunicationsHandler1.DeviceID = CommunicationsHandler.MessageSource.Remote;
                    mCommunicationsHandler1.Serial_SetupCommunications(mSimulatorSettings.Serial_Port_Name, mSimulatorSettings.Serial_BaudRate, mSimulatorSettings.Serial_DataBits, mSimulatorSettings.Serial_Parity, mSimulatorSettings.Serial_StopBits, mSimulatorSettings.Serial_Handshake);
                    mCommunicationsHandler1.Remote1_Nickname = mSimulatorSettings.Serial_Remote_Nickname;
                    break;
                case CommunicationType.Serial_MITM:
                    mCommunicationsHandler1.DeviceID = CommunicationsHandler.MessageSource.Device1;
                    mCommunicationsHandler1.Serial_SetupCommunications(mSimulatorSettings.Serial_Port_Name, mSimulatorSettings.Serial_BaudRate, mSimulatorSettings.Serial_DataBits, mSimulatorSettings.Serial_Parity, mSimulatorSettings.Serial_StopBits, mSimulatorSettings.Serial_Handshake);
                    mCommunicationsHandler1.Remote1_Nickname = mSimulatorSettings.Serial_Remote_Nickname;
                    mCommunicationsHandler2.DeviceID = CommunicationsHandler.MessageSource.Device2;
                    mCommunicationsHandler2.Serial_SetupCommunications(mSimulatorSettings.Serial2_Port_Name, mSimulatorSettings.Serial_BaudRate, mSimulatorSettings.Serial_DataBits, mSimulatorSettings.Serial_Parity, mSimulatorSettings.Serial_StopBits, mSimulatorSettings.Serial_Handshake);
                    mCommunicationsHandler2.Remote1_Nickname = mSimulatorSettings.Serial2_Remote_Nickname;
                    break;
                case CommunicationType.LAN_Sniffer:
                    mCommunicationsHandler1.DeviceID = CommunicationsHandler.MessageSource.Device1;
                    // IPAddress.Parse throws on a malformed address in the settings, which ends
                    // the method after the events have already been wired.
                    mCommunicationsHandler1.Device1IP = IPAddress.Parse(mSimulatorSettings.Device1_IP);
                    mCommunicationsHandler1.Device2IP = IPAddress.Parse(mSimulatorSettings.Device2_IP);

                    // The IP filter lists are cleared and rebuilt on every open, so a device that
                    // is no longer ticked as source or destination drops out.
                    mCommunicationsHandler1.DestinationIpFilters.Clear();
                    if (mSimulatorSettings.Device1_As_Destination)
                    {
                        mCommunicationsHandler1.DestinationIpFilters.Add(IPAddress.Parse(mSimulatorSettings.Device1_IP));
                    }
                    if (mSimulatorSettings.Device2_As_Destination)
                    {
                        mCommunicationsHandler1.DestinationIpFilters.Add(IPAddress.Parse(mSimulatorSettings.Device2_IP));
                    }

                    mCommunicationsHandler1.SourceIpFilters.Clear();
                    if (mSimulatorSettings.Device1_As_Source)
                    {
                        mCommunicationsHandler1.SourceIpFilters.Add(IPAddress.Parse(mSimulatorSettings.Device1_IP));
                    }
                    if (mSimulatorSettings.Device2_As_Source)
                    {
                        mCommunicationsHandler1.SourceIpFilters.Add(IPAddress.Parse(mSimulatorSettings.Device2_IP));
                    }

                    // The single TCP_Sniffer_Port fills both the source and the destination port
                    // lists.
                    mCommunicationsHandler1.SourcePortsFilters = new List<int> { mSimulatorSettings.TCP_Sniffer_Port };
                    mCommunicationsHandler1.DestinationPortsFilters = new List<int> { mSimulatorSettings.TCP_Sniffer_Port };

                    mCommunicationsHandler1.Remote1_Nickname = mSimulatorSettings.Device1_Nickname;
                    mCommunicationsHandler1.Remote2_Nickname = mSimulatorSettings.Device2_Nickname;
                    mCommunicationsHandler1.SnifferProtocol = mSimulatorSettings.Sniffer_Protocol;
                    mCommunicationsHandler1.PacketLogging_Options = mSimulatorSettings.PacketLogging_Options;
                    mCommunicationsHandler1.ShowPings = mSimulatorSettings.Sniffer_ShowPings;
                    mCommunicationsHandler1.ShowSynAckFin = mSimulatorSettings.Sniffer_ShowSynAckFins;
                    break;
                case CommunicationType.EtherCAT_Sniffer:
                    mCommunicationsHandler1.DeviceID = CommunicationsHandler.MessageSource.Device1;
                    mCommunicationsHandler1.Remote1_Nickname = "";
                    break;

                // Handler 2 is set up to connect to device 2 before handler 1 is set up to listen
                // for device 1. Only handler 1 is opened further down, and the result of the
                // connect setup is not checked.
                case CommunicationType.TCP_MITM:
                    mCommunicationsHandler1.DeviceID = CommunicationsHandler.MessageSource.Device1;
                    mCommunicationsHandler1.Remote1_Nickname = mSimulatorSettings.TCP_MITM_Device1_Nickname;

                    mCommunicationsHandler2.DeviceID = CommunicationsHandler.MessageSource.Device2;
                    mCommunicationsHandler2.Remote1_Nickname = mSimulatorSettings.TCP_MITM_Device2_Nickname;
                    mCommunicationsHandler2.TCP_Connect_SetupCommunications(mSimulatorSettings.TCP_MITM_Device2_Connection_IP, mSimulatorSettings.TCP_MITM_Device2_Connection_Port);

                    mCommunicationsHandler1.TCP_Listen_SetupCommunications(mSimulatorSettings.TCP_MITM_Device1_Listen_Port);
                    break;

                case CommunicationType.Serial_Sniffer:
                    mCommunicationsHandler1.DeviceID = CommunicationsHandler.MessageSource.Device1;
                    mCommunicationsHandler1.Serial_SetupCommunications(mSimulatorSettings.Serial_Port_Name,
                        mSimulatorSettings.Serial_BaudRate, mSimulatorSettings.Serial_DataBits,
                        mSimulatorSettings.Serial_Parity, mSimulatorSettings.Serial_StopBits,
                        mSimulatorSettings.Serial_Handshake);
                    mCommunicationsHandler1.Remote1_Nickname = mSimulatorSettings.Serial_Remote_Nickname;

                    mCommunicationsHandler2.DeviceID = CommunicationsHandler.MessageSource.Device2;
                    mCommunicationsHandler2.Serial_SetupCommunications(mSimulatorSettings.Serial2_Port_Name,
                        mSimulatorSettings.Serial_BaudRate, mSimulatorSettings.Serial_DataBits,
                        mSimulatorSettings.Serial_Parity, mSimulatorSettings.Serial_StopBits,
                        mSimulatorSettings.Serial_Handshake);
                    mCommunicationsHandler2.Remote1_Nickname = mSimulatorSettings.Serial2_Remote_Nickname;

                    break;
                case CommunicationType.CAN:
                    // Empty strings are passed for the two parameters that follow each channel's
                    // baud rate.
                    mCommunicationsHandler1.CAN_SetupCommunications(mSimulatorSettings.CAN_Device_ID,
                        mSimulatorSettings.CAN_Channel_1_Baud, "", mSimulatorSettings.CAN_Channel_2_Baud, "");
                    this.mCanBus.Channel1Enabled = mSimulatorSettings.CAN_Channel_1_Enabled;
                    this.mCanBus.Channel2Enabled = mSimulatorSettings.CAN_Channel_2_Enabled;
                    break;
            }

            // compileScripts reaches handler 1 only; handler 2 always gets false.
            UpdateSupportSystemsWithCurrentSettings(mCommunicationsHandler1, compileScripts, 1);
            UpdateSupportSystemsWithCurrentSettings(mCommunicationsHandler2, false, 2);

            // When the code gets here with a sniffer type, the picker window exists and
            // pcapAdapter is non-null, because every null path returned earlier. Capturing starts
            // on the chosen device, which is kept in mPcapDevice, and OpenCommunications is
            // skipped.
            if ((mSimulatorSettings.Communication_Type == CommunicationType.LAN_Sniffer) && pickNetworkAdapterWindow != null)
            {
                mCommunicationsHandler1.PCAP_StartCapturing(pcapAdapter.Device, CommunicationType.LAN_Sniffer);
                mPcapDevice = pcapAdapter.Device;
                return;
            }

            if ((mSimulatorSettings.Communication_Type == CommunicationType.EtherCAT_Sniffer) && pickNetworkAdapterWindow != null)
            {
                mCommunicationsHandler1.PCAP_StartCapturing(pcapAdapter.Device, CommunicationType.EtherCAT_Sniffer);
                mPcapDevice = pcapAdapter.Device;
                return;
            }

            if (mSimulatorSettings.Communication_Type is (CommunicationType.Serial_MITM or CommunicationType.Serial_Sniffer))
            {
                // Both two-port serial modes need both handlers open; if either fails, what
                // opened is closed again.
                if (!(mCommunicationsHandler1.OpenCommunications() && mCommunicationsHandler2.OpenCommunications()))
                {
                    CloseAllCommunications();
                }
                return;
            }
            else if (mSimulatorSettings.Communication_Type == CommunicationType.TCP_MITM)
            {
                // Only handler 1 is opened for TCP_MITM; its open result is ignored.
                mCommunicationsHandler1.OpenCommunications();
                return;
            }

            else if (mSimulatorSettings.Communication_Type is (CommunicationType.CAN))
            {
                // Handler 1 is opened first; then both channel descriptor files are loaded from
                // the paths in the settings through handler 1's CANBus.
                mCommunicationsHandler1.OpenCommunications();
                mCommunicationsHandler1.CANBus.Channel1CanBusDescriptorFile.LoadFile(mSimulatorSettings.CAN_Channel_1_Descriptor_File);
                mCommunicationsHandler1.CANBus.Channel2CanBusDescriptorFile.LoadFile(mSimulatorSettings.CAN_Channel_2_Descriptor_File);
                return;
            }

            // TCP_Connect, TCP_Listen, UDP and Serial reach this point and open handler 1 only,
            // without checking the result.
            mCommunicationsHandler1.OpenCommunications();
        }
    }
}
