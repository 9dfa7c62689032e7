/*
 * Main window of a message and CAN simulator that builds its settings, communication handlers, CAN
 * bus, scripting, sequence and filter systems and all dockable windows in the constructor, then
 * restores files and layout in MainForm_Load. Scripts and sequences reach the form through static
 * Utilities events and RemoteModuleSendMessage. Timers drive the CAN side: one refreshes the
 * receive and watch grids, one schedules hardware reads on the UI thread, and a 50 ms multimedia
 * timer resends grid rows, each encoded to bytes and shifted to its start bit. A UDP multicast
 * handler shares global variable values between instances as JSON, with a busy flag so applied
 * remote values are not sent back out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using System.Xml.XPath;
using CanCommunication;
using CommunicationsHandlerSystem;
using Common;
using Common_DataTypes;
using Common_UI;
using FilterHandlerSystem;
using Multimedia;
using Newtonsoft.Json;
using ScriptingHandlerSystem;
using SequenceHandlerSystem;
using Timer = System.Timers.Timer;

namespace CommunicationSimulator
{
    public partial class ChromeForm : Form
    {
        /// <summary>
        /// Used as the window title when the form loads.
        /// </summary>
        private string mAppName = "Communication Simulator";

        private string mMainFormTitle = "";

        /// <summary>
        /// Shared temp root next to the executable; each running instance gets its own subfolder
        /// under it.
        /// </summary>
        private string mAppTempFolderPath = "";

        /// <summary>
        /// Subfolder named after this process ID, which lets CleanUpTempFiles tell live instances'
        /// folders from stale ones.
        /// </summary>
        private string mAppTempFolderCurrentInstancePath = "";

        private string CommunicationsSimulatorDesktopFileName = "CommunicationsSimulatorDesktop.settings";

        /// <summary>
        /// Serialized whole on every variable value change; its LocalId lets received broadcasts
        /// from this same instance be told apart and ignored.
        /// </summary>
        private VariableBrodcast mVariableBrodcast = new VariableBrodcast();

        private string mCurrentFullPathForSimulator = "";

        /// <summary>
        /// Still empty after command-line parsing means no /d: layout was given, so MainForm_Load
        /// loads the default layout.
        /// </summary>
        private string mCurrentFullPathForDesktop = "";

        /// <summary>
        /// ISO-8859-1 maps each byte value 0-255 to exactly one character, so byte-to-text
        /// conversions round-trip.
        /// </summary>
        private Encoding mStandardStringEncoder = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Interval of 750 ms and its handler are set in MainForm_Load.
        /// </summary>
        private Timer mBlinkBufferButton = new Timer();

        /// <summary>
        /// Interval of 200 ms and its handler are set in MainForm_Load.
        /// </summary>
        private Timer mRestartListeningDelay = new Timer();

        private bool mAllowDebug = true;

        /// <summary>
        /// Captured on the thread that constructs the form.
        /// </summary>
        private SynchronizationContext mSynchronizationContext = SynchronizationContext.Current;

        private string[] fileBuffer = new string[25];

        private string DateTimeStringForLogFile = string.Empty;

        /// <summary>
        /// A Windows Forms timer, so its 100 ms ticks run on the UI thread; it is configured but
        /// not started in MainForm_Load.
        /// </summary>
        private System.Windows.Forms.Timer mUpdateDataPropertyGridDelay = new System.Windows.Forms.Timer();

        /// <summary>
        /// Ticks once per second on the UI thread to refresh the status bar; started in
        /// MainForm_Load.
        /// </summary>
        private System.Windows.Forms.Timer mGeneralStatus = new System.Windows.Forms.Timer();

        private Timer mPingTimer = new Timer();

        /// <summary>
        /// Creates every subsystem before the form is shown; later steps depend on earlier ones, so
        /// the order matters.
        /// </summary>
        public ChromeForm()
        {
            InitializeComponent();

            mAppTempFolderPath = Path.GetDirectoryName(Application.ExecutablePath) + "\\temp\\";
            // For example, process 4120 uses "<exe folder>\temp\4120".
            mAppTempFolderCurrentInstancePath = mAppTempFolderPath + Process.GetCurrentProcess().Id.ToString();
            // Runs after both paths are set, because it scans mAppTempFolderPath; this instance's
            // own folder is kept since its PID is in the running list.
            CleanUpTempFiles();

            mSimulatorSettings = new CommunicationSimulatorSettings();
            mSimulatorSettings.PropertyChanged += SimulatorSettings_PropertyChanged;

            mGlobalVariables = new SyncList<AutoResponseStaticVariable>(this);
            mGlobalVariables.ListChanged += MGlobalVariables_ListChanged;

            mCommunicationsHandlerVariablesynchroniser = new CommunicationsHandler();
            mCommunicationsHandlerVariablesynchroniser.UDP_SetupCommunications(20000, "224.0.0.200", 20000, "224.0.0.200");
            mCommunicationsHandlerVariablesynchroniser.ReceiveTermMode = ReceiveTermMode.Packet;
            mCommunicationsHandlerVariablesynchroniser.MessageReceived += MCommunicationsHandlerVariablesynchroniser_MessageReceived;

            mCommunicationsHandler1 = new CommunicationsHandler();
            // Device1's handler is the one that owns the CAN bus and CanDevice used by all CAN
            // transmit and read code below.
            mCommunicationsHandler1.DeviceID = CommunicationsHandler.MessageSource.Device1;

            // Register CAN communication handler with its dedicated CAN bus
            mCanBus = new CanBus();
            mCommunicationsHandler1.CANBus = mCanBus;

            mCommunicationsHandler2 = new CommunicationsHandler();
            mCommunicationsHandler2.DeviceID = CommunicationsHandler.MessageSource.Device2;

            // Scripts talk to the form only through these static Utilities events, so the handlers
            // below must stay subscribed for scripts to send, connect or write output.
            Utilities.SimulatorVariablesReference = mGlobalVariables;
            Utilities.SendMessageEvent += RemoteModuleSendMessage;
            Utilities.SimulatorConnectEvent += Utilities_SimulatorConnectEvent;
            Utilities.SimulatorDisconnectEvent += Utilities_SimulatorDisconnectEvent;
            Utilities.WriteToOutputWindowEvent += Utilities_ScriptWriteToOutputWindow;
            Utilities.RepeatCurrentSendBoxValueEvent += Utilities_RepeatCurrentSendBoxValueEvent;
            Utilities.SetSendBoxTextEvent += Utilities_SetSendBoxTextEvent;

            // Each Construct call creates one dockable window or subsystem; mFilterHandlerSystem
            // and mSequenceHandler.MessageHandler are linked to mMessageHandler only after all of
            // them have run.
            ConstructEditFiltersWindow();
            ConstructCommunicationsForm();
            ConstructDeviceCommandEditorWindow();
            ConstructInitVariablesWindow();
            ConstructLocalVarWindow();
            ConstructDeviceCommandsToolWindow();
            ConstructScriptEditorWindow();
            ConstructAutoResponseSystem();
            ConstructMessageTracerWindow();
            ConstructPropertyWindow();
            ConstructWebClientWindow();
            ConstructNetStatWindow();
            ConstructAiAgent();

            mSequenceHandler = new SequenceHandler();
            // Sequences send through the same RemoteModuleSendMessage path that scripts use.
            mSequenceHandler.SendMessageEvent += RemoteModuleSendMessage;
            ConstructSeqBuilderWindow();

            ConstructCanReceiveDockableWindow();
            ConstructCanTransmitDockableWindow();
            ConstructCanWatchDockableWindow();
            ConstructCanStatisticsDockableWindow();

            // CAN REPEAT TIMER (so the repeat-on-update works)
            mCAN_GUI_RepeatTimer = new Timer();
            mCAN_GUI_RepeatTimer.Elapsed += MCAN_GUI_RepeatTimer_Elapsed;
            // Grid refresh every 300 ms; the handler marshals onto the UI thread.
            mCAN_GUI_RepeatTimer.Interval = 300;

            // CAN HW REPEAT TIMER
            mCAN_DATA_RepeatTimer = new Timer();
            mCAN_DATA_RepeatTimer.Elapsed += MCAN_DATA_RepeatTimer_Elapsed;
            // Hardware read attempt every 100 ms; at most one read is queued at a time.
            mCAN_DATA_RepeatTimer.Interval = 100;

            // CAN TRANSMIT REPEAT TIMER
            mCANTransmit_RepeatTimer = new Multimedia.Timer();
            mCANTransmit_RepeatTimer.Mode = TimerMode.Periodic; //set timer mode
            // Row repeat intervals are counted in steps of this 50 ms period, so an interval fires
            // only when the running counter is a multiple of it.
            mCANTransmit_RepeatTimer.Period = 50;               //set timer period in milliseconds
            mCANTransmit_RepeatTimer.Resolution = 1;            //set timer resolution in milliseconds
            // Ticks run on the form's thread, which MCANTransmit_RepeatTimer_Tick relies on to read the
            // transmit grid.
            mCANTransmit_RepeatTimer.SynchronizingObject = this; //set synchronizing object for Form
            mCANTransmit_RepeatTimer.Tick += MCANTransmit_RepeatTimer_Tick;

            // Attach Scripting System Event
            mScriptingSystemEditorDockableWindow.PlayButtonPressed += ScriptingSystemEditorDockableWindow_PlayButtonPressed;

            // Link The Filter Handler
            mFilterHandlerSystem = new FilterHandler(mSimulatorSettings.FilteringMode, mSimulatorSettings.FilterRules, mMessageHandler);

            // Link Sequence Handler
            mSequenceHandler.MessageHandler = mMessageHandler;
        }

        /// <summary>
        /// The sender must be a ToolStripButton; its Checked state after the click selects start or
        /// stop.
        /// </summary>
        private void ScriptingSystemEditorDockableWindow_PlayButtonPressed(object sender, EventArgs e)
        {
            if ((sender as ToolStripButton).Checked)
            {
                mMessageHandler.UserPressedStartStopToolbarButtonViaScript(StartStopNotification.Start);
            }
            else
            {
                mMessageHandler.UserPressedStartStopToolbarButtonViaScript(StartStopNotification.Stop);
            }
        }

        /// <summary>
        /// Reacts to single property edits; only three property names have an effect and all others
        /// pass through unchanged.
        /// </summary>
        private void SimulatorSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PacketLogging_Options")
            {
                // Only Device1's handler receives packet logging options.
                mCommunicationsHandler1.PacketLogging_Options = mSimulatorSettings.PacketLogging_Options;
            }

            // Logic for Start And End Char Setup
            if (e.PropertyName == "Send_Start_Chars")
            {
                // A start sequence containing <02> forces the matching end sequence to <03>; any
                // other start value leaves the end sequence as the user set it.
                if (mSimulatorSettings.Send_Start_Chars.Contains("<02>"))
                {
                    mSimulatorSettings.Send_End_Chars = "<03>";
                }
            }
            if (e.PropertyName == "Receive_Start_Chars")
            {
                if (mSimulatorSettings.Receive_Start_Chars.Contains("<02>"))
                {
                    mSimulatorSettings.Receive_End_Chars = "<03>";
                }
            }
        }

        // Updates Can Grid At a Rate Of mCAN_GUI_RepeatTimer
        private void MCAN_GUI_RepeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                Invoke((System.Windows.Forms.MethodInvoker) delegate
                {
                    // Variables are updated and orphaned watch items relinked before the grids
                    // repaint, so each repaint shows the latest values.
                    mCanBus.UpdateSimulatorVariables();
                    mCanBus.CanMessagesWatchList.RelinkOrphanedWatchItems();
                    mCanReceiveDockableWindow.DataGridView.Update();
                    mCanReceiveDockableWindow.DataGridView.Refresh();
                    mCanWatchDockableWindow.DataGridView.Update();
                    mCanWatchDockableWindow.DataGridView.Refresh();
                });
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Interlocked.Exchange returns the previous flag value: if it was already 1, a read is
        /// still queued and this tick does nothing, so ticks never pile up behind a slow read.
        /// </summary>
        private void MCAN_DATA_RepeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (IsDisposed || !IsHandleCreated || Interlocked.Exchange(ref canDrainScheduled, 1) != 0) return;
            try
            {
                // BeginInvoke queues the read on the UI thread without blocking the timer thread.
                BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // Checked again when the queued work runs, since the timer may have been
                        // stopped or the device removed after queueing.
                        if (mCAN_DATA_RepeatTimer.Enabled && mCommunicationsHandler1.CanDevice != null) mCommunicationsHandler1.CanDevice.ReadMessages();
                    }
                    catch (Exception ex) { ReportCanFailure(ex); }
                    finally { Interlocked.Exchange(ref canDrainScheduled, 0); }
                }));
            }
            catch (InvalidOperationException) { Interlocked.Exchange(ref canDrainScheduled, 0); }
        }


        /// <summary>
        /// Runs every 50 ms on the UI thread and sends each row that has REPEAT ticked and whose
        /// interval divides the running counter; for example, "200ms" gives interval 200, so with
        /// the counter at 0, 50, 100, 150, 200 the row is sent at 0 and 200, once every fourth
        /// tick.
        /// </summary>
        private void MCANTransmit_RepeatTimer_Tick(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in mCanTransmitDockableWindow.DataGridView.Rows)
            {
                if (row.Cells[mCanTransmitDockableWindow.DataGridView.Columns["REPEAT"].Index].Value != null && (bool)(row.Cells[mCanTransmitDockableWindow.DataGridView.Columns["REPEAT"].Index].Value))
                {
                    if (row.Cells[mCanTransmitDockableWindow.DataGridView.Columns["REPEATMS"].Index].Value != null)
                    {
                        // REPEATMS holds text such as "200ms"; the suffix is stripped before
                        // conversion.
                        int interval = Convert.ToInt32(((string)row.Cells[mCanTransmitDockableWindow.DataGridView.Columns["REPEATMS"].Index].Value).Replace("ms", ""));
                        if (transmitFreqFilterCounter % interval == 0)
                        {
                            TransmitRowData((CanTxMessage)this.mCanTransmitDockableWindow.DataGridView.Rows[row.Index].DataBoundItem);
                            // ReportCanFailure can stop this timer on bad row data; the loop then
                            // skips the remaining rows for this tick.
                            if (!mCANTransmit_RepeatTimer.IsRunning) break;
                        }
                    }
                }
            }
            // Advanced after all rows are checked, so every row sees the same counter value within
            // one tick.
            transmitFreqFilterCounter += mCANTransmit_RepeatTimer.Period;
        }

        /// <summary>
        /// Keeps a failing row from escaping into the timer; ReportCanFailure decides whether to
        /// stop repeating or to close communications.
        /// </summary>
        private void TransmitRowData(CanTxMessage canTxMessage)
        {
            try { BuildAndTransmitCanRow(canTxMessage); }
            catch (Exception ex) { ReportCanFailure(ex); }
        }

        /// <summary>
        /// Converts one transmit row into exactly DLC bytes and sends it on the row's channel
        /// through Device1's CAN device. Encoding errors come out as ArgumentException, which
        /// ReportCanFailure treats as bad row data rather than a connection failure.
        /// </summary>
        private void BuildAndTransmitCanRow(CanTxMessage canTxMessage)
        {
            var byteOrder = canTxMessage.ByteOrder;
            var fnction = canTxMessage.Function;
            var dataType = (CanBusDataType)Enum.Parse(typeof(CanBusDataType), canTxMessage.DataType);
            int dlc = canTxMessage.Dlc, startBit = canTxMessage.StartBit;
            if (dlc < 0 || dlc > 8) throw new ArgumentException("Classic CAN DLC must be between 0 and 8.");
            // The start bit may range from 0 up to and including DLC*8; with DLC 8 that is 0 to
            // 64.
            if (startBit < 0 || startBit > dlc * 8) throw new ArgumentException("CAN start bit is outside the selected payload.");
            // Called with a zeroed payload of DLC bytes before any data is built; its return value
            // is not kept.
            CanFrame.Parse(canTxMessage.ChannelNumber, canTxMessage.MessageId, new byte[dlc]);

            var tmpData = new byte[] { };
            const string myTrue = "1";

            // When Standard Function, do As Requested
            if (fnction == "None")
            {
                // Used only when Function is "None"; any other function takes its bytes from the
                // generator instead.
                var dataString = canTxMessage.Data;

                // Permit %var% Style variables
                if (dataString.Contains("%"))
                {
                    // Replaces %name% tokens with their current values before the text is parsed.
                    dataString = Utilities.ReplaceVariablesNameWithValues(dataString);
                }

                try
                {
                    switch (dataType)
                    {
                        case CanBusDataType.RawHex:
                            // Hex that fails the check leaves tmpData empty, which later produces
                            // an all-zero payload.
                            if(Utilities.HexStringCheckIfValid(dataString))
                                tmpData = Utilities.HexStringToByteArray(dataString);
                            break;
                        case CanBusDataType.RawDec:
                            tmpData = Utilities.DecStringToByteArray(dataString);
                            break;
                        case CanBusDataType.RawBin:
                            // Each character from the cleaned string maps to one bit; '1' sets the
                            // bit and any other character clears it. For example, DLC 1, start bit
                            // 4 and "1010" set bits 4 and 6, giving byte 0x50.
                            dataString = dataString.Replace("-", "").Replace(" ", "");
                            var arrayBit = new BitArray(dlc * 8);

                            for (var i = 0; i < dataString.Length; i++)
                            {
                                // A string longer than DLC*8 minus the start bit makes
                                // BitArray.Set throw, which surfaces as the ArgumentException
                                // below.
                                arrayBit.Set(i + startBit, dataString[i] == myTrue[0]);
                            }
                            tmpData = new byte[dlc];
                            arrayBit.CopyTo(tmpData, 0);
                            // The bits are already placed at the start bit, so it is reset to 0 to
                            // keep the shift below from moving them a second time.
                            startBit = 0;
                            break;
                        case CanBusDataType.RawBit:
                            dataString = dataString.Replace("-", "").Replace(" ", "");
                            var arrayBitLtoR = new BitArray(dlc * 8);

                            for (var i = 0; i < dataString.Length; i++)
                            {
                                arrayBitLtoR.Set(i + startBit, dataString[i] == myTrue[0]);
                            }

                            tmpData = new byte[dlc];
                            arrayBitLtoR.CopyTo(tmpData, 0);
                            startBit = 0;
                            break;
                        case CanBusDataType.Float32:
                            // The displayed value is turned into a raw value as (value - Offset) /
                            // Gain; BitConverter gives the machine's byte order, little-endian on
                            // Windows, and MSB reverses it.
                            tmpData = BitConverter.GetBytes(Convert.ToSingle((Convert.ToSingle(dataString) - canTxMessage.Offset) / canTxMessage.Gain));
                            if (byteOrder == "MSB")
                            {
                                Array.Reverse(tmpData);
                            }
                            break;
                        case CanBusDataType.Float64:
                            tmpData = BitConverter.GetBytes((Convert.ToDouble(dataString) - canTxMessage.Offset) / canTxMessage.Gain);
                            if (byteOrder == "MSB")
                            {
                                Array.Reverse(tmpData);
                            }
                            break;
                        case CanBusDataType.SInt64:
                            // Convert.ToInt64 rounds to the nearest integer and throws
                            // OverflowException when the raw value is out of range.
                            tmpData = BitConverter.GetBytes(Convert.ToInt64((Convert.ToDouble(dataString) - canTxMessage.Offset) / canTxMessage.Gain));
                            if (byteOrder == "MSB")
                            {
                                Array.Reverse(tmpData);
                            }
                            break;
                        case CanBusDataType.UInt64:
                            tmpData = BitConverter.GetBytes(Convert.ToUInt64((Convert.ToDouble(dataString) - canTxMessage.Offset) / canTxMessage.Gain));
                            if (byteOrder == "MSB")
                            {
                                Array.Reverse(tmpData);
                            }
                            break;
                        case CanBusDataType.SInt32:
                            tmpData = BitConverter.GetBytes(Convert.ToInt32((Convert.ToDouble(dataString) - canTxMessage.Offset) / canTxMessage.Gain));
                            if (byteOrder == "MSB")
                            {
                                Array.Reverse(tmpData);
                            }
                            break;
                        case CanBusDataType.UInt32:
                            tmpData = BitConverter.GetBytes(Convert.ToUInt32((Convert.ToDouble(dataString) - canTxMessage.Offset) / canTxMessage.Gain));
                            if (byteOrder == "MSB")
                            {
                                Array.Reverse(tmpData);
                            }
                            break;
                        case CanBusDataType.SInt16:
                            tmpData = BitConverter.GetBytes(Convert.ToInt16((Convert.ToSingle(dataString) - canTxMessage.Offset) / canTxMessage.Gain));
                            if (byteOrder == "MSB")
                            {
                                Array.Reverse(tmpData);
                            }
                            break;
                        case CanBusDataType.UInt16:
                            // For example, value 25, offset 5, gain 0.5 give raw 40, bytes 28 00;
                            // with MSB they become 00 28.
                            tmpData = BitConverter.GetBytes(Convert.ToUInt16((Convert.ToSingle(dataString) - canTxMessage.Offset) / canTxMessage.Gain));
                            if (byteOrder == "MSB")
                            {
                                Array.Reverse(tmpData);
                            }
                            break;
                        case CanBusDataType.SInt8:
                            // The cast to byte keeps the two's-complement pattern, so -1 becomes
                            // 0xFF.
                            tmpData = new[] { (byte)Convert.ToSByte((Convert.ToSingle(dataString) - canTxMessage.Offset) / canTxMessage.Gain) };
                            break;
                        case CanBusDataType.UInt8:
                            tmpData = new[] { Convert.ToByte((Convert.ToSingle(dataString) - canTxMessage.Offset) / canTxMessage.Gain) };
                            break;
                        case CanBusDataType.Ascii:
                            tmpData = Utilities.StringToByteArray(dataString);
                            // Text keeps its character order for MSB and is reversed for LSB,
                            // unlike the numeric types.
                            if (byteOrder == "LSB")
                            {
                                Array.Reverse(tmpData);
                            }
                            break;
                    }

                }
                catch (Exception exception)
                {
                    // Every parse or range failure is rewrapped as ArgumentException so
                    // ReportCanFailure stops repeating instead of closing communications.
                    throw new ArgumentException($"Invalid CAN transmit data: {exception.Message}", exception);
                }
            }
            else
            {
                // Else When The Function Gets Complex, Use Its Value
                tmpData = canTxMessage.DataFromGenerator;
            }

            // Now Adjust For The Start Bit
            // First transfer the tmpData bits into a Bit Array, with source data being little Endian. Size of array is 8 * the amount of bytes.
            var srcBits = new BitArray(tmpData);

            // Now do the same as above but for the dst array. DLC is in bytes, convert to bits by multiply by 8.
            var dstBits = new BitArray(dlc * 8);

            // Start copying from src to dst. The input src refers to the full array size,
            // however we have to ensure we don't write outside the dst array hence we
            // copy only start bit minus (bitarray(src) + start bit) minus (bitarray(dst)).
            var copyLength = srcBits.Count;

            // Example startbit = 8; dst len = 64; src len = 32
            // as startbit + src writing length is larger than the dst length, it is possible to write outside the dst array. (writing outside is not permitted by vector driver)
            if (srcBits.Count + startBit > dstBits.Count)
            {
                // writing outside is prohibited hence make the src len smaller and shift what you are writing (16 = 32 - (8 + 32 - 64)
                copyLength = srcBits.Count - (srcBits.Count + startBit - dstBits.Count);
            }

            //copy the length that is ok. In the example the desired output would be
            //dstArray.len20                30                40                50                60                
            //dstArray.bit|00000001|11111111|11111111|11111111|11111111|11111111|11111111|11111111|00000001|XXXXXXXX| not shown bytes are 0 and original src in middle
            //srcArray.bit         |11111111|11111111|11111111|11111111|
            //Output is 16 copied due to dst list is filled with no more room to add
            for (var i = 0; i < copyLength; i++)
            {
                // Set the bit on the destination bus by taking the i-th bit from the original src.
                dstBits.Set(i + startBit, srcBits.Get(i));
            }

            // Convert back to a byte array in LSB order
            var txDataArray = new byte[dlc];
            // BitArray.CopyTo puts bit 0 into the lowest bit of byte 0, matching how the bits were
            // read in; bits that were not copied stay zero, so an empty tmpData sends DLC zero
            // bytes.
            dstBits.CopyTo(txDataArray, 0);

            // Tx The Message
            if (mCommunicationsHandler1.CanDevice == null) throw new InvalidOperationException("Select and connect a CAN adapter first.");
            // The row's channel and message ID go out with the DLC-sized payload built above.
            mCommunicationsHandler1.CanDevice.TransmitMessage(canTxMessage.ChannelNumber, canTxMessage.MessageId, txDataArray);
        }


        /// <summary>
        /// Logs the failure with a SYSTEM header, then reacts by type: an ArgumentException, direct
        /// or inner, means bad row data and only stops the repeat timer; any other exception closes
        /// all communications.
        /// </summary>
        private void ReportCanFailure(Exception ex)
        {
            mCommunicationsDockableWindow.AppendTextToLog(GenerateMessageHeader("SYSTEM", DateTime.Now) + "CAN: " + ex.Message + Environment.NewLine);
            if (ex is ArgumentException || ex.InnerException is ArgumentException) mCANTransmit_RepeatTimer.Stop(); else CloseAllCommunications();
        }
    


    /// <summary>
    /// Works out which CAN channels the selected device has and applies them; only runs in CAN
    /// mode. A cached device applies at once, and an empty device ID assumes channels 1 and 2.
    /// Otherwise discovery runs on the thread pool, and its result is dropped if the form was
    /// disposed, a newer request started, or the device ID changed during the wait. With no
    /// matching descriptor nothing is applied and the previous channels stay.
    /// </summary>
    private async void RefreshCanCapabilities()
        {
            if (mSimulatorSettings.Communication_Type != CommunicationType.CAN) return;
            var identity=mSimulatorSettings.CAN_Device_ID; var request=++canCapabilityRequest; var cached=CanDeviceRegistry.GetKnown(identity); if(cached!=null){ApplyCanCapabilities(cached.Channels.Select(c=>c.Number).ToArray());return;}
            if(string.IsNullOrEmpty(identity)){ApplyCanCapabilities(new[]{1,2});return;}
            var discovery=await Task.Run(()=>CanDeviceRegistry.Discover()); if(IsDisposed||request!=canCapabilityRequest||mSimulatorSettings.CAN_Device_ID!=identity) return;
            // A descriptor matches when its HardwareID equals the ID either as is or with the
            // fixed prefix shown.
            var descriptor=discovery.Devices.FirstOrDefault(d=>d.HardwareID==identity || d.HardwareID=="intrepid:"+identity); if(descriptor!=null) ApplyCanCapabilities(descriptor.Channels.Select(c=>c.Number).ToArray());
        }
        /// <summary>
        /// Always stores the channel list on the bus; the property grid and tooltip are adjusted
        /// only when the grid shows settings and CAN mode is active.
        /// </summary>
        private void ApplyCanCapabilities(int[] channels)
        {
            mCanBus.AvailableChannels = channels;
            if (!(mSimulatorSettingsPropertyGrid.SelectedObject is CommunicationSimulatorSettings settings) || mSimulatorSettings.Communication_Type != CommunicationType.CAN) return;
            // Only channels 1 and 2 have grid properties; each one's Enabled, Baud and
            // Descriptor_File entries are hidden when the device lacks that channel.
            for (int channel = 1; channel <= 2; channel++)
                foreach (var suffix in new[] { "Enabled", "Baud", "Descriptor_File" })
                {
                    var property = settings.m_dctd.GetProperty("CAN_Channel_" + channel + "_" + suffix);
                    property.SetIsBrowsable(channels.Contains(channel));
                    // Enabled and Baud lock while ports are open or the channel is missing; the
                    // descriptor file stays editable.
                    if (suffix != "Descriptor_File") property.SetIsReadOnly(mCommunicationsHandler1.MPortsAlreadOpen || !channels.Contains(channel));
                }
            // Makes the grid re-read the changed browsable and read-only attributes.
            TypeDescriptor.Refresh(settings);
            // For example, channels {1, 2} give the tooltip "Available CAN channels: 1, 2".
            if (mCanTransmitDockableWindow != null) mCanTransmitDockableWindow.DataGridView.Columns["CHANNELNUMBER"].ToolTipText = "Available CAN channels: " + string.Join(", ", channels.Select(c => c.ToString()));
        }
        /// <summary>
        /// Applies variable values broadcast by other instances. Setting busy first means value
        /// changes made here do not trigger MGlobalVariables_ListChanged to broadcast them back
        /// out.
        /// </summary>
        private void MCommunicationsHandlerVariablesynchroniser_MessageReceived(object sender, MessagePacket packet)
        {
            if (busy == false)
            {
                busy = true;
                try
                {
                    // Empty packets and JSON that fails to parse are dropped silently.
                    if (packet?.Data == null) return;

                    VariableBrodcast received;
                    try
                    {
                        received = (VariableBrodcast)JsonConvert.DeserializeObject(Utilities.ByteArrayToString((byte[])packet.Data.Clone()), typeof(VariableBrodcast));
                    }
                    catch (JsonException)
                    {
                        return;
                    }

                    // Broadcasts carrying this instance's own LocalId are ignored.
                    if (received != null && received.VaribleList != null && received.LocalId != mVariableBrodcast.LocalId)
                    {
                        foreach (AutoResponseStaticVariable remoteVariable in received.VaribleList)
                        {
                            if (remoteVariable == null) continue;
                            foreach (AutoResponseStaticVariable localVariable in mGlobalVariables)
                            {
                                // Matching is by name; every local variable with that name takes
                                // the value, and names with no local match are ignored.
                                if (localVariable.Name == remoteVariable.Name)
                                {
                                    if (localVariable.Value != remoteVariable.Value)
                                    {
                                        localVariable.Value = remoteVariable.Value;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    busy = false;
                }
            }
        }

        /// <summary>
        /// Broadcasts the whole variable list as JSON over the multicast handler, but only when
        /// that handler is open and the change is to an item's Value property. The busy check skips
        /// changes raised while remote values are being applied.
        /// </summary>
        private void MGlobalVariables_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (busy == false)
            {
                busy = true;
                if (mCommunicationsHandlerVariablesynchroniser.PortsAlreadyOpen)
                {
                    if ((e.ListChangedType == ListChangedType.ItemChanged) && (e.PropertyDescriptor.Name == "Value"))
                    {
                        var json = JsonConvert.SerializeObject(mVariableBrodcast);
                        mCommunicationsHandlerVariablesynchroniser.SendData(Utilities.ByteArrayCombine(Utilities.StringToByteArray(json), 13));
                    }
                }
                busy = false;
            }
        }

        #region Main Messages

        /// <summary>
        /// Command-line arguments are handled first; when they did not load a simulator file, the
        /// last file from the saved program state is reopened, or a new file is started. With no
        /// saved state at all, only the current settings are shown.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            mMainFormTitle = mAppName;

            // Create Base Menu Items
            generateTileGridMenuItems();

            // We Need The Window Handle For Background Messages Like Events Handeling For Nested Communications
            mMainWindowHandle = Handle;

            if (!ReadCommandLineArgs())
            {
                var programState = LoadProgramState();

                if (programState != null)
                {
                    if (!string.IsNullOrEmpty(programState.LastFileOpenPath))
                    {
                        LoadSimulatorFile(programState.LastFileOpenPath);
                        HideOrExposePropertyGridSections();
                    }
                    else
                    {
                        toolStripButton_NewFile_Click(null, null);
                    }
                }
                else
                {
                    mSimulatorSettingsPropertyGrid.SelectedObject = mSimulatorSettings;
                }
            }

            toolStripStatusLabel_IpAddresses.Text = "Local IPs:   " + NetworkTools.GetLocalIpAddressesAsString("  -  ");
            // Shows the assembly version and the name of the folder the executable runs from.
            toolStripStatusLabel_VersionNumber.Text = "v" + Assembly.GetExecutingAssembly().GetName().Version?.ToString() + " (..\\" + new System.IO.DirectoryInfo(ExecutableDirectory).Name + ")";
            toolStripStatusLabel_VersionNumber.ToolTipText = "Open the folder containing this running executable";

            // Populate StatusBar Label With Eth And Wifi IP Info
            mGeneralStatus.Interval = 1000;
            mGeneralStatus.Tick += GeneralStatus_Tick;
            mGeneralStatus.Start();

            // The three timers below get their intervals and handlers here but are not started.
            mUpdateDataPropertyGridDelay.Interval = 100;
            mUpdateDataPropertyGridDelay.Tick += UpdateDataGridDelay_Tick;

            mRestartListeningDelay.Interval = 200;
            mRestartListeningDelay.Elapsed += mRestartListeningDelay_Elapsed;

            mBlinkBufferButton.Interval = 750;
            mBlinkBufferButton.Elapsed += mBlinkBufferButton_Elapsed;

            // A layout loaded by /d: stands.
            if (mCurrentFullPathForDesktop == "")
            {
                LoadDesktopLayout();
            }
        }

        // Executes Ever 1 Second
        private void GeneralStatus_Tick(object sender, EventArgs e)
        {
            toolStripStatusLabel_IpAddresses.Text = "Local IPs:   " + NetworkTools.GetLocalIpAddressesAsString("  -  ");

            // Show Jitter Alert Messages
            if (OnBatteryPower)
            {
                toolStripStatusLabel_PowerStatus.Text = @"Warning: On Battery Power";
                toolStripStatusLabel_PowerStatus.BackColor = Color.Yellow;
                toolStripStatusLabel_PowerStatus.ToolTipText = @"Jitter may occure due to processor speed stepping.";
            }
            else
            {
                toolStripStatusLabel_PowerStatus.Text = @"AC Power";
                toolStripStatusLabel_PowerStatus.BackColor = SystemColors.Control;
                toolStripStatusLabel_PowerStatus.ToolTipText = @"";
            }
        }


        /// <summary>
        /// Runs on a timer thread and sends the heartbeat with its tokens replaced at send time, so
        /// each beat is built fresh.
        /// </summary>
        private void MHeartbeatMessageTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Heartbeats turned off stop the timer; the next send starts it again if they are back on.
            if (!mSimulatorSettings.Heartbeat_Enabled)
            {
                mHeartbeatMessageTimer.Stop();
                return;
            }
            // Heartbeats go out only in TCP modes, through the handler those modes use.
            if (mSimulatorSettings.Communication_Type == CommunicationType.TCP_Listen || mSimulatorSettings.Communication_Type == CommunicationType.TCP_Connect)
            {
                mCommunicationsHandler1.SendData(Utilities.StringToByteArray(mMessageHandler.ReplaceAllTokensInString(mSimulatorSettings.Heartbeat_Message, mSimulatorSettings.Bracket_DataType)));
                // A positive timeout makes the handler queue further sends until a response
                // arrives.
                if (mSimulatorSettings.Heartbeat_Message_Timeout > 0)
                {
                    mCommunicationsHandler1.QueueSendsUntilReponse = true;
                }
            }
        }

        /// <summary>
        /// Applies command-line switches in order and returns true only when a /s: file was loaded;
        /// with several /s: switches the last one decides. For example, /p:100,50,800,600 puts the
        /// window at (100, 50) with size 800x600. Auto-connect from /a:true waits until every
        /// switch has been read, so files are loaded before communications open.
        /// </summary>
        private bool ReadCommandLineArgs()
        {
            var loadState = false;
            var autoConnect = false;

            if (Environment.GetCommandLineArgs().Length > 1)
            {
                var count = 0;
                foreach (var s in Environment.GetCommandLineArgs())
                {
                    // Argument 0 is the executable path and is skipped.
                    if (count == 0)
                    {
                        count++;
                        continue;
                    }

                    var match = Regex.Match(s, @"/p:(\d*),(\d*),(\d*),(\d*)");
                    if (match.Success)
                    {
                        var x = match.Groups[1].Value;
                        var y = match.Groups[2].Value;
                        var width = match.Groups[3].Value;
                        var height = match.Groups[4].Value;
                        Location = new Point(int.Parse(x), int.Parse(y));
                        Size = new Size(int.Parse(width), int.Parse(height));
                        continue;
                    }

                    // Surrounding quotes are optional; the lazy group with an anchored optional
                    // quote captures the path without them.
                    match = Regex.Match(s, "/s:\"?(.*?)\"?$");
                    if (match.Success)
                    {
                        loadState = LoadSimulatorFile(match.Groups[1].Value);
                        continue;
                    }

                    match = Regex.Match(s, "/d:\"?(.*?)\"?$");
                    if (match.Success)
                    {
                        LoadDesktopFile(match.Groups[1].Value);
                        continue;
                    }

                    match = Regex.Match(s, "/a:(true|TRUE|True)");
                    if (match.Success)
                    {
                        autoConnect = true;
                    }

                }
            }

            // This needs to be last as we need to tie file loading events first
            if (autoConnect)
            {
                SetupAndOpenCommunications(true);
            }

            return loadState;
        }
        /// <summary>
        /// Deletes per-instance temp folders whose PID does not belong to a running process with
        /// "CommunicationSimulator" in its name. Folders whose names are not numbers make int.Parse
        /// throw and are skipped by the catch, as are folders that cannot be deleted.
        /// </summary>
        private void CleanUpTempFiles()
        {
            // Find the PIDs of all running simulator instances
            // A process that exits while the list is read has no name any more, and is skipped.
            var activeCsPids = Process.GetProcesses().Where(p => { try { return p.ProcessName.Contains("CommunicationSimulator"); } catch (InvalidOperationException) { return false; } }).Select(p => p.Id).ToList();

            // If the temp folder exists, look for folders
            if (Directory.Exists(mAppTempFolderPath))
            {
                // Get all directories
                var allDirectories = Directory.GetDirectories(mAppTempFolderPath);

                foreach (var folder in allDirectories)
                {
                    try
                    {
                        // Get Target PID From Folder Name
                        var folderName = Path.GetFileName(folder);

                        // See if that PID Still Exists
                        if (activeCsPids.Contains(int.Parse(folderName))) continue;

                        // Remove That Folder
                        Directory.Delete(folder, true);
                    }
                    catch
                    {
                        //ignore file delete errors.
                    }
                }
            }
        }

        /// <summary>
        /// Mechanism for the scripting system to write to the send box
        /// </summary>
        /// <param name="text"></param>
        private void Utilities_SetSendBoxTextEvent(string text)
        {
            // Invoke blocks the calling script thread until the text is set on the UI thread.
            Invoke((System.Windows.Forms.MethodInvoker)(() => { mCommunicationsDockableWindow.SendText.Text = text; }));
        }


        /// <summary>
        /// Starts repeating only when asked to repeat and not already repeating; any other call,
        /// including a repeat request while already repeating, goes to StopRepeat.
        /// </summary>
        private void Utilities_RepeatCurrentSendBoxValueEvent(bool repeating)
        {
            if ((repeating) && (!mCurrentlyRepeating))
            {
                Invoke((System.Windows.Forms.MethodInvoker)(() => { StartRepeat(); }));
            }
            else
            {
                Invoke((System.Windows.Forms.MethodInvoker)(() => { StopRepeat(); }));
            }
        }

        #endregion
    }
}
