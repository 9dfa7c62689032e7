/*
 * Applies saved settings to a communications handler and reacts to what the handlers report back
 * to the main form. UpdateSupportSystemsWithCurrentSettings copies terminators, timeouts,
 * nicknames and sniffer filters onto a handler, and can recompile the user script.
 * ConnectionEvents switches toolbar, send and sequence controls as links open, close, time out or
 * listen, and in TCP_MITM it opens the second handler once the first side connects. Raw bytes
 * enter through DataPacketRecevied, which may assemble messages by script, flush buffers in
 * timeout mode, or forward bytes between the two handlers. Assembled messages go through
 * MessagePacketReceived: user script, source detection, filters, output window and file, sequence
 * handler, then auto-response. The settings, the compiled script, the message handler and the two
 * communications handlers are state shared by all of these methods.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;
using System.IO;
using Newtonsoft.Json;
using System.Threading;
using Multimedia;
using Common;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System.Windows.Forms.VisualStyles;
using Common_DataTypes;
using Common_UI;
using System.Management;
using System.Net.Sockets;
using System.Net;
using CommunicationsHandlerSystem;
using SequenceHandlerSystem;
using FilterHandlerSystem;
using MessageHandlerSystem;
using Common_Win_UI;
using System.ComponentModel;
using CanCommunication;
using System.Reflection;
using WeifenLuo.WinFormsUI.Docking;
using System.Net.NetworkInformation;

namespace CommunicationSimulator
{
    public partial class ChromeForm
    {
        #region File IO

        /// <summary>
        /// Pushes the current settings onto one communications handler and the shared message
        /// systems. CommunicationIndex matters only for Serial_Sniffer, where 1 and 2 select the
        /// first or second serial nickname. With CompileScripts false, the previously compiled
        /// script stays in use.
        /// </summary>
        private void UpdateSupportSystemsWithCurrentSettings(CommunicationsHandler communicationsHelper, bool CompileScripts, int CommunicationIndex)
        {
            // Terminators are converted from bracket notation using Bracket_DataType. Handler 1's
            // send and receive terminators are used again in AutoRespondIfEnabled, which strips
            // the receive terminators and appends the send terminators.
            communicationsHelper.StartTerminatorsForSending = Common.Utilities.BracketsToBytes(mSimulatorSettings.Send_Start_Chars, mSimulatorSettings.Bracket_DataType);
            communicationsHelper.EndTerminatorsForSending = Common.Utilities.BracketsToBytes(mSimulatorSettings.Send_End_Chars, mSimulatorSettings.Bracket_DataType);
            communicationsHelper.StartTerminatorsForReading = Common.Utilities.BracketsToBytes(mSimulatorSettings.Receive_Start_Chars, mSimulatorSettings.Bracket_DataType);
            communicationsHelper.EndTerminatorsForReading = Common.Utilities.BracketsToBytes(mSimulatorSettings.Receive_End_Chars, mSimulatorSettings.Bracket_DataType);
            communicationsHelper.RegExPatternForMessageDetection = mSimulatorSettings.MessageDetection_RegEx;
            communicationsHelper.ReceiveTermMode = mSimulatorSettings.Receive_End_Mode;
            communicationsHelper.Term_Byte_Count = mSimulatorSettings.Termination_ByteCount;
            communicationsHelper.TerminatorTimeout = mSimulatorSettings.Receive_End_Timeout;
            communicationsHelper.BufferCheckTimeout = mSimulatorSettings.Buffer_Timeout;

            // Only nicknames, and for LAN_Sniffer also IPs, filters and sniffer options, depend on
            // the type. Types without a case here, such as CAN, TCP_MITM and Serial_MITM, hit
            // default and keep the nicknames the handler already had.
            switch (mSimulatorSettings.Communication_Type)
            {
                case Common.CommunicationType.Serial:

                    communicationsHelper.Remote1_Nickname = mSimulatorSettings.Serial_Remote_Nickname;

                    break;

                case Common.CommunicationType.Serial_Sniffer:

                    // A CommunicationIndex other than 1 or 2 leaves Remote1_Nickname unchanged.
                    if (CommunicationIndex == 1)
                    {
                        communicationsHelper.Remote1_Nickname = mSimulatorSettings.Serial_Remote_Nickname;
                    }

                    if (CommunicationIndex == 2)
                    {
                        communicationsHelper.Remote1_Nickname = mSimulatorSettings.Serial2_Remote_Nickname;
                    }

                    break;

                case Common.CommunicationType.TCP_Connect:

                    communicationsHelper.Remote1_Nickname = mSimulatorSettings.TCP_Remote_Nickname;

                    break;

                case Common.CommunicationType.TCP_Listen:

                    communicationsHelper.Remote1_Nickname = mSimulatorSettings.TCP_Remote_Nickname;

                    break;

                case Common.CommunicationType.LAN_Sniffer:

                    communicationsHelper.Remote1_Nickname = mSimulatorSettings.Device1_Nickname;

                    communicationsHelper.Remote2_Nickname = mSimulatorSettings.Device2_Nickname;

                    try
                    {
                        communicationsHelper.Device1IP = IPAddress.Parse(mSimulatorSettings.Device1_IP);
                    }
                    catch (FormatException error)
                    {
                        // A bad device IP only shows its message here. The device's IP keeps its
                        // previous value, which the filters below take, and setup continues.
                        MessageBox.Show(error.Message);
                    }

                    try
                    {
                        communicationsHelper.Device2IP = IPAddress.Parse(mSimulatorSettings.Device2_IP);
                    }
                    catch (FormatException error)
                    {
                        MessageBox.Show(error.Message);
                    }

                    // The filter lists are cleared and refilled on each call, so repeated calls
                    // don't build up entries. For example, Device1 as source and destination and
                    // Device2 as destination only gives destinations {Device1IP, Device2IP} and
                    // sources {Device1IP}.
                    communicationsHelper.DestinationIpFilters.Clear();

                    if (mSimulatorSettings.Device1_As_Destination == true)
                    {
                        communicationsHelper.DestinationIpFilters.Add(communicationsHelper.Device1IP);
                    }

                    if (mSimulatorSettings.Device2_As_Destination == true)
                    {
                        communicationsHelper.DestinationIpFilters.Add(communicationsHelper.Device2IP);
                    }

                    communicationsHelper.SourceIpFilters.Clear();

                    if (mSimulatorSettings.Device1_As_Source == true)
                    {
                        communicationsHelper.SourceIpFilters.Add(communicationsHelper.Device1IP);
                    }

                    if (mSimulatorSettings.Device2_As_Source == true)
                    {
                        communicationsHelper.SourceIpFilters.Add(communicationsHelper.Device2IP);
                    }

                    // Both port filters are replaced by new one-element lists holding
                    // TCP_Sniffer_Port. The IP filter lists are instead cleared in place.
                    communicationsHelper.SourcePortsFilters = new List<int>() { mSimulatorSettings.TCP_Sniffer_Port };

                    communicationsHelper.DestinationPortsFilters = new List<int>() { mSimulatorSettings.TCP_Sniffer_Port };

                    communicationsHelper.Remote1_Nickname = mSimulatorSettings.Device1_Nickname;

                    communicationsHelper.Remote2_Nickname = mSimulatorSettings.Device2_Nickname;

                    communicationsHelper.ShowPings = mSimulatorSettings.Sniffer_ShowPings;

                    communicationsHelper.ShowSynAckFin = mSimulatorSettings.Sniffer_ShowSynAckFins;

                    communicationsHelper.SnifferProtocol = mSimulatorSettings.Sniffer_Protocol;

                    break;

                case Common.CommunicationType.UDP:
                    communicationsHelper.Remote1_Nickname = mSimulatorSettings.UDP_Remote_Nickname;
                    break;

                default:
                    break;
            }

            // Auto-response lines are assigned on every call, whatever the communication type or
            // CompileScripts.
            mMessageHandler.AutoResponseLines = mSimulatorSettings.Autoresponses;

            if (CompileScripts == true)
            {
                // The script is compiled under the name "SimulatorScripting". If compilation
                // fails, mCompiledScript and the message handler's script are not touched, so the
                // last good assembly keeps running.
                ChromeForm.CompilerResult results = CompileScript(mSimulatorSettings.ScriptingCode.ScriptCode, "SimulatorScripting");

                if (results.CompilerResults.Errors.HasErrors)
                {
                    Common.Utilities.WriteToOutputWindow("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                    Common.Utilities.WriteToOutputWindow("!!! Script Code Has Errors Fix Before Continuing !!!");
                    Common.Utilities.WriteToOutputWindow("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");

                    // Each error adds its line, error number and text, followed by two newlines,
                    // to a single block written between banner lines.
                    string errors = "";

                    foreach (var error in mCompilerResults.Errors)
                    {
                        errors = errors + "Line number " + ((CompilerError)error).Line +
                        ", Error Number: " + ((CompilerError)error).ErrorNumber +
                        ", '" + ((CompilerError)error).ErrorText + ";" +
                        Environment.NewLine + Environment.NewLine;
                    }
                    Common.Utilities.WriteToOutputWindow(errors);
                    Common.Utilities.WriteToOutputWindow("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                    Common.Utilities.WriteToOutputWindow("!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
                }
                else
                {
                    // The form keeps its own reference because DataPacketRecevied calls
                    // PacketReceived on it directly in Script receive mode. The message handler
                    // gets the same assembly for its own script hooks.
                    mCompiledScript = results.CompiledAssembly;
                    mMessageHandler.CompiledScript = mCompiledScript;
                }
            }
            // The send box's device commands are refreshed on every call. The dockable commands
            // window gets them only while it exists and is not disposed.
            addDeviceCommandsToSendBox();

            if(mDeviceCommandsToolDockableWindow != null && !mDeviceCommandsToolDockableWindow.IsDisposed)
            {
                mDeviceCommandsToolDockableWindow.Commands = mSimulatorSettings.Device_Commands;
            }
            
        }

        #endregion

        #region Message Events

        /// <summary>
        /// Handles connection events raised by either communications handler. The controls are
        /// changed through ThreadHelpers with this form passed in, and the event's Message is
        /// logged under a SYSTEM header.
        /// </summary>
        private void ConnectionEvents(object sender, ConnectionArgs connectionArgs)
        {
            switch (connectionArgs.connectionEventTypes)
            {
                case ConnectionEventTypes.Opened:

                    mCommunicationsDockableWindow.AppendTextToLog(GenerateMessageHeader("SYSTEM", DateTime.Now) + connectionArgs.Message + Environment.NewLine);

                    // In Serial_Sniffer and LAN_Sniffer modes, the send and sequence
                    // controls are left as they were.
                    if ((mSimulatorSettings.Communication_Type != Common.CommunicationType.Serial_Sniffer) &&
                       (mSimulatorSettings.Communication_Type != Common.CommunicationType.LAN_Sniffer))
                    {
                        // The Send and Repeat buttons come on only in modes that can transmit. The
                        // Error/Closed and ConnectionTimeout cases turn them off again.
                        ThreadHelpers.EnableControl(this, mCommunicationsDockableWindow.SendButton, true);
                        ThreadHelpers.EnableControl(this, mCommunicationsDockableWindow.RepeatButton, true);

                        // Play on and Stop off means a sequence can be started but none is running
                        // yet.
                        ThreadHelpers.EnableToolStripItem(this, mSequenceBuilderDockableWindow.PlayButton, true);
                        ThreadHelpers.EnableToolStripItem(this, mSequenceBuilderDockableWindow.StopButton, false);
                    }

                    // For CAN, handler 1's device channel numbers set the capabilities and the
                    // three CAN repeat timers start. This method never stops those timers.
                    if (mSimulatorSettings.Communication_Type == Common.CommunicationType.CAN)
                    {
                        ApplyCanCapabilities(mCommunicationsHandler1.CanDevice.Channels.Select(c => c.Number).ToArray());

                        mCAN_GUI_RepeatTimer.Start();
                        mCANTransmit_RepeatTimer.Start();
                        mCAN_DATA_RepeatTimer.Start();
                    }

                    // Both sides of & are always evaluated, so sender must be a
                    // CommunicationsHandler on every ConnectionMade, not only in TCP_MITM. In
                    // TCP_MITM, Device1 connecting opens handler 2, so the two sides come up one
                    // after the other.
                    if ((mSimulatorSettings.Communication_Type == Common.CommunicationType.TCP_MITM)
                         & ((CommunicationsHandler)sender).DeviceID == CommunicationsHandler.MessageSource.Device1)
                    {
                        mCommunicationsHandler2.OpenCommunications();
                    }

                    if ((mSimulatorSettings.Communication_Type == Common.CommunicationType.TCP_MITM)
                        & ((CommunicationsHandler)sender).DeviceID == CommunicationsHandler.MessageSource.Device2)
                    {
                        mCommunicationsDockableWindow.AppendTextToLog(
                           GenerateMessageHeader("SYSTEM", DateTime.Now) + "TCP man in the middle fully established!"
                           + Environment.NewLine);
                    }

                    // While connected, Open/Connect, New File and Open are disabled and only
                    // Close/Disconnect is enabled. The Error/Closed case reverses all four.
                    ThreadHelpers.EnableToolStripItem(this, toolStripButtonOpenConnect, false);
                    ThreadHelpers.EnableToolStripItem(this, toolStripButton_NewFile, false);
                    ThreadHelpers.EnableToolStripItem(this, toolStripButton_Open, false);

                    ThreadHelpers.EnableToolStripItem(this, toolStripButtonCloseDisconnect, true);

                    // Called with true here and in Listening, and with false in Error/Closed and
                    // ConnectionTimeout.
                    SetConnectDisconnectReadonlys(true);

                    // The user script's connection event runs last, after the controls already
                    // show the open state.
                    ConnectionMadeCallScriptEvent();

                    break;
                // Error and Closed share the same teardown, so an error on either handler takes
                // down the UI state for the whole session.
                case ConnectionEventTypes.Error:
                case ConnectionEventTypes.Closed:

                    mCommunicationsDockableWindow.AppendTextToLog(GenerateMessageHeader("SYSTEM", DateTime.Now) + connectionArgs.Message + Environment.NewLine);

                    ThreadHelpers.EnableControl(this, mCommunicationsDockableWindow.SendButton, false);
                    ThreadHelpers.EnableControl(this, mCommunicationsDockableWindow.RepeatButton, false);

                    ThreadHelpers.EnableToolStripItem(this, toolStripButtonOpenConnect, true);
                    ThreadHelpers.EnableToolStripItem(this, toolStripButton_NewFile, true);
                    ThreadHelpers.EnableToolStripItem(this, toolStripButton_Open, true);

                    ThreadHelpers.EnableToolStripItem(this, toolStripButtonCloseDisconnect, false);

                    ThreadHelpers.EnableToolStripItem(this, mSequenceBuilderDockableWindow.PlayButton, false);
                    ThreadHelpers.EnableToolStripItem(this, mSequenceBuilderDockableWindow.StopButton, false);

                    SetConnectDisconnectReadonlys(false);

                    DisonnectionMadeCallScriptEvent();

                    // Removing a delegate built from the same instance method removes the earlier
                    // subscription. Both handlers are unhooked whichever one raised the event, so
                    // later events from either handler no longer reach this form.
                    mCommunicationsHandler1.MessageReceived -= new CommunicationsHandler.MessageReceviedEventHandler(MessagePacketReceived);
                    mCommunicationsHandler1.ConnectionEvents -= new CommunicationsHandler.ConnectionEventHandler(ConnectionEvents);
                    mCommunicationsHandler1.BufferHasDataTimeout -= new CommunicationsHandler.BinaryBufferHasDataTimeoutEventHandler(BufferHasDataTimeout);
                    mCommunicationsHandler1.PacketRecevied -= new CommunicationsHandler.DataReceviedEventHandler(DataPacketRecevied);

                    mCommunicationsHandler2.MessageReceived -= new CommunicationsHandler.MessageReceviedEventHandler(MessagePacketReceived);
                    mCommunicationsHandler2.ConnectionEvents -= new CommunicationsHandler.ConnectionEventHandler(ConnectionEvents);
                    mCommunicationsHandler2.BufferHasDataTimeout -= new CommunicationsHandler.BinaryBufferHasDataTimeoutEventHandler(BufferHasDataTimeout);
                    mCommunicationsHandler2.PacketRecevied -= new CommunicationsHandler.DataReceviedEventHandler(DataPacketRecevied);

                    break;

                case ConnectionEventTypes.ForcedClosed:

                    mCommunicationsDockableWindow.AppendTextToLog(GenerateMessageHeader("SYSTEM", DateTime.Now) + connectionArgs.Message + Environment.NewLine);

                    // Invoke runs CloseAllCommunications on the UI thread and waits for it to
                    // finish. The Close/Disconnect Enabled checks below therefore see the state it
                    // left behind.
                    this.Invoke((System.Windows.Forms.MethodInvoker)delegate {
                        CloseAllCommunications();
                    });


                    // For error code 10048 the listening restart is skipped. Otherwise TCP_Listen
                    // and TCP_MITM restart listening after a delay, but only while the
                    // Close/Disconnect button is disabled.
                    if (connectionArgs.errorCode != (int)SocketError.AddressAlreadyInUse)
                    {
                        // The two blocks differ only in the mode tested. At most one of them
                        // starts mRestartListeningDelay for any event.
                        if (mSimulatorSettings.Communication_Type == Common.CommunicationType.TCP_Listen)
                        {
                            if (toolStripButtonCloseDisconnect.Enabled == false)
                            {
                                mRestartListeningDelay.Start();
                            }
                        }
                    }

                    if (connectionArgs.errorCode != (int)SocketError.AddressAlreadyInUse)
                    {
                        if (mSimulatorSettings.Communication_Type == Common.CommunicationType.TCP_MITM)
                        {
                            if (toolStripButtonCloseDisconnect.Enabled == false)
                            {
                                mRestartListeningDelay.Start();
                            }
                        }
                    }
                    break;

                // Listening only swaps the connect and disconnect buttons. Send, Repeat and the
                // sequence controls stay as they were.
                case ConnectionEventTypes.Listening:

                    mCommunicationsDockableWindow.AppendTextToLog(GenerateMessageHeader("SYSTEM", DateTime.Now) + connectionArgs.Message + Environment.NewLine);

                    ThreadHelpers.EnableToolStripItem(this, toolStripButtonOpenConnect, false);
                    ThreadHelpers.EnableToolStripItem(this, toolStripButtonCloseDisconnect, true);

                    SetConnectDisconnectReadonlys(true);

                    break;

                // ConnectionTimeout closes first and then logs. Unlike Error/Closed, it leaves New
                // File, Open and the event subscriptions alone and runs no script event.
                case ConnectionEventTypes.ConnectionTimeout:

                    CloseAllCommunications();

                    mCommunicationsDockableWindow.AppendTextToLog(GenerateMessageHeader("SYSTEM", DateTime.Now) + connectionArgs.Message + Environment.NewLine);

                    ThreadHelpers.EnableControl(this, mCommunicationsDockableWindow.SendButton, false);
                    ThreadHelpers.EnableControl(this, mCommunicationsDockableWindow.RepeatButton, false);

                    ThreadHelpers.EnableToolStripItem(this, toolStripButtonOpenConnect, true);

                    ThreadHelpers.EnableToolStripItem(this, toolStripButtonCloseDisconnect, false);

                    ThreadHelpers.EnableToolStripItem(this, mSequenceBuilderDockableWindow.PlayButton, false);
                    ThreadHelpers.EnableToolStripItem(this, mSequenceBuilderDockableWindow.StopButton, false);

                    SetConnectDisconnectReadonlys(false);

                    break;
            }
        }

        /// <summary>
        /// Turns a packet's bytes into display text. TreatAsPureAscii skips the configured
        /// converter and the whitespace handling. An unknown converter leaves the text empty, and a
        /// null result from the script converter becomes "", so callers can always concatenate the
        /// header.
        /// </summary>
        private string OutputWindowBytesToStringConverter(MessagePacket messagePacket)
        {
            string messageText = "";
            if (messagePacket.TreatAsPureAscii == false)
            {
                switch (mSimulatorSettings.Message_Window_Converter)
                {
                    case MessageWindowConverter.Ascii:

                        messageText = Common.Utilities.ByteArrayToString(messagePacket.Data);

                        // With Show_Whitespace on, whitespace is shown as bracket notation in
                        // Bracket_DataType. With it off, leading and trailing whitespace such as
                        // line terminators is trimmed away.
                        if (mSimulatorSettings.Show_Whitespace)
                        {
                            messageText = Common.Utilities.ReplaceWhitespaceWithBracketsInString(messageText, mSimulatorSettings.Bracket_DataType);
                        }
                        else
                        {
                            messageText = messageText.Trim();
                        }

                        break;

                    case MessageWindowConverter.Hex:

                        messageText = Common.Utilities.ByteArrayToHexString(messagePacket.Data);

                        break;

                    case MessageWindowConverter.Script:

                        messageText = MessageWindowConverterViaScript(messagePacket.Data);

                        break;

                    default:
                        break;
                }
            }
            else
            {
                messageText = Common.Utilities.ByteArrayToString(messagePacket.Data);
            }

            if (messageText == null)
            {
                messageText = "";
            }

            return messageText;
        }

        /// <summary>
        /// The steps run in a fixed order. The user script may replace the packet, and a packet
        /// without a DataPacket is dropped before anything else looks at it. Filtering comes before
        /// printing and auto-response, which both skip packets marked as filtered. The sequence
        /// handler still receives filtered packets.
        /// </summary>
        private void MessagePacketReceived(object sender, MessagePacket messagePacket)
        {
            messagePacket = RunMessagedJustReceivedUserScript(messagePacket);
            if (messagePacket.DataPacket == null)
            {
                return;
            }

            // sender may be a communications handler, or this form when DataPacketRecevied passes
            // on a script-assembled packet.
            CommunicationsHandler.MessageSource from = DetermineMessageSource(sender, messagePacket);

            messagePacket = mFilterHandlerSystem.Filter(messagePacket, mSimulatorSettings.Bracket_DataType, from, mSimulatorSettings.FilterSystemEnabled);

            PrintMessagePacketToOutputWindow(messagePacket, from);

            mSequenceHandler.ReceivedMessage(messagePacket, mSimulatorSettings.Bracket_DataType, from);
            
            AutoRespondIfEnabled(messagePacket);
        }

        /// <summary>
        /// Handles raw data from a handler, so sender must be a CommunicationsHandler or the cast
        /// throws. The mode checks below are independent ifs, so one packet can be both assembled
        /// by script and forwarded in a MITM mode.
        /// </summary>
        private void DataPacketRecevied(object sender, DataPacket packet)
        {
            CommunicationsHandler commsHelper = ((CommunicationsHandler)sender);

            if (mSimulatorSettings.Receive_End_Mode == ReceiveTermMode.Script)
            {
                // PacketReceived is looked up by reflection on the compiled script and given the
                // raw packet. A non-null MessagePacket goes into the normal receive path with this
                // form as sender, and null passes nothing on.
                object[] paramters = new object[] { packet };

                var assembledPacket = (MessagePacket)mCompiledScript.GetType().GetMethod("PacketReceived").Invoke(mCompiledScript, paramters);

                if (assembledPacket != null)
                {
                    MessagePacketReceived(this, assembledPacket);
                }
            }

            // In Timeout mode, a change of talking side flushes the other side's buffer as a
            // message. Starting with the flag false, Device1 data flushes handler 2 and sets the
            // flag true. More Device1 data then does nothing, and Device2 data flushes handler 1
            // and sets the flag false.
            if (mSimulatorSettings.Receive_End_Mode == ReceiveTermMode.Timeout)
            {
                if ((commsHelper.DeviceID == CommunicationsHandler.MessageSource.Device1) & (mLastStartOfCommunicationWasDevice1 == false))
                {
                    mCommunicationsHandler2.SendCurrentBufferDataAsMessage();

                    mLastStartOfCommunicationWasDevice1 = true;
                }

                if ((commsHelper.DeviceID == CommunicationsHandler.MessageSource.Device2) & (mLastStartOfCommunicationWasDevice1 == true))
                {
                    mCommunicationsHandler1.SendCurrentBufferDataAsMessage();

                    mLastStartOfCommunicationWasDevice1 = false;
                }
            }

            // In TCP_MITM, Device1 data is forwarded only once handler 2 is open, and Device2 data
            // only while handler 1 is open. Only the Device1-to-Device2 direction resets the
            // heartbeat timer.
            if ((mSimulatorSettings.Communication_Type == Common.CommunicationType.TCP_MITM)
             & (mCommunicationsHandler1.PortsAlreadyOpen))
            {
                if ((commsHelper.DeviceID == CommunicationsHandler.MessageSource.Device1) &
                   (mCommunicationsHandler2.PortsAlreadyOpen))
                {
                    // The heartbeat timer is reset before the bytes go out to Device2.
                    ResetHeartbeatTimer();
                    mCommunicationsHandler2.SendData(packet.Data);
                }

                if ((commsHelper.DeviceID == CommunicationsHandler.MessageSource.Device2))
                {
                    mCommunicationsHandler1.SendData(packet.Data);
                }
            }

            // Serial_MITM forwards in either direction only while both handlers are open.
            if ((mSimulatorSettings.Communication_Type == Common.CommunicationType.Serial_MITM)
              & (mCommunicationsHandler1.PortsAlreadyOpen)
              & (mCommunicationsHandler2.PortsAlreadyOpen))
            {
                // Bytes are forwarded exactly as received. Terminators and scripts are not applied
                // on this path.
                if ((commsHelper.DeviceID == CommunicationsHandler.MessageSource.Device1))
                {
                    ResetHeartbeatTimer();
                    mCommunicationsHandler2.SendData(packet.Data);
                }

                if ((commsHelper.DeviceID == CommunicationsHandler.MessageSource.Device2))
                {
                    mCommunicationsHandler1.SendData(packet.Data);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Writes one packet to the log file and the window. Packets marked as filtered are
        /// skipped, and so are synchronous responses while Heartbeat_Show_Messages is off.
        /// </summary>
        private void PrintMessagePacketToOutputWindow(MessagePacket messagePacket, CommunicationsHandler.MessageSource messageSource)
        {
            if (messagePacket.MarkAsFiltered == true) return;
            if (mSimulatorSettings.Heartbeat_Show_Messages == false & messagePacket.SynchronousResponse == true) return;

            string messageText = "";
            string messageHeader = "";

            messageText = OutputWindowBytesToStringConverter(messagePacket);

            messageHeader = GenerateMessageHeader(messagePacket.DataPacket.DeviceNickname, messagePacket.TimeStamp);

            // In UDP mode, optional sender, adapter and destination parts go into the header. A
            // null address prints as "unknown".
            if (mSimulatorSettings.Communication_Type == Common.CommunicationType.UDP)
            {
                List<string> headerParts = new List<string>();

                // Only packets from Remote count as received. Sender and adapter IPs are printed
                // only for them.
                bool isReceived = messageSource == CommunicationsHandler.MessageSource.Remote;

                if (messageSource == CommunicationsHandler.MessageSource.Remote && mSimulatorSettings.UDP_PrintSenderIP)
                {
                    headerParts.Add("Sender=" + (messagePacket.DataPacket.SourceIP == null ? "unknown" : messagePacket.DataPacket.SourceIP.ToString()));
                }

                if (isReceived && mSimulatorSettings.UDP_PrintLocalAdapterIP)
                {
                    headerParts.Add("Adapter=" + (messagePacket.DataPacket.LocalAdapterIP == null ? "unknown" : messagePacket.DataPacket.LocalAdapterIP.ToString()));
                }

                // In UDP, a packet with source Remote was received and takes its
                // destination from the packet. Any other source takes it from handler 1's remote
                // endpoint, or shows "unknown" when no endpoint is set.
                IPAddress destinationAddress = isReceived
                    ? messagePacket.DataPacket.DestinationIP
                    : mCommunicationsHandler1.UDP_RemoteEndPoint == null ? null : mCommunicationsHandler1.UDP_RemoteEndPoint.Address;

                if (mSimulatorSettings.UDP_PrintDestinationIP)
                {
                    headerParts.Add("Destination=" + (destinationAddress == null ? "unknown" : destinationAddress.ToString()));
                }

                if (headerParts.Count > 0)
                {
                    messageHeader = messageHeader.Replace(" :> ", "").Trim() + " [" + string.Join("; ", headerParts.ToArray()) + "] :> ";
                }
            }

            messageText = messageHeader + messageText;

            // The file and the window get the same trimmed line, and only the window line gets a
            // newline added.
            WriteToFile(messageText.Trim());

            mCommunicationsDockableWindow.AppendTextToLog(messageText.Trim() + Environment.NewLine);

            // The blank-line check runs only for packets that were actually printed, since the
            // early returns above skip it.
            DetermineIfPostMesseageLineShouldBeAddedToLog(messagePacket, messageSource);
        }

        /// <summary>
        /// Adds a line typed by the user under a USER header, to both the file and the window.
        /// Nothing is written if the dialog is cancelled. An empty entry confirmed with OK still
        /// writes a header-only line.
        /// </summary>
        public void AddUserMessageToLog()
        {
            string userText = "";

            if (Dialogs.InputBox("Message Log", "Add text to log:", ref userText) == DialogResult.OK)
            {
                string logLine = GenerateMessageHeader("USER", DateTime.Now) + userText;

                WriteToFile(logLine.Trim());
                mCommunicationsDockableWindow.AppendTextToLog(logLine.Trim() + Environment.NewLine);
            }
        }

        private MessagePacket RunMessagedJustReceivedUserScript(MessagePacket receivedMessagePacket)
        {
            // The message handler's received-message script may return a different packet than it
            // was given, so its result replaces the parameter.
            receivedMessagePacket = mMessageHandler.MessageReceivedScript(receivedMessagePacket);

            // A missing DataPacket is only logged here. The packet is still returned, and the
            // caller drops it.
            if(receivedMessagePacket.DataPacket == null)
            {
                mCommunicationsDockableWindow.AppendTextToLog("ERROR - rawDataPacket is NULL, check user script" + Environment.NewLine);
            }

            return receivedMessagePacket;
        }

        /// <summary>
        /// Auto-responses are sent only for unfiltered packets, with Auto_Respond on, and never in
        /// LAN_Sniffer or Serial_Sniffer mode.
        /// </summary>
        private void AutoRespondIfEnabled(MessagePacket receivedMessagePacket)
        {
            // The pipeline runs in this order: strip handler 1's receive terminators, match the
            // auto-responses, run the post-response script, replace tokens, append send
            // terminators, run the sending script, send. A null or empty result after the
            // post-response script sends nothing and logs nothing.
            if (receivedMessagePacket.MarkAsFiltered == false)
            {
                if (mSimulatorSettings.Auto_Respond == true)
                {
                    if ((mSimulatorSettings.Communication_Type != Common.CommunicationType.LAN_Sniffer) && (mSimulatorSettings.Communication_Type != Common.CommunicationType.Serial_Sniffer))
                    {
                        byte[] autoResponseBytes = null;

                        autoResponseBytes = mMessageHandler.CheckForAutoResponse(mCommunicationsHandler1.RemoveReceivingTerminators(receivedMessagePacket.Data),
                                                        receivedMessagePacket, mSimulatorSettings.Bracket_DataType, mSimulatorSettings.Send_Box_Converter);

                        autoResponseBytes = mMessageHandler.PostAutoResponseHandlerViaScript(autoResponseBytes);

                        if ((autoResponseBytes != null) && (autoResponseBytes.Length != 0))
                        {
                            // Tokens are replaced on a string made with mStandardStringEncoder and
                            // then encoded back. Because this happens before terminators are
                            // appended, the terminators are never changed by token replacement.
                            autoResponseBytes = mStandardStringEncoder.GetBytes(mMessageHandler.ReplaceAllTokensInString(mStandardStringEncoder.GetString(autoResponseBytes), mSimulatorSettings.Bracket_DataType));

                            autoResponseBytes = mCommunicationsHandler1.AppendSendingTerminators(autoResponseBytes);

                            // The sending script sees the final bytes, terminators included.
                            autoResponseBytes = mMessageHandler.SendingBytesManipulationScript(autoResponseBytes);

                            string tempString = "";

                            tempString = GenerateMessageHeader(mSimulatorSettings.Local_Nickname);

                            ResetHeartbeatTimer();

                            // The log packet is built from the bytes SendData returns, not from
                            // the bytes passed in. A null return is reported as an error instead
                            // of being logged.
                            autoResponseBytes = mCommunicationsHandler1.SendData(autoResponseBytes);

                            if (autoResponseBytes != null)
                            {
                                MessagePacket autoResponsePacket = new MessagePacket() { Data = autoResponseBytes, TimeStamp = DateTime.Now, DataPacket = new DataPacket { DeviceNickname = mSimulatorSettings.Local_Nickname, TimeStamp = DateTime.Now } };

                                // The sent response goes through the filters as Local, so it can
                                // be hidden by a filter like any outgoing message.
                                autoResponsePacket = mFilterHandlerSystem.Filter(autoResponsePacket, mSimulatorSettings.Bracket_DataType, CommunicationsHandler.MessageSource.Local, mSimulatorSettings.FilterSystemEnabled);

                                PrintMessagePacketToOutputWindow(autoResponsePacket, CommunicationsHandler.MessageSource.Local);
                            }
                            else
                            {
                                mCommunicationsDockableWindow.AppendTextToLog("Error Auto Response Was NULL" + Environment.NewLine);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first chain adds at most one blank line: Local, Remote, or All for every message.
        /// The Device1 and Device2 checks are separate.
        /// </summary>
        private void DetermineIfPostMesseageLineShouldBeAddedToLog(MessagePacket receivedMessagePacket, CommunicationsHandler.MessageSource messageSource)
        {
            // Blank lines are appended to the window only, never to the log file. For example,
            // with BlankLineAfter set to Remote, a Local message gets no blank line and a Remote
            // one gets one.
            if ((messageSource == CommunicationsHandler.MessageSource.Local) & (mSimulatorSettings.BlankLineAfter == CRPoints.Local))
            {
                mCommunicationsDockableWindow.AppendTextToLog(Environment.NewLine);
            }
            else if ((messageSource == CommunicationsHandler.MessageSource.Remote) & (mSimulatorSettings.BlankLineAfter == CRPoints.Remote))
            {
                mCommunicationsDockableWindow.AppendTextToLog(Environment.NewLine);
            }
            else if (mSimulatorSettings.BlankLineAfter == CRPoints.All)
            {
                mCommunicationsDockableWindow.AppendTextToLog(Environment.NewLine);
            }

            // Device1 gets a blank line when the packet's nickname matches either the serial
            // remote nickname or Device1_Nickname. This applies only in the two sniffer modes and
            // the two MITM modes, where two remote sides appear in one log.
            if (mSimulatorSettings.BlankLineAfter == CRPoints.Device1)
            {
                if ((mSimulatorSettings.Serial_Remote_Nickname == receivedMessagePacket.DataPacket.DeviceNickname) ||
                   (mSimulatorSettings.Device1_Nickname == receivedMessagePacket.DataPacket.DeviceNickname))
                {
                    if ((mSimulatorSettings.Communication_Type == Common.CommunicationType.Serial_Sniffer) ||
                       (mSimulatorSettings.Communication_Type == Common.CommunicationType.TCP_MITM) ||
                       (mSimulatorSettings.Communication_Type == Common.CommunicationType.LAN_Sniffer) ||
                       (mSimulatorSettings.Communication_Type == Common.CommunicationType.Serial_MITM))
                    {
                        mCommunicationsDockableWindow.AppendTextToLog(Environment.NewLine);
                    }
                }
            }

            // Same rule for the second device, matched against the second serial nickname or
            // Device2_Nickname.
            if (mSimulatorSettings.BlankLineAfter == CRPoints.Deivce2)
            {
                if ((mSimulatorSettings.Serial2_Remote_Nickname == receivedMessagePacket.DataPacket.DeviceNickname) ||
                   (mSimulatorSettings.Device2_Nickname == receivedMessagePacket.DataPacket.DeviceNickname))
                {
                    if ((mSimulatorSettings.Communication_Type == Common.CommunicationType.Serial_Sniffer) ||
                       (mSimulatorSettings.Communication_Type == Common.CommunicationType.TCP_MITM) ||
                       (mSimulatorSettings.Communication_Type == Common.CommunicationType.LAN_Sniffer) ||
                       (mSimulatorSettings.Communication_Type == Common.CommunicationType.Serial_MITM))
                    {
                        mCommunicationsDockableWindow.AppendTextToLog(Environment.NewLine);
                    }
                }
            }
        }

        #endregion
    }
}
