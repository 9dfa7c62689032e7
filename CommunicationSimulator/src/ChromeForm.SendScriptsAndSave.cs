/*
 * Handles outgoing traffic, the settings grid, user scripts and simulator files for the main form.
 * DetermineMessageSource classifies each received packet and records it in the message tracer as
 * the current command or response. CommunicationsFormSend works the other way for typed text: it
 * turns the text into bytes, sends them on one of the two communications handlers and echoes a
 * filtered copy locally. The settings grid is reshaped for each communication type by hiding every
 * property and then exposing whole categories, and connection state switches read-only flags on
 * the link settings. Script source is compiled into an instance kept in mCompiledScript, and its
 * optional methods are found and invoked by name with failures caught. Save and Open first collect
 * sequences, tracer entries, the CAN bus and script text into the settings object, then write it
 * to or read it from XML .Simulator files.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using Common_DataTypes;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using Common;
using SequenceHandlerSystem;
using FilterHandlerSystem;
using ScriptingHandlerSystem;
using CommunicationsHandlerSystem;
using Common_UI;
using WeifenLuo.WinFormsUI.Docking;
using System.ComponentModel;
using Application = System.Windows.Forms.Application;
using MessageHandlerSystem;

namespace CommunicationSimulator
{
    public partial class ChromeForm : Form
    {
        /// <summary>
        /// Classifies a received packet and files it in the message tracer. In the single-link
        /// modes (UDP, both TCP modes, Serial) the peer is always Remote and the packet becomes the
        /// current response. Serial_Sniffer takes the source from the sending handler's DeviceID.
        /// In the sniffer modes Device1 traffic is filed as the current command and other traffic
        /// as the current response. The Serial_Sniffer and MITM branches cast sender, so sender
        /// must be a CommunicationsHandler in those modes.
        /// </summary>
        CommunicationsHandler.MessageSource DetermineMessageSource(object sender, MessagePacket receivedMessagePacket)
        {
            CommunicationsHandler.MessageSource messageSource;

            switch (mSimulatorSettings.Communication_Type)
            {
                case CommunicationType.UDP:
                    messageSource = CommunicationsHandler.MessageSource.Remote;
                    mMessageTracerDockableWindow.CommandAndResponsesHandler.CurrentResponse = receivedMessagePacket;
                    break;
                case CommunicationType.Serial_Sniffer:
                    messageSource = ((CommunicationsHandler)sender).DeviceID;
                    if (messageSource == CommunicationsHandler.MessageSource.Device1)
                    {
                        mMessageTracerDockableWindow.CommandAndResponsesHandler.CurrentCommand = receivedMessagePacket;
                    }
                    else
                    {
                        mMessageTracerDockableWindow.CommandAndResponsesHandler.CurrentResponse = receivedMessagePacket;
                    }
                    break;
                case CommunicationType.TCP_Listen:
                    messageSource = CommunicationsHandler.MessageSource.Remote;
                    mMessageTracerDockableWindow.CommandAndResponsesHandler.CurrentResponse = receivedMessagePacket;
                    break;
                case CommunicationType.TCP_Connect:
                    messageSource = CommunicationsHandler.MessageSource.Remote;
                    mMessageTracerDockableWindow.CommandAndResponsesHandler.CurrentResponse = receivedMessagePacket;
                    break;
                case CommunicationType.LAN_Sniffer:
                    // This is an exact text comparison of the packet's source address with
                    // Device1_IP. Any packet whose address text differs is treated as Device2.
                    if (receivedMessagePacket.DataPacket.SourceIP.ToString() == mSimulatorSettings.Device1_IP)
                    {
                        messageSource = CommunicationsHandler.MessageSource.Device1;
                    }
                    else
                    {
                        messageSource = CommunicationsHandler.MessageSource.Device2;
                    }
                    if (messageSource == CommunicationsHandler.MessageSource.Device1)
                    {
                        mMessageTracerDockableWindow.CommandAndResponsesHandler.CurrentCommand = receivedMessagePacket;
                    }
                    else
                    {
                        mMessageTracerDockableWindow.CommandAndResponsesHandler.CurrentResponse = receivedMessagePacket;
                    }
                    break;
                // Both MITM modes return Device1 whichever side sent the packet. Only the tracer
                // slot depends on the sending handler's DeviceID: Device1 traffic is a command and
                // anything else is a response.
                case CommunicationType.Serial_MITM:
                    messageSource = CommunicationsHandler.MessageSource.Device1;
                    if (((CommunicationsHandler)sender).DeviceID == CommunicationsHandler.MessageSource.Device1)
                    {
                        mMessageTracerDockableWindow.CommandAndResponsesHandler.CurrentCommand = receivedMessagePacket;
                    }
                    else
                    {
                        mMessageTracerDockableWindow.CommandAndResponsesHandler.CurrentResponse = receivedMessagePacket;
                    }
                    break;
                case CommunicationType.TCP_MITM:
                    messageSource = CommunicationsHandler.MessageSource.Device1;
                    if (((CommunicationsHandler)sender).DeviceID == CommunicationsHandler.MessageSource.Device1)
                    {
                        mMessageTracerDockableWindow.CommandAndResponsesHandler.CurrentCommand = receivedMessagePacket;
                    }
                    else
                    {
                        mMessageTracerDockableWindow.CommandAndResponsesHandler.CurrentResponse = receivedMessagePacket;
                    }
                    break;
                case CommunicationType.Serial:
                    messageSource = CommunicationsHandler.MessageSource.Remote;
                    mMessageTracerDockableWindow.CommandAndResponsesHandler.CurrentResponse = receivedMessagePacket;
                    break;
                // Any other type, including CAN and EtherCAT_Sniffer, yields Device1 and leaves
                // the tracer untouched.
                default:
                    messageSource = CommunicationsHandler.MessageSource.Device1;
                    break;
            }

            return messageSource;
        }

        /// <summary>
        /// Walks up from the grid's current selection to the root item, then scans each category's
        /// direct child properties for a label containing GridItemLabel as a case-sensitive
        /// substring. The break leaves only the inner loop, so later categories are still scanned
        /// and the last match across categories is the one left selected. Requires a grid item to
        /// be selected on entry.
        /// </summary>
        void SelectGridItem(string GridItemLabel)
        {
            GridItem RootGridItem;

            RootGridItem = mSimulatorSettingsPropertyGrid.SelectedGridItem;
            while (RootGridItem.Parent != null)
            {
                RootGridItem = RootGridItem.Parent;
            }

            foreach (GridItem categoryItem in RootGridItem.GridItems)
            {
                foreach (GridItem propertyItem in categoryItem.GridItems)
                {
                    if (propertyItem.Label.Contains(GridItemLabel))
                    {
                        mSimulatorSettingsPropertyGrid.SelectedGridItem = propertyItem;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the prefix printed before a message, stamped with the current time. Parts are
        /// appended in the order date, time, nickname; the date and time each carry a trailing
        /// space. Unless the trimmed result is empty, " :&gt; " is added. Example: with only
        /// Timestamp_Messages and Show_Nicknames on and nickname Dev, the result is "HH:mm:ss.fff
        /// Dev :&gt; ". With every flag off, or only nicknames on and an empty nickname, the result
        /// is an empty string and no separator.
        /// </summary>
        string GenerateMessageHeader(string Nickname)
        {
            string HeaderTag = "";
            DateTime dt = DateTime.Now;

            if (mSimulatorSettings.Show_Date == true)
                HeaderTag += dt.ToString("yyyy-MM-dd") + " ";

            if (mSimulatorSettings.Timestamp_Messages == true)
                HeaderTag += dt.ToString("HH:mm:ss.fff") + " ";

            if (mSimulatorSettings.Show_Nicknames == true)
                HeaderTag += Nickname;

            // Trim drops the trailing space left when the nickname part is off, so a time-only
            // header reads "HH:mm:ss.fff :> " with a single space before the marker.
            if (HeaderTag.Trim().Length == 0)
                return HeaderTag.Trim();
            else
                return HeaderTag.Trim() + " :> ";


        }

        /// <summary>
        /// Same layout as the one-argument overload, but it formats the supplied TimeStamp instead
        /// of DateTime.Now.
        /// </summary>
        string GenerateMessageHeader(string Nickname, DateTime TimeStamp)
        {
            string HeaderTag = "";

            if (mSimulatorSettings.Show_Date == true)
                HeaderTag += TimeStamp.ToString("yyyy-MM-dd") + " ";

            if (mSimulatorSettings.Timestamp_Messages == true)
                HeaderTag += TimeStamp.ToString("HH:mm:ss.fff") + " ";

            if (mSimulatorSettings.Show_Nicknames == true)
                HeaderTag += Nickname;

            if (HeaderTag.Trim().Length == 0)
                return HeaderTag.Trim();
            else
                return HeaderTag.Trim() + " :> ";

        }

        /// <summary>
        /// Same layout again, with the address added after the nickname as " (address)". The
        /// address appears only when Show_Nicknames is on. A null address adds nothing, which gives
        /// the same output as the two-argument overload.
        /// </summary>
        string GenerateMessageHeader(string Nickname, DateTime TimeStamp, IPAddress ipAddress)
        {
            string HeaderTag = "";
            string IPString;

            if (mSimulatorSettings.Show_Date == true)
                HeaderTag += TimeStamp.ToString("yyyy-MM-dd") + " ";

            if (mSimulatorSettings.Timestamp_Messages == true)
                HeaderTag += TimeStamp.ToString("HH:mm:ss.fff") + " ";

            if (mSimulatorSettings.Show_Nicknames == true)
            {
                if (ipAddress == null)
                {
                    IPString = "";
                }
                else
                {
                    IPString = " (" + ipAddress.ToString() + ")";
                }
                HeaderTag += Nickname + IPString;
            }

            if (HeaderTag.Trim().Length == 0)
                return HeaderTag.Trim();
            else
                return HeaderTag.Trim() + " :> ";
        }

        private void toolStripButtonCloseDisconnect_Click(object sender, EventArgs e)
        {
            CloseAllCommunications();
        }

        /// <summary>
        /// Stops every repeat timer before closing, so none of them can fire a send while the
        /// handlers are being shut down. It then stops packet capture, closes both handlers and
        /// detaches this form's methods from all four events of each handler.
        /// </summary>
        void CloseAllCommunications()
        {
            StopRepeat();

            mCAN_GUI_RepeatTimer.Stop();

            mCANTransmit_RepeatTimer.Stop();
            mCAN_DATA_RepeatTimer.Stop();   

            // Capture is stopped only in the two pcap-based sniffer modes, both through handler 1
            // and mPcapDevice. Any exception here is swallowed, so closing and unsubscribing below
            // still run.
            try
            {
                if (mSimulatorSettings.Communication_Type == CommunicationType.LAN_Sniffer)
                {
                    mCommunicationsHandler1.PCAP_StopCapturing(mPcapDevice);
                }
                else if (mSimulatorSettings.Communication_Type == CommunicationType.EtherCAT_Sniffer)
                {
                    mCommunicationsHandler1.PCAP_StopCapturing(mPcapDevice);                    
                }
            }
            catch
            {
            }

            mCommunicationsHandler1.CloseCommunications();
            mCommunicationsHandler2.CloseCommunications();

            // After these removals, events the handlers raise later no longer reach the form.
            mCommunicationsHandler1.MessageReceived -= MessagePacketReceived;
            mCommunicationsHandler1.BufferHasDataTimeout -= BufferHasDataTimeout;
            mCommunicationsHandler1.ConnectionEvents -= ConnectionEvents;
            mCommunicationsHandler1.PacketRecevied -= DataPacketRecevied;

            mCommunicationsHandler2.MessageReceived -= MessagePacketReceived;
            mCommunicationsHandler2.BufferHasDataTimeout -= BufferHasDataTimeout;
            mCommunicationsHandler2.ConnectionEvents -= ConnectionEvents;
            mCommunicationsHandler2.PacketRecevied -= DataPacketRecevied;
        }

        /// <summary>
        /// Invoke runs the delegate on the form's UI thread and blocks the raising thread until it
        /// finishes.
        /// </summary>
        private void BufferHasDataTimeout(object sender, byte[] data)
        {
            mBlinkBufferButton.Start();
            Invoke((System.Windows.Forms.MethodInvoker)delegate
            {
                // A non-empty buffer shows its byte count; for example, 12 bytes gives "DATA IN
                // BUFFER (12)". An empty array hides the button. data must not be null.
                if (data.Length != 0)
                {
                    toolStripButton_DataInBuffer.Text = "DATA IN BUFFER (" + data.Length.ToString() + ")";
                    this.MakeToolStripItemVisible(toolStripButton_DataInBuffer, true);

                }
                else
                {
                    this.MakeToolStripItemVisible(toolStripButton_DataInBuffer, false);
                }

            });

        }

        /// <summary>
        /// The typed text is added to the combo box history only if no item is exactly equal to it,
        /// using case-sensitive string equality. It is then sent either way, and the send result is
        /// not used here.
        /// </summary>
        private void CommunicationsFormSendButton_Click(object sender, EventArgs e)
        {
            if (!mCommunicationsDockableWindow.SendText.Items.Contains(mCommunicationsDockableWindow.SendText.Text))
            {
                mCommunicationsDockableWindow.SendText.Items.Add(mCommunicationsDockableWindow.SendText.Text);
            }

            CommunicationsFormSend(mCommunicationsDockableWindow.SendText.Text);
        }

        /// <summary>
        /// Sends one message given as text and returns true once the bytes are handed to a handler.
        /// It acts only while the Send or Repeat button is enabled and otherwise returns false. The
        /// order is fixed: tokens are replaced first so the converters see the final text; then
        /// conversion may reject the input, returning false before anything is sent or the
        /// heartbeat is reset; finally the bytes are sent and an echo copy is built, filtered,
        /// printed and stored as the tracer's current command.
        /// </summary>
        bool CommunicationsFormSend(string message)
        {
            MessagePacket DebugData;
            bool Status;

            byte[] OutBytes;
            string ParsedString;
            int len;

            if ((mCommunicationsDockableWindow.SendButton.Enabled == true) || (mCommunicationsDockableWindow.RepeatButton.Enabled == true))
            {
                /// A - Parse String converting tokens to actual values - pass text to PreParse
                ParsedString = mMessageHandler.ReplaceAllTokensInString(message, mSimulatorSettings.Bracket_DataType);

                /// B -  Convert string to data bytes bases on send box setting, HEX, ASCII, or Script
                switch (mSimulatorSettings.Send_Box_Converter)
                {
                    // String to data bytes based on selected settings for send box converters
                    case SendBoxConverter.Ascii:
                        // ASCII mode does no validation; mStandardStringEncoder alone decides how
                        // characters map to bytes.
                        OutBytes = mStandardStringEncoder.GetBytes(ParsedString);
                        break;
                    case SendBoxConverter.Hex:
                        // Spaces and dashes are separators and are not counted. For example, "0A
                        // 1B-2C" strips to six characters, which makes three bytes. An odd count
                        // such as "ABC" is rejected before the character check runs.
                        len = ParsedString.Replace(" ", "").Replace("-", "").Length;
                        if ((len % 2) != 0)
                        {
                            mCommunicationsDockableWindow.AppendTextToLog("!!! Send box must have even number of characters for HEX mode" + Environment.NewLine);
                            return false;
                        }

                        // Any character other than a hex digit, space or dash is rejected. For
                        // example, "0G" passes the length test but fails here. Both checks log a
                        // message and return false without sending.
                        if (Regex.IsMatch(ParsedString, "[^A-Fa-f0-9 -]"))
                        {
                            mCommunicationsDockableWindow.AppendTextToLog("!!! Only HEX character are allowed for HEX mode" + Environment.NewLine);
                            return false;
                        }

                        OutBytes = Common.Utilities.HexStringToByteArray(ParsedString);
                        break;
                    case SendBoxConverter.Script:
                        OutBytes = mMessageHandler.SendBoxConverterViaScript(ParsedString);
                        break;
                    // An unrecognised converter setting sends nothing and returns false.
                    default:
                        return false;
                }

                // A null result from any converter ends the send with false before the heartbeat
                // is reset.
                if (OutBytes == null) return false;

                /// C - Reset Heartbeat
                ResetHeartbeatTimer();

                DateTime OutMessageTimeStamp;

                // The timestamp is taken before sending, so the echoed copy carries the send time
                // rather than the time after filtering.
                OutMessageTimeStamp = DateTime.Now;

                /// D - Send data based on communication type
                if ((mSimulatorSettings.Communication_Type != CommunicationType.Serial_MITM &&
                     mSimulatorSettings.Communication_Type != CommunicationType.TCP_MITM) ||
                    ((Control.ModifierKeys & Keys.Control) != 0))
                {
                    // This branch runs outside both MITM modes, or in a MITM mode while Ctrl is
                    // held. Control.ModifierKeys reads the live keyboard state at the moment the
                    // send runs. Terminators are appended by the same handler that sends the
                    // bytes.
                    OutBytes = mCommunicationsHandler1.AppendSendingTerminators(OutBytes);
                    mCommunicationsHandler1.SendData(OutBytes);
                }
                else
                {
                    // In Serial_MITM and TCP_MITM without Ctrl held, the message goes out through
                    // handler 2.
                    OutBytes = mCommunicationsHandler2.AppendSendingTerminators(OutBytes);
                    mCommunicationsHandler2.SendData(OutBytes);
                }

                /// E - Build datapacket directly for debug output
                DebugData = new MessagePacket()
                {
                    Data = OutBytes,
                    TimeStamp = OutMessageTimeStamp,
                    STX = mCommunicationsHandler1.StartTerminatorsForSending,
                    ETX = mCommunicationsHandler1.EndTerminatorsForSending,
                    DataPacket = new DataPacket()
                    {
                        DeviceNickname = mSimulatorSettings.Local_Nickname
                    }
                };

                // The echo copy's Data is the array returned by AppendSendingTerminators, meaning
                // the bytes actually passed to SendData. Its STX and ETX always come from handler
                // 1, even when handler 2 sent the data. It is filtered with the Local source
                // before being printed and recorded as the current command.
                DebugData = mFilterHandlerSystem.Filter(DebugData,
                                                            mSimulatorSettings.Bracket_DataType,
                                                            CommunicationsHandler.MessageSource.Local,
                                                            mSimulatorSettings.FilterSystemEnabled);

                PrintMessagePacketToOutputWindow(DebugData, CommunicationsHandler.MessageSource.Local);
                mMessageTracerDockableWindow.CommandAndResponsesHandler.CurrentCommand = DebugData;

                Status = true;
            }
            else
            {
                Status = false;
            }

            return Status;
        }

        /// <summary>
        /// Makes pd browsable when its category contains CatagoryName as a substring, so a short
        /// name such as "UDP" also matches any longer category that includes it. Properties outside
        /// the category are left as they are; this method never hides anything.
        /// </summary>
        void IfInCatagoryMakeBrowsable(CommunicationSimulatorSettings css, string CatagoryName, PropertyDescriptor pd)
        {
            if (pd.Category.Contains(CatagoryName))
            {
                // In TCPListen mode TCP_Remote_IP is left hidden, and in TCPConnect mode
                // AutoTCPListenDisconnectTimeMS is left hidden, even though their category is
                // exposed.
                if ((css.Communication_Type == CommunicationType.TCP_Listen) &&
                    (pd.Name == "TCP_Remote_IP"))
                {
                    return;
                }
                if ((css.Communication_Type == CommunicationType.TCP_Connect) &&
                    (pd.Name == "AutoTCPListenDisconnectTimeMS"))
                {
                    return;
                }
                css.m_dctd.GetProperty(pd.Name).SetIsBrowsable(true);
            }

        }

        /// <summary>
        /// Rebuilds which settings the property grid shows for the current communication type.
        /// Every property of CommunicationSimulatorSettings is hidden first. Each property is then
        /// checked against the category list for the type and becomes visible if any listed
        /// category matches. The grid's selected object must be a CommunicationSimulatorSettings.
        /// The switch reads mSimulatorSettings, while the two exceptions inside
        /// IfInCatagoryMakeBrowsable read css.
        /// </summary>
        void HideOrExposePropertyGridSections()
        { 
            CommunicationSimulatorSettings css;

            css = mSimulatorSettingsPropertyGrid.SelectedObject as CommunicationSimulatorSettings;

            // Alphabetical ordering of both properties and categories is set again on every call.
            css.m_dctd.PropertySortOrder = DynamicTypeDescriptor.CustomSortOrder.Alphabetical_Ascending;
            css.m_dctd.CategorySortOrder = DynamicTypeDescriptor.CustomSortOrder.Alphabetical_Ascending;

            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(typeof(CommunicationSimulatorSettings));

            // Hiding everything first makes the outcome depend only on the current type. Without
            // it, categories exposed for a previous type would stay visible after switching.
            foreach (PropertyDescriptor pd in pdc)
            {
                css.m_dctd.GetProperty(pd.Name).SetIsBrowsable(false);
            }
     

            foreach (PropertyDescriptor pd in pdc)
            {
                // The AI Agent category is exposed in every mode.
                IfInCatagoryMakeBrowsable(css, "AI Agent", pd);

                switch(mSimulatorSettings.Communication_Type)
                {

                    // The TCP modes, UDP, Serial and both MITM modes share the send, message
                    // window, auto response, termination and heartbeat categories. Each of these
                    // modes adds its own link category.
                    case CommunicationType.TCP_Listen:
                        IfInCatagoryMakeBrowsable(css, "Simulator Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "TCP Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Send And Auto Response Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Message Window", pd);
                        IfInCatagoryMakeBrowsable(css, "Auto Response System", pd);
                        IfInCatagoryMakeBrowsable(css, "Message Termination", pd);
                        IfInCatagoryMakeBrowsable(css, "Heartbeat Settings", pd);
                        break;
                    case CommunicationType.TCP_Connect:
                        IfInCatagoryMakeBrowsable(css, "Simulator Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "TCP Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Send And Auto Response Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Message Window", pd);
                        IfInCatagoryMakeBrowsable(css, "Auto Response System", pd);
                        IfInCatagoryMakeBrowsable(css, "Message Termination", pd);
                        IfInCatagoryMakeBrowsable(css, "Heartbeat Settings", pd);
                        break;
                    case CommunicationType.UDP:
                        IfInCatagoryMakeBrowsable(css, "Simulator Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "UDP", pd);
                        IfInCatagoryMakeBrowsable(css, "Send And Auto Response Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Message Window", pd);
                        IfInCatagoryMakeBrowsable(css, "Auto Response System", pd);
                        IfInCatagoryMakeBrowsable(css, "Message Termination", pd);
                        IfInCatagoryMakeBrowsable(css, "Heartbeat Settings", pd);
                        break;
                    case CommunicationType.Serial:
                        IfInCatagoryMakeBrowsable(css, "Simulator Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Primary Serial Port Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Send And Auto Response Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Message Window", pd);
                        IfInCatagoryMakeBrowsable(css, "Auto Response System", pd);
                        IfInCatagoryMakeBrowsable(css, "Message Termination", pd);
                        IfInCatagoryMakeBrowsable(css, "Heartbeat Settings", pd);
                        break;
                    // The sniffer modes get no Heartbeat Settings. Serial_Sniffer shows both
                    // serial port categories, and LAN_Sniffer shows its own capture category.
                    case CommunicationType.Serial_Sniffer:
                        IfInCatagoryMakeBrowsable(css, "Simulator Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Primary Serial Port Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Secondary Serial Port Settings", pd);                        
                        IfInCatagoryMakeBrowsable(css, "Send And Auto Response Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Message Window", pd);
                        IfInCatagoryMakeBrowsable(css, "Auto Response System", pd);
                        IfInCatagoryMakeBrowsable(css, "Message Termination", pd);
                        break;
                    case CommunicationType.LAN_Sniffer:
                        IfInCatagoryMakeBrowsable(css, "Simulator Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "LAN Sniffer Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Send And Auto Response Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Message Window", pd);
                        IfInCatagoryMakeBrowsable(css, "Auto Response System", pd);
                        IfInCatagoryMakeBrowsable(css, "Message Termination", pd);
                        break;
                    // EtherCAT_Sniffer and CAN expose only the general settings plus their own
                    // category. Any type not listed gets only Simulator Settings.
                    case CommunicationType.EtherCAT_Sniffer:
                        IfInCatagoryMakeBrowsable(css, "Simulator Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "EtherCAT Sniffer Settings", pd);
                        break;
                    case CommunicationType.TCP_MITM:
                        IfInCatagoryMakeBrowsable(css, "Simulator Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "MITM Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Send And Auto Response Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Message Window", pd);
                        IfInCatagoryMakeBrowsable(css, "Auto Response System", pd);
                        IfInCatagoryMakeBrowsable(css, "Message Termination", pd);
                        IfInCatagoryMakeBrowsable(css, "Heartbeat Settings", pd);
                        break;
                    case CommunicationType.Serial_MITM:
                        IfInCatagoryMakeBrowsable(css, "Simulator Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Primary Serial Port Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Secondary Serial Port Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Send And Auto Response Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "Message Window", pd);
                        IfInCatagoryMakeBrowsable(css, "Auto Response System", pd);
                        IfInCatagoryMakeBrowsable(css, "Message Termination", pd);
                        IfInCatagoryMakeBrowsable(css, "Heartbeat Settings", pd);
                        break;
                    case CommunicationType.CAN:
                        IfInCatagoryMakeBrowsable(css, "Simulator Settings", pd);
                        IfInCatagoryMakeBrowsable(css, "CAN Settings", pd);
                        break;
                    default:
                        IfInCatagoryMakeBrowsable(css, "Simulator Settings", pd);
                        break;
                }
            }

            // For CAN, the bus's channel capabilities are applied after the loop, so the loop
            // cannot overwrite whatever ApplyCanCapabilities sets.
            if (mSimulatorSettings.Communication_Type == CommunicationType.CAN)
            {
                ApplyCanCapabilities(mCanBus.AvailableChannels);
            }

            // TypeDescriptor.Refresh drops the cached descriptors for css, so the grid re-reads
            // the new browsable flags.
            TypeDescriptor.Refresh(css);
    
        }

        /// <summary>
        /// Maps "Category,DisplayName" to the property's code name. For example, category "TCP
        /// Settings" with display name "Port" gives the key "TCP Settings,Port". The table is
        /// rebuilt from scratch on each call. Dictionary.Add throws if two properties produce the
        /// same key, including when a comma inside a name makes two keys collide.
        /// </summary>
        void PopulateDisplayNameToPropertyTable()
        {
            mDisplayNameToPropertyTable = new Dictionary<string, string>();
            foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(typeof(CommunicationSimulatorSettings)))
            {
                mDisplayNameToPropertyTable.Add(pd.Category + "," + pd.DisplayName, pd.Name);
            }

        }

        /// <summary>
        /// Locks (Connected true) or unlocks the settings that define the link, so they cannot be
        /// edited while connected. These are the communication type, the CAN device and channel
        /// settings, the serial port settings, and the TCP and UDP endpoints. The CAN capability
        /// pass runs after the CAN flags are set, so its changes take precedence over them. Refresh
        /// then makes the grid show the new read-only states.
        /// </summary>
        void SetConnectDisconnectReadonlys(bool Connected)
        {
            CommunicationSimulatorSettings css;

            string[] canPropsToReadonly = new[]
            {
                "CAN_Device_ID",
                "CAN_Channel_1_Enabled",
                "CAN_Channel_1_Baud",
                "CAN_Channel_2_Enabled",
                "CAN_Channel_2_Baud"
            };

            css = mSimulatorSettingsPropertyGrid.SelectedObject as CommunicationSimulatorSettings;

            css.m_dctd.GetProperty("Communication_Type").SetIsReadOnly(Connected);

            foreach (string propertyName in canPropsToReadonly)
            {
                css.m_dctd.GetProperty(propertyName).SetIsReadOnly(Connected);
            }

            ApplyCanCapabilities(mCanBus.AvailableChannels);

            css.m_dctd.GetProperty("Serial_Remote_Nickname").SetIsReadOnly(Connected);
            css.m_dctd.GetProperty("Serial_Port_Name").SetIsReadOnly(Connected);
            css.m_dctd.GetProperty("Serial_BaudRate").SetIsReadOnly(Connected);
            css.m_dctd.GetProperty("Serial_DataBits").SetIsReadOnly(Connected);
            css.m_dctd.GetProperty("Serial_Parity").SetIsReadOnly(Connected);
            css.m_dctd.GetProperty("Serial_StopBits").SetIsReadOnly(Connected);
            css.m_dctd.GetProperty("Serial_Handshake").SetIsReadOnly(Connected);

            css.m_dctd.GetProperty("Serial2_Remote_Nickname").SetIsReadOnly(Connected);
            css.m_dctd.GetProperty("Serial2_Port_Name").SetIsReadOnly(Connected);

            css.m_dctd.GetProperty("TCP_Remote_IP").SetIsReadOnly(Connected);
            css.m_dctd.GetProperty("TCP_Port").SetIsReadOnly(Connected);
            css.m_dctd.GetProperty("AutoTCPListenDisconnectTimeMS").SetIsReadOnly(Connected);

            css.m_dctd.GetProperty("UDP_Remote_IP").SetIsReadOnly(Connected);
            css.m_dctd.GetProperty("UDP_Destination_Port").SetIsReadOnly(Connected);
            css.m_dctd.GetProperty("UDP_Receive_Port").SetIsReadOnly(Connected);

            TypeDescriptor.Refresh(css);

        }

        private void toolStripButtonEditAutoResponses_Click(object sender, EventArgs e)
        {
            // Toggles the auto response editor: it is shown docked in dockPanel1 when hidden and
            // hidden otherwise.
            if (mMessageHandler.AutoResponseEditor.IsHidden)
            {
                mMessageHandler.DisplayEditor(dockPanel1);
            }
            else
            {
                mMessageHandler.AutoResponseEditor.Hide();
            }
        }

        private void toolStripButtonEnableAutoResponse_CheckedChanged(object sender, EventArgs e)
        {
            // Starts mUpdateDataPropertyGridDelay instead of updating directly, so the update
            // happens when that timer fires.
            mUpdateDataPropertyGridDelay.Start();
        }
        private void toolStripButton_Advanced_Click(object sender, EventArgs e)
        {
            // The window is shown and then docked to the right every time, so a window that was
            // moved or floated is put back on the right edge.
            mPropertyDockableWindow.Show(dockPanel1);
            mPropertyDockableWindow.DockState = DockState.DockRight;

        }

        private void toolStripButton_AutoResponseScript_Click(object sender, EventArgs e)
        {
            mScriptingSystemEditorDockableWindow.Show(dockPanel1);
        }

        /// <summary>
        /// Takes the edited source from the editor that raised the event, stores it in the
        /// settings, compiles it and installs the result in both the form and the message handler.
        /// On compile errors CompileScript passes null as the instance it returns. The source is
        /// still stored and the file is marked dirty either way.
        /// </summary>
        private void se_ApplyCodeChange(object sender, EventArgs e)
        {
            ChromeForm.CompilerResult compilerResult;
            ScriptingSystemEditorDockableWindow se = (ScriptingSystemEditorDockableWindow)sender;

            mSimulatorSettings.ScriptingCode.ScriptCode = se.ScriptCode;

            compilerResult = CompileScript(mSimulatorSettings.ScriptingCode.ScriptCode, "SimulatorScripting");

            mCompiledScript = compilerResult.CompiledAssembly;
            mMessageHandler.CompiledScript = mCompiledScript;

            SetDirtyFlag();
        }

        /// <summary>
        /// Compiles SourceString through ScriptingHelpers, using mAllowDebug and the per-instance
        /// temp folder. On success it creates an instance of ClassName from the built assembly.
        /// mCompilerResults is replaced on every call. ClassName must be the full type name,
        /// because Assembly.CreateInstance returns null when no such type exists.
        /// </summary>
        public ChromeForm.CompilerResult CompileScript(string SourceString, string ClassName)
        {
            object CompiledScript;
            string TempFilesBasePath = "";
            string[] TempDirFiles = null;

            if (mCompilerResults != null)
            {
                TempFilesBasePath = System.IO.Path.GetFileName(mCompilerResults.TempFiles.BasePath);
                TempDirFiles = System.IO.Directory.GetFiles(mCompilerResults.TempFiles.TempDir);
            }

            mCompilerResults = ScriptingHandlerSystem.ScriptingHelpers.CompileScript(SourceString, mAllowDebug, mAppTempFolderCurrentInstancePath);

            // The errors are joined into one text, each written as "Line number N, Error Number:
            // X, 'message;" followed by a blank line, and written only to the console. The
            // returned result has a null instance but still carries mCompilerResults, so the
            // errors stay readable.
            if (mCompilerResults.Errors.HasErrors)
            {
                string ErrorString = "";
                foreach (CompilerError CompErr in mCompilerResults.Errors)
                {
                    ErrorString = ErrorString +
                        "Line number " + CompErr.Line +
                        ", Error Number: " + CompErr.ErrorNumber +
                        ", '" + CompErr.ErrorText + ";" +
                        Environment.NewLine + Environment.NewLine;
                }

                Console.WriteLine(ErrorString);
                return new ChromeForm.CompilerResult(null, mCompilerResults);

            }

            {
                CompiledScript = mCompilerResults.CompiledAssembly.CreateInstance(ClassName);
            }

            return new ChromeForm.CompilerResult(CompiledScript, mCompilerResults);
        }

        /// <summary>
        /// Calls the script's public MessageWindowConverter(byte[]) by name and returns its string.
        /// Any failure returns "Error in Script:" plus the exception message instead of throwing:
        /// no compiled script, no such method, or an exception in the script. An exception thrown
        /// inside the script arrives wrapped by MethodInfo.Invoke, so the message shown is the
        /// wrapper's.
        /// </summary>
        private string MessageWindowConverterViaScript(byte[] data)
        {
            MethodInfo mi;
            try
            {
                mi = mCompiledScript.GetType().GetMethod("MessageWindowConverter");
                object[] Arguments = new object[1] { data };
                return (string)mi.Invoke(mCompiledScript, Arguments);
            }
            catch (Exception e)
            {
                return ("Error in Script:" + e.Message);
            }
        }

        /// <summary>
        /// Runs the script's optional parameterless SimulatorConnected method. A missing script or
        /// method, or an error inside it, is ignored.
        /// </summary>
        private void ConnectionMadeCallScriptEvent()
        {
            MethodInfo mi;
            try
            {
                mi = mCompiledScript.GetType().GetMethod("SimulatorConnected");
                mi.Invoke(mCompiledScript, null);
            }
            catch { }
        }

        /// <summary>
        /// Same pattern for SimulatorDisconnected; every error is swallowed.
        /// </summary>
        private void DisonnectionMadeCallScriptEvent()
        {
            MethodInfo mi;
            try
            {
                mi = mCompiledScript.GetType().GetMethod("SimulatorDisconnected");
                mi.Invoke(mCompiledScript, null);
            }
            catch
            { }
        }

        /// <summary>
        /// Same pattern for SimulatorFileLoaded.
        /// </summary>
        private void SimulatorFileLoadedCallScriptEvent()
        {
            MethodInfo mi;
            try
            {
                mi = mCompiledScript.GetType().GetMethod("SimulatorFileLoaded");
                mi.Invoke(mCompiledScript, null);
            }
            catch
            { }
        }

        private void toolStripButton_AutoRespond_Click(object sender, EventArgs e)
        {
            // Toggling auto respond counts as an unsaved change.
            SetDirtyFlag();
        }

        /// <summary>
        /// Copies live state into mSimulatorSettings and then writes it as XML. The repeat delay is
        /// updated only when the textbox parses as a float; otherwise the previous RepeatValue is
        /// kept. Script text, tracer commands and responses, the CAN bus object and the sequences
        /// with their selected index are collected first, so the file holds them as they are at
        /// this moment.
        /// </summary>
        private void toolStripButton_Save_Click(object sender, EventArgs e)
        { 
            float delayPeriod = 1;

            if (float.TryParse(mCommunicationsDockableWindow.RepeatDelayTextbox.Text, out delayPeriod))
            {
                mSimulatorSettings.RepeatValue = delayPeriod;
            }

            mSimulatorSettings.ScriptingCode.ScriptCode = mScriptingSystemEditorDockableWindow.ScriptCode;

            mSimulatorSettings.CommandsAndResponses = mMessageTracerDockableWindow.CommandAndResponsesHandler.CommandsAndResponses;
            mSimulatorSettings.CanBus = mCanBus;

            mSimulatorSettings.Sequences = mSequenceHandler.Sequences;
            mSimulatorSettings.SelectedSeqIndex = mSequenceHandler.SelectedSeqIndex;

            // A dialog is shown for Save As, matched on the sender's string form, or when no file
            // has been saved or opened yet. Otherwise the current path is overwritten. The dialog
            // starts in a Simulators folder next to the executable, which is created if missing,
            // and suggests the current file name.
            if (((sender.ToString()) == "Save As...") || String.IsNullOrEmpty(mCurrentFullPathForSimulator))
            {
                saveFileDialog1.Filter = "Simulator|*.Simulator";
                saveFileDialog1.Title = "Save Simulator File";
                saveFileDialog1.FileName = Path.GetFileName(mCurrentFullPathForSimulator);

                string simulatorsFolder = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Simulators");

                if (!Directory.Exists(simulatorsFolder))
                    Directory.CreateDirectory(simulatorsFolder);


                saveFileDialog1.InitialDirectory = simulatorsFolder;

                if (saveFileDialog1.ShowDialog() == DialogResult.OK && saveFileDialog1.FileName != "")
                {
                    // The running assembly's version is stamped into the settings before
                    // serializing, so each saved file records the build that wrote it. The path is
                    // remembered, the dirty flag cleared and program state saved only after the
                    // write has completed.
                    mSimulatorSettings.SimulatorVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    XmlSerializer writer = new XmlSerializer(mSimulatorSettings.GetType());
                    TextWriter file = new StreamWriter(saveFileDialog1.FileName);

                    writer.Serialize(file, mSimulatorSettings);
                    file.Close();

                    mCurrentFullPathForSimulator = saveFileDialog1.FileName;


                    ClearDirtyFlag();
                    SaveProgramState();

                }

            }
            else
            {
                if (!String.IsNullOrEmpty(mCurrentFullPathForSimulator))
                {
                    // Overwrites the current file with the same version stamp and XML format as
                    // the dialog path.
                    mSimulatorSettings.SimulatorVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    XmlSerializer writer = new XmlSerializer(mSimulatorSettings.GetType());
                    TextWriter file = new StreamWriter(mCurrentFullPathForSimulator);

                    writer.Serialize(file, mSimulatorSettings);
                    file.Close();


                    ClearDirtyFlag();
                    SaveProgramState();
                }
                else
                {
                    MessageBox.Show("Error saving file");
                }
            }
        }

        /// <summary>
        /// Lets the user pick a .Simulator file from the Simulators folder next to the executable,
        /// creating the folder if needed. The current path, dirty flag and program state change
        /// only when LoadSimulatorFile returns normally. Any exception it throws is swallowed, and
        /// the previous path stays in place.
        /// </summary>
        private void toolStripButton_Open_Click(object sender, EventArgs e)
        {
            openFileDialog1.Filter = "Simulator|*.Simulator";
            openFileDialog1.FileName = "";
            openFileDialog1.Title = "Open Simulator File";

            string simulatorsFolder = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Simulators");

            if (!Directory.Exists(simulatorsFolder))
                Directory.CreateDirectory(simulatorsFolder);

            openFileDialog1.InitialDirectory = simulatorsFolder;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string Filename = openFileDialog1.FileName;

                try
                {
                    LoadSimulatorFile(Filename);
                    mCurrentFullPathForSimulator = Filename;


                    ClearDirtyFlag();
                    SaveProgramState();
                }
                catch
                { }
            }
        }

    } // End of ChromeForm Class 


} // End of CommunicationSimulator Namespace
