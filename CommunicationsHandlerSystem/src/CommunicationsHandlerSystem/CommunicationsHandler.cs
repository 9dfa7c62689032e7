/*
 * Moves bytes between this program and a serial port, a UDP socket, a TCP client or server
 * connection, a CAN device or a packet capture, and splits the incoming bytes into messages. Each
 * Setup method records the CommunicationType and prepares that transport's objects.
 * OpenCommunications then opens the chosen transport, and CloseCommunications releases it. Every
 * receive path wraps its bytes in a DataPacket and passes it to ProcessForMessageDetection, which
 * raises PacketRecevied, appends the bytes to the shared byte buffer and, according to
 * ReceiveTermMode, raises MessageReceived for each completed message. Timers end messages in
 * Timeout mode, report buffer timeouts, limit TCP connect and listen waits, and bound the period
 * in which sends are queued until a response arrives.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.IO.Ports;
using SharpPcap;
using SharpPcap.LibPcap;
using Common;
using Common_DataTypes;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using System.Text.RegularExpressions;
using PacketDotNet;
using System.Collections.Generic;
using System.Linq;
using CanCommunication;
namespace CommunicationsHandlerSystem
{
    public partial class CommunicationsHandler
    {
        public enum MessageSource { Device1, Device2, Local, Remote }
        public MessageSource DeviceID;
        /// <summary>
        /// Open flag behind both PortsAlreadyOpen and MPortsAlreadOpen. OpenCommunications does
        /// nothing while it is true, and SendData returns null while it is false. Receive callbacks
        /// clear it when the remote end closes or resets, so the transport can be opened again.
        /// </summary>
        private bool mPortsAlreadOpen = false;
        /// <summary>
        /// When false, ICMP frames captured in LAN_Sniffer mode are not reported, even if they pass
        /// both IP filters.
        /// </summary>
        private bool mShowPings = false;
        /// <summary>
        /// When true, captured TCP frames that carry no payload but have SYN, ACK or FIN set are
        /// reported as short text messages naming those flags.
        /// </summary>
        private bool mShowSynAckFin = false;
        /// <summary>
        /// In TCP_Listen mode, the number of milliseconds without received data after which
        /// ForcedClosed is raised. It is read when a client is accepted and on each receive. 0
        /// leaves the timer off.
        /// </summary>
        public int AutoTCPListenDisconnectTimeMS;
        /// <summary>
        /// ISO-8859-1 maps each byte 0 to 255 to the char with the same code and back again.
        /// Because of this, STX_ETX and RegEx matching on strings keeps char positions equal to
        /// buffer byte positions, and matched text converts back to the original bytes unchanged.
        /// </summary>
        private Encoding mEncoding = System.Text.Encoding.GetEncoding("iso-8859-1");
        /// <summary>
        /// Selects how ProcessForMessageDetection turns the buffered bytes into messages: Script,
        /// Packet, Timeout, Byte_Count, STX_ETX_Bytes or RegEx.
        /// </summary>
        private ReceiveTermMode mReceiveTermMode;
        /// <summary>
        /// Set by each Setup method and by PCAP_StartCapturing. It selects the branch taken in
        /// OpenCommunications, CloseCommunications, SendData and captured-frame processing.
        /// </summary>
        private CommunicationType mCommunicationType;
        private SerialPort mSerialPort_Primary;
        /// <summary>
        /// Mono never raises SerialPort.DataReceived and has no Socket.BeginReceiveMessageFrom.
        /// </summary>
        private static readonly bool mMonoRuntime = Type.GetType("Mono.Runtime") != null;
        /// <summary>
        /// Selects which Utilities conversion MessageToStringConverter applies.
        /// </summary>
        private MessageConverterType mMessageConverterType;
        /// <summary>
        /// The client socket returned by EndAccept in TCP_Listen mode. It stays null until a client
        /// is accepted. SendData writes to it, and CloseCommunications shuts it down.
        /// </summary>
        private Socket mTCP_Listener_Handler_Socket;
        /// <summary>
        /// Created in TCP_Listen_SetupCommunications and bound and put into listening state by
        /// OpenCommunications. CloseCommunications closes it and sets it to null, so
        /// TCP_Listen_SetupCommunications must run again before the next open.
        /// </summary>
        private Socket mTCP_Listener_Socket;
        /// <summary>
        /// Any local IPv4 address on the port passed to TCP_Listen_SetupCommunications.
        /// </summary>
        private IPEndPoint mTCP_Local_EndPoint;
        /// <summary>
        /// The time QueueSendsUntilReponse stays on before the wait timer clears it. 0 means
        /// WaitOnResponse_Start does not start the timer, so queuing lasts until a message arrives.
        /// </summary>
        public int WaitOnResponseTimeoutMS;
        /// <summary>
        /// Created by TCP_Connect_SetupCommunications for the endpoint's address family.
        /// OpenCommunications connects it, and the connect timeout or CloseCommunications closes
        /// it.
        /// </summary>
        private Socket mTCP_Connect_Socket;
        /// <summary>
        /// The same socket as mTCP_Connect_Socket, taken from the connect callback's AsyncState.
        /// TCP_Connect sends and receives go through this field, so it is null until a connect
        /// callback has run.
        /// </summary>
        private Socket mTCP_Socket_Client;
        /// <summary>
        /// Created on each UDP open. It sends to mUDP_Remote_EndPoint, and its underlying socket
        /// receives.
        /// </summary>
        private UdpClient mUDP_Client;
        /// <summary>
        /// Carries the socket, buffer and sender endpoint through each asynchronous UDP receive and
        /// back to UDP_Receive.
        /// </summary>
        private UDPData mUDP_Receive_State;
        /// <summary>
        /// One buffer shared by every TCP_Connect receive. Only one receive is outstanding at a
        /// time, and each callback copies out its bytes before posting the next receive into the
        /// same array.
        /// </summary>
        private byte[] mTCP_Received_Data = new byte[1024];
        private int mTCP_Received_Data_Size = 1024;
        /// <summary>
        /// The address and port to listen on. A multicast address here makes OpenCommunications
        /// join that group.
        /// </summary>
        private IPEndPoint mUDP_Local_EndPoint;
        /// <summary>
        /// The destination of UDP sends. It is null when the write port was 0, and then UDP sends
        /// write nothing.
        /// </summary>
        private IPEndPoint mUDP_Remote_EndPoint;
        /// <summary>
        /// Resolved by TCP_Connect_SetupCommunications and used by BeginConnect and in the Opened
        /// message.
        /// </summary>
        private IPEndPoint mTCP_Remote_EndPoint;
        /// <summary>
        /// Read and restarted by the Timing_ methods, which return the milliseconds since their
        /// last call.
        /// </summary>
        private Stopwatch mStopwatchData;
        private Stopwatch mStopwatchMessage;
        /// <summary>
        /// Created on first use of BufferCheckTimeout. Each arrival restarts it, and
        /// Buffer_TimeoutElapsed stops it, so it fires once per quiet period.
        /// </summary>
        private System.Timers.Timer mTimerBufferCheck;
        /// <summary>
        /// Ends a message in Timeout mode. ResetTerminatorTimer restarts it on each arrival, and
        /// its tick flushes the buffer.
        /// </summary>
        private Multimedia.Timer mTimerTerminator;
        /// <summary>
        /// A new one-second connect timeout is created each time a TCP connect is opened.
        /// </summary>
        private System.Timers.Timer mTimer_Connection;
        /// <summary>
        /// Clears QueueSendsUntilReponse once WaitOnResponseTimeoutMS passes without a message.
        /// </summary>
        private System.Timers.Timer mWaitOnResponse_Timeout;
        /// <summary>
        /// Raises ForcedClosed when an accepted TCP client sends nothing for
        /// AutoTCPListenDisconnectTimeMS.
        /// </summary>
        private System.Timers.Timer mTimer_AutoDisconnectTCP;
        private bool mMergeSourceAndDestinationPorts = false;
        /// <summary>
        /// Bytes received but not yet emitted as a message. Each Setup method replaces it with an
        /// empty list. It is locked while bytes are appended and while the Timeout flush takes
        /// them.
        /// </summary>
        private List<Byte> mByteBufferList;
        private int mCheckBufferTime;
        /// <summary>
        /// With RegexOptions.Singleline, ".*" matches the whole buffer and then an empty match at
        /// its end, which is skipped. So by default, every arrival turns everything buffered into
        /// one message.
        /// </summary>
        private string mRegExPatternForMessageDetection = ".*";
        /// <summary>
        /// Start and end byte sequences of incoming messages. STX_ETX_Bytes mode matches on them,
        /// and each MessagePacket carries them as STX and ETX.
        /// </summary>
        private byte[] mStartTerminatorsReading;
        private byte[] mEndTerminatorsForReading;
        /// <summary>
        /// Byte sequences that AppendSendingTerminators places before and after outgoing data.
        /// </summary>
        private byte[] mStartTerminatorsForSending;
        private byte[] mEndTerminatorsForSending;
        /// <summary>
        /// Public field that is also exposed through Remote1_Nickname. Serial, TCP and UDP packets
        /// carry it as DeviceNickname, and captured frames use it when their source is Device1IP.
        /// </summary>
        public string mRemote1_Nickname = "";
        public string Remote2_Nickname { get; set; }
        /// <summary>
        /// A captured TCP or UDP frame is processed only if its source is in this list and its
        /// destination is in the destination list. An empty list lets no frame through.
        /// </summary>
        private List<IPAddress> mSourceIpFilters = new List<IPAddress>();
        private List<IPAddress> mDestinationIpFilters = new List<IPAddress>();
        /// <summary>
        /// A captured frame that passed the IP filters is processed if its destination port is in
        /// this list or its source port is in the source list.
        /// </summary>
        private List<int> mDestinationPortsFilters;
        private List<int> mSourcePortsFilters;
        /// <summary>
        /// Message size in Byte_Count mode.
        /// </summary>
        public int Term_Byte_Count = 1;
        /// <summary>
        /// Shared with the CAN device through the CANBus setter and CAN_SetupCommunications.
        /// OpenCommunications reads the channel enable flags from it.
        /// </summary>
        private CanBus mCanBus;
        private ICanDevice mCanDevice;
        /// <summary>
        /// The most recent packet added to the buffer. A Timeout flush has no packet of its own, so
        /// it uses this one for the message timestamp and DataPacket.
        /// </summary>
        private DataPacket mlastDataPacket;
        public bool ShowPings
        {
            get { return mShowPings; }
            set { mShowPings = value; }
        }
        public bool ShowSynAckFin
        {
            get { return mShowSynAckFin; }
            set { mShowSynAckFin = value; }
        }

        /// <summary>
        /// Reads and writes the same flag as MPortsAlreadOpen.
        /// </summary>
        public bool PortsAlreadyOpen
        {
            get { return MPortsAlreadOpen; }
            set { MPortsAlreadOpen = value; }
        }

        public SerialPort SerialPort_Primary
        {
            get { return mSerialPort_Primary; }
        }

        /// <summary>
        /// Used only in RegEx mode. It is matched with Singleline against the ISO-8859-1 text of
        /// the whole buffer, and each non-empty match becomes a message.
        /// </summary>
        public string RegExPatternForMessageDetection
        {
            get { return mRegExPatternForMessageDetection; }
            set { mRegExPatternForMessageDetection = value; }
        }

        public string Remote1_Nickname
        {
            get { return mRemote1_Nickname; }
            set { mRemote1_Nickname = value; }
        }

        public IPEndPoint UDP_RemoteEndPoint
        {
            get { return mUDP_Remote_EndPoint; }
        }

        public IPEndPoint UDP_LocalEndPoint
        {
            get { return mUDP_Local_EndPoint; }
        }

        /// <summary>
        /// Can be changed at any time. Bytes already buffered are split by the new mode on the next
        /// arrival or flush.
        /// </summary>
        public ReceiveTermMode ReceiveTermMode
        {
            get { return mReceiveTermMode; }
            set { mReceiveTermMode = value; }
        }

        /// <summary>
        /// The setter replaces the list object. ListContainsIPAddress compares addresses by their
        /// bytes.
        /// </summary>
        public List<IPAddress> SourceIpFilters
        {
            get { return mSourceIpFilters; }
            set { mSourceIpFilters = value; }
        }

        public List<IPAddress> DestinationIpFilters
        {
            get { return mDestinationIpFilters; }
            set { mDestinationIpFilters = value; }
        }

        public bool MergeSourceAndDestinationPorts
        {
            get { return mMergeSourceAndDestinationPorts; }
            set { mMergeSourceAndDestinationPorts = value; }
        }

        public List<int> SourcePortsFilters
        {
            get { return mSourcePortsFilters; }
            set { mSourcePortsFilters = value; }
        }

        public List<int> DestinationPortsFilters
        {
            get { return mDestinationPortsFilters; }
            set { mDestinationPortsFilters = value; }
        }

        public int CheckBufferTime
        {
            get { return mCheckBufferTime; }
            set { mCheckBufferTime = value; }
        }

        public byte[] StartTerminatorsForReading
        {
            get { return mStartTerminatorsReading; }
            set { mStartTerminatorsReading = value; }
        }

        public byte[] EndTerminatorsForReading
        {
            get { return mEndTerminatorsForReading; }
            set { mEndTerminatorsForReading = value; }
        }

        public byte[] StartTerminatorsForSending
        {
            get { return mStartTerminatorsForSending; }
            set { mStartTerminatorsForSending = value; }
        }

        public byte[] EndTerminatorsForSending
        {
            get { return mEndTerminatorsForSending; }
            set { mEndTerminatorsForSending = value; }
        }

        public PacketLogging_Options PacketLogging_Options
        {
            get { return mPacketLogging_Options; }
            set { mPacketLogging_Options = value; }
        }

        /// <summary>
        /// Milliseconds of silence that end a message in Timeout mode. Reading the property also
        /// creates the timer. Setting 0 is ignored, and the previous period stays.
        /// </summary>
        public int TerminatorTimeout
        {
            get
            {
                // Creating the timer on read matters because ResetTerminatorTimer only acts once
                // the timer exists. The Resolution of 1 is set on every newly created timer.
                if (mTimerTerminator == null)
                {
                    mTimerTerminator = new Multimedia.Timer();
                    mTimerTerminator.Tick += new EventHandler(mTimerTerminator_Tick);
                    mTimerTerminator.Resolution = 1;
                }

                return mTimerTerminator.Period;
            }

            set
            {
                if (value != 0)
                {
                    if (mTimerTerminator == null)
                    {
                        mTimerTerminator = new Multimedia.Timer();
                        mTimerTerminator.Tick += new EventHandler(mTimerTerminator_Tick);
                        mTimerTerminator.Resolution = 1;
                    }

                    mTimerTerminator.Period = value;
                }
            }
        }

        /// <summary>
        /// Reading or setting this creates the buffer-check timer. A timer created by a read keeps
        /// the System.Timers default interval of 100 ms. Setting a value of 0 or less throws
        /// ArgumentException from System.Timers.Timer.
        /// </summary>
        public double BufferCheckTimeout
        {
            get
            {
                if (mTimerBufferCheck == null)
                {
                    mTimerBufferCheck = new System.Timers.Timer();
                    mTimerBufferCheck.Elapsed += new ElapsedEventHandler(Buffer_TimeoutElapsed);
                }

                return mTimerBufferCheck.Interval;
            }

            set
            {
                if (mTimerBufferCheck == null)
                {
                    mTimerBufferCheck = new System.Timers.Timer();
                    mTimerBufferCheck.Elapsed += new ElapsedEventHandler(Buffer_TimeoutElapsed);
                }

                mTimerBufferCheck.Interval = value;
            }
        }

        /// <summary>
        /// Setting true starts the wait timeout when WaitOnResponseTimeoutMS is not 0, and from
        /// then on SendData queues its data. Setting false only clears the flag, and a running wait
        /// timer still fires later.
        /// </summary>
        public bool QueueSendsUntilReponse
        {
            get { return mQueueSendsUntilReponse; }
            set
            {
                mQueueSendsUntilReponse = value;
                if(mQueueSendsUntilReponse)
                {
                    WaitOnResponse_Start();
                }
            }
        }

        /// <summary>
        /// Raised with Opened, Listening, Closed, ForcedClosed, Error or ConnectionTimeout.
        /// Handlers run on whichever thread raised the event, often a socket-callback or timer
        /// thread.
        /// </summary>
        public event ConnectionEventHandler ConnectionEvents;
        public delegate void ConnectionEventHandler(object sender, ConnectionArgs connectionArgs);

        //Packet return event

        public event DataReceviedEventHandler PacketRecevied;
        /// <summary>
        /// Signature of PacketRecevied, which is raised for each non-null DataPacket before any
        /// buffering, in every receive mode. Capture-generated text packets are included.
        /// </summary>
        public delegate void DataReceviedEventHandler(object sender, DataPacket packet);

        /// <summary>
        /// Occurs when a Message packet is recevied.
        /// </summary>
        public event MessageReceviedEventHandler MessageReceived;
        /// <summary>
        /// Signature of MessageReceived, which is raised once for each message the current
        /// ReceiveTermMode cuts from the buffer.
        /// </summary>
        public delegate void MessageReceviedEventHandler(object sender, MessagePacket packet);

        /// <summary>
        /// Raised with a copy of the buffered bytes when the buffer-check timer fires with data
        /// pending, and with an empty array whenever CheckForEmptyBuffer finds the buffer empty.
        /// </summary>
        public event BinaryBufferHasDataTimeoutEventHandler BufferHasDataTimeout;
        public delegate void BinaryBufferHasDataTimeoutEventHandler(object sender, byte[] data);

        /// <summary>
        /// Same flag as PortsAlreadyOpen. Setting it directly changes whether OpenCommunications
        /// and SendData act.
        /// </summary>
        public bool MPortsAlreadOpen
        {
            get { return mPortsAlreadOpen; }
            set { mPortsAlreadOpen = value; }
        }

        /// <summary>
        /// The setter also gives the bus to the current device, so the handler and device share one
        /// bus. CAN_SetupCommunications calls methods on this bus, so it must be set first.
        /// </summary>
        public CanBus CANBus
        {
            get { return mCanBus; }
            set
            {
                mCanBus = value;
                if (mCanDevice != null)
                    mCanDevice.CanBus = mCanBus;
            }
        }

        /// <summary>
        /// Unlike CANBus, this setter does not attach the bus to the device.
        /// </summary>
        public ICanDevice CanDevice
        {
            get { return mCanDevice; }
            set
            {
                mCanDevice = value;
            }
        }

        /// <summary>
        /// Only the wait and auto-disconnect timers are created here, without intervals. Their
        /// intervals are set just before they are started. Transport objects come from the Setup
        /// methods.
        /// </summary>
        public CommunicationsHandler()
        {

            mTimer_AutoDisconnectTCP = new System.Timers.Timer();
            mTimer_AutoDisconnectTCP.Elapsed += new ElapsedEventHandler(AutoDisconnectTCP_Elapsed);

            mWaitOnResponse_Timeout = new System.Timers.Timer();
            mWaitOnResponse_Timeout.Elapsed += new ElapsedEventHandler(WaitOnResponse_Timeout_Elapsed);

        }

        /// <summary>
        /// Ends queuing when no message arrived in time. Queued data stays in SendQueue, and the
        /// next message's post handler sends the oldest entry.
        /// </summary>
        private void WaitOnResponse_Timeout_Elapsed(object sender, ElapsedEventArgs e)
        {
            mQueueSendsUntilReponse = false;
            mWaitOnResponse_Timeout.Stop();
        }

        /// <summary>
        /// With a timeout of 0 the timer is not started, so queuing ends only when a message
        /// arrives.
        /// </summary>
        private void WaitOnResponse_Start()
        {
            if(WaitOnResponseTimeoutMS != 0) 
            {
                mWaitOnResponse_Timeout.Interval = WaitOnResponseTimeoutMS;
                mWaitOnResponse_Timeout.Start();
            }
        }

        private void WaitOnResponse_Stop()
        {
            mWaitOnResponse_Timeout.Stop();
        }

        /// <summary>
        /// Restarts the count from zero with the last interval set. It is called after every
        /// message, even when queuing is off, so the timer then fires once and stops itself.
        /// </summary>
        private void WaitOnResponse_Reset()
        {
            mWaitOnResponse_Timeout.Stop();
            mWaitOnResponse_Timeout.Start();
        }


        /// <summary>
        /// Set as soon as an accept callback runs. It is static, so every handler instance shares
        /// it. This class only sets it.
        /// </summary>
        public static ManualResetEvent allDone = new ManualResetEvent(false);

        private void AutoDisconnectTCP_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Reports ForcedClosed once; the socket itself is not closed here.
            mTimer_AutoDisconnectTCP.Stop();

            ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.ForcedClosed, Message = "Connection closed due to timeout: " + AutoTCPListenDisconnectTimeMS.ToString() });
        }

        #region Serial Port
        /// <summary>
        /// Setups the serial port.
        /// </summary>
        /// <param name="portName">Name of the port.</param>
        /// <param name="baudRate">The baud rate.</param>
        /// <param name="dataBits">The data bits.</param>
        /// <param name="parity">The parity.</param>
        /// <param name="stopBits">The stop bits.</param>
        /// <param name="handshake">The handshake.</param>
        public void Serial_SetupCommunications(string PortName, int BaudRate, int DataBits, Parity Parity, StopBits StopBits, Handshake Handshake)
        {
            // Only configures the port. OpenCommunications opens it and, under Mono, starts the
            // polling thread.
            mCommunicationType = CommunicationType.Serial;

            mSerialPort_Primary = new SerialPort();

            mSerialPort_Primary.PortName = PortName;
            mSerialPort_Primary.BaudRate = BaudRate;
            mSerialPort_Primary.DataBits = DataBits;
            mSerialPort_Primary.Parity = Parity;
            mSerialPort_Primary.StopBits = StopBits;
            mSerialPort_Primary.Handshake = Handshake;

            // The stopwatches and a fresh buffer reset timing and discard any bytes buffered by an
            // earlier setup.
            mStopwatchMessage = new Stopwatch();
            mStopwatchMessage.Start();

            mStopwatchData = new Stopwatch();
            mStopwatchData.Start();

            mByteBufferList = new List<byte>();

            // Under Mono this event is never raised, so Serial_ReadWhileOpen delivers the data
            // instead.
            mSerialPort_Primary.DataReceived += Serial_DataReceived;

        }
        /// <summary>
        /// Returns the bytes not yet emitted as a message and empties the buffer, so those bytes
        /// appear in no later message.
        /// </summary>
        public byte[] DumpBuffer()
        {
            List<byte> _byteList = new List<byte>(mByteBufferList);

            mByteBufferList.Clear();

            return _byteList.ToArray();

        }
        /// <summary>
        /// Serial port received data event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Serial_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {

            // The timers restart before the read, so the Timeout-mode tick counts from this
            // arrival.
            ResetBufferTimer();

            ResetTerminatorTimer();

            // Only the bytes available now are read. A message can span several events, which is
            // why the bytes go into the shared buffer.
            int _bytesToRead = mSerialPort_Primary.BytesToRead;

            byte[] _receivedData = new byte[_bytesToRead];

            mSerialPort_Primary.Read(_receivedData, 0, _bytesToRead);

            DataPacket _dataPacket = new DataPacket()
            {
                DeviceNickname = this.Remote1_Nickname,
                Data = _receivedData,
                TimeStamp = DateTime.Now
            };

            // Serial data always takes the normal path: it raises PacketRecevied, then is buffered
            // and split by ReceiveTermMode.
            ProcessForMessageDetection(_dataPacket, MessageDetectionOverride.None);

        }

        /// <summary>
        /// Where DataReceived is not raised, hands the bytes that arrive while the port is open to
        /// Serial_DataReceived, as the event would.
        /// </summary>
        private void Serial_ReadWhileOpen(SerialPort port)
        {
            try
            {
                // Polls every 10 ms. It passes null event arguments, which Serial_DataReceived
                // does not read. The loop ends when the port closes.
                while (port.IsOpen)
                {
                    if (port.BytesToRead > 0)
                    {
                        Serial_DataReceived(port, null);
                    }
                    Thread.Sleep(10);
                }
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is InvalidOperationException)
            {
                // The port was closed while it was read.
            }
        }
        #endregion

        #region CAN

        /// <summary>
        /// Sets up the CAN device.
        /// </summary>
        /// <param name="deviceHardwareID">Hardware ID of the CAN device.</param>
        /// <param name="chn1BaudRate">The channel 1 baud rate.</param>
        /// <param name="chn1DescriptorFilePath">The channel 1 descriptor file path.</param>
        /// <param name="chn2BaudRate">The channel 2 baud rate.</param>
        /// <param name="chn2DescriptorFilePath">The channel 2 descriptor file path.</param>
        public void CAN_SetupCommunications(string deviceHardwareID,
            string chn1BaudRate, string chn1DescriptorFilePath,
            string chn2BaudRate, string chn2DescriptorFilePath)
        {
            // The type is recorded before the early return, so an already open device still
            // switches the handler to CAN.
            mCommunicationType = CommunicationType.CAN;

            // An open device is kept as it is, and its baud rates are left unchanged.
            if (mCanDevice != null && mCanDevice.IsOpen)
                return;

            // Clears live messages and watch recordings on the bus, so CANBus must already be set.
            this.CANBus.ClearCanLiveMessages();
            this.CANBus.ClearCanWatchRecordings();
            mCanDevice?.Dispose();
            // A null, empty or whitespace hardware ID leaves no device. Setup then ends, and
            // OpenCommunications reports that a device must be selected.
            mCanDevice = string.IsNullOrEmpty(deviceHardwareID) || deviceHardwareID.Trim().Length == 0
                ? null
                : CanDeviceRegistry.Create(deviceHardwareID);

            if (mCanDevice == null)
                return;

            mCanDevice.CanBus = this.CANBus;
            // Convert.ToInt32 gives 0 for a null string and throws FormatException for text that
            // is not a number. The rates are applied by Configure in OpenCommunications.
            mCanDevice.Channel1BaudRate = Convert.ToInt32(chn1BaudRate);
            mCanDevice.Channel2BaudRate = Convert.ToInt32(chn2BaudRate);
        }

        #endregion

        #region UDP Section
        /// <summary>
        /// Setups the receiver.
        /// </summary>
        /// <param name="UdpListenPort">The UDP listen port.</param>
        /// <param name="ListenIpMask">The listen ip mask.</param>
        /// <param name="UdpWritePort">The UDP write port.</param>
        /// <param name="UdpWriteIpMask">The UDP write ip mask.</param>
        public void UDP_SetupCommunications(int UdpListenPort, string ListenIpMask, int UdpWritePort, string UdpWriteIpMask)
        {
            // The stopwatches and buffer start over for the new UDP session. The socket itself is
            // created in OpenCommunications.
            mCommunicationType = CommunicationType.UDP;

            mStopwatchMessage = new Stopwatch();
            mStopwatchMessage.Start();

            mStopwatchData = new Stopwatch();
            mStopwatchData.Start();

            mByteBufferList = new List<byte>();

            mUDP_Local_EndPoint = new IPEndPoint(IPAddress.Parse(ListenIpMask), UdpListenPort);
            // A write port of 0 leaves the remote endpoint null, so receiving works and UDP sends
            // write nothing.
            if (UdpWritePort != 0)
            {
                mUDP_Remote_EndPoint = new IPEndPoint(IPAddress.Parse(UdpWriteIpMask), UdpWritePort);
            }
        }

        /// <summary>
        /// Returns the source IP address for the received packet
        /// </summary>
        /// <param name="info">IPPacketinFormation structure from ReceiveMessageFrom</param>
        /// <param name="local">Local endpoint from ReceiveMessageFrom</param>
        /// <returns>IPAddress of source or null on error</returns>
        private static IPAddress UDP_AdapterAddress(IPPacketInformation info, IPEndPoint local)
        {
            // Finds the adapter whose IPv4 interface index equals the interface the datagram came
            // in on.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                IPInterfaceProperties ipProperties = adapter.GetIPProperties();
                IPv4InterfaceProperties ipv4 = ipProperties.GetIPv4Properties();
                // Adapters without IPv4 properties, or with another index, are passed over.
                if ((ipv4 != null) && (ipv4.Index == info.Interface))
                {
                    IPAddress firstAddress = null;
                    foreach (UnicastIPAddressInformation ip in ipProperties.UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            // An IPv4 address equal to the datagram's destination or to the
                            // socket's bound address is returned at once. Otherwise the adapter's
                            // first IPv4 address is kept as the fallback.
                            if (ip.Address.Equals(info.Address) || ip.Address.Equals(local.Address))
                                return ip.Address;
                            if (firstAddress == null)
                                firstAddress = ip.Address;
                        }
                    }
                    return firstAddress; // Return first (only?) IPv4 address
                }
            }
            // No adapter with that interface index gives null, and LocalAdapterIP is then null.
            return null;
        }

        /// <summary>
        /// Posts the next receive, which UDP_Receive ends.
        /// </summary>
        private void UDP_BeginReceive(UDPData state)
        {
            // Both branches complete in UDP_Receive, which calls the matching End method for the
            // runtime.
            if (mMonoRuntime)
            {
                state.receiveSocket.BeginReceiveFrom(state.receiveBuffer, 0, state.receiveBuffer.Length, SocketFlags.None, ref state.receiveEndpoint, new AsyncCallback(UDP_Receive), state);
            }
            else
            {
                state.receiveSocket.BeginReceiveMessageFrom(state.receiveBuffer, 0, state.receiveBuffer.Length, SocketFlags.None, ref state.receiveEndpoint, new AsyncCallback(UDP_Receive), state);
            }
        }

        /// <summary>
        /// Listens for UDP data
        /// </summary>
        /// <param name="result"></param>
        private void UDP_Receive(IAsyncResult result)
        {

            // The remote field starts as the listen endpoint and is replaced by the sender once
            // the receive completes.
            UDPData state = (UDPData)result.AsyncState;
            IPEndPoint remoteIpEndPoint = state.remote;
            byte[] receivedData;

            try
            {
                SocketFlags flags = SocketFlags.None;
                IPPacketInformation packetInformation = default;
                // Its port becomes DestinationPort. When a group is joined the socket is bound to
                // IPAddress.Any, so only the port is taken from it.
                IPEndPoint localEndPoint = (IPEndPoint)state.receiveSocket.LocalEndPoint;

                // EndReceiveMessageFrom fills packetInformation because PacketInformation was
                // enabled on the socket in OpenCommunications. Its Address is the datagram's
                // destination, for example a multicast or broadcast address. Under Mono the
                // datagram comes from BeginReceiveFrom, without that information, and the listen
                // address stands in for it (a group's socket is bound to IPAddress.Any).
                int bytes = mMonoRuntime ? state.receiveSocket.EndReceiveFrom(result, ref state.receiveEndpoint)
                    : state.receiveSocket.EndReceiveMessageFrom(result, ref flags, ref state.receiveEndpoint, out packetInformation);

                // The End call filled receiveEndpoint with the sender's address and port.
                remoteIpEndPoint = (IPEndPoint)state.receiveEndpoint;
                receivedData = new byte[bytes];
                // Copied out because receiveBuffer is reused by the next receive posted below.
                Buffer.BlockCopy(state.receiveBuffer, 0, receivedData, 0, bytes);

                DataPacket _dataPacket = new DataPacket()
                {
                    Data = receivedData,
                    SourceIP = remoteIpEndPoint.Address,
                    SourcePort = remoteIpEndPoint.Port,
                    DestinationIP = mMonoRuntime ? mUDP_Local_EndPoint.Address : packetInformation.Address,
                    DestinationPort = localEndPoint.Port,
                    LocalAdapterIP = mMonoRuntime ? mUDP_Local_EndPoint.Address : UDP_AdapterAddress(packetInformation, localEndPoint),
                    DeviceNickname = this.Remote1_Nickname,
                    TimeStamp = DateTime.Now

                };

                // The datagram is processed before the next receive is posted, so datagrams are
                // handled one at a time on the callback thread.
                ProcessForMessageDetection(_dataPacket, MessageDetectionOverride.None);

                ResetBufferTimer();

                ResetTerminatorTimer();

                // Posting again keeps the loop running. Any caught exception skips this, which
                // ends receiving until the next open.
                UDP_BeginReceive(state);
            }
            catch (ObjectDisposedException ex)
            {
                // Closing the client in CloseCommunications ends the pending receive this way,
                // which stops the loop.
                Console.WriteLine(ex.Message);
            }
            catch (SocketException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (InvalidOperationException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch
            {
                throw;
            }
        }

        #endregion UDP Section


        #region TCP Connect Section
        /// <summary>
        /// TCP Connect to Remote Host
        /// </summary>
        /// <param name="Host">Remote Host IP Address</param>
        /// <param name="TcpPortNumber">Remote Host TCP Port Number</param>
        /// <returns></returns>
        public bool TCP_Connect_SetupCommunications(string Host, int TcpPortNumber)
        {
            // Unlike the other setups, the stopwatches are created but not started, so the first
            // Timing_ call here returns 0.
            mCommunicationType = CommunicationType.TCP_Connect;

            mStopwatchMessage = new Stopwatch();
            mStopwatchData = new Stopwatch();

            mByteBufferList = new List<byte>();

            //----Get Host IP Address----
            try
            {
                IPAddress _ip;

                // A literal address is used as given. Any other text goes through a DNS lookup.
                if (IPAddress.TryParse(Host, out _ip))
                {
                    mTCP_Remote_EndPoint = new IPEndPoint(_ip, TcpPortNumber);
                }
                else
                {
                    // A failed lookup returns null, so the method returns false further down.
                    mTCP_Remote_EndPoint = GetIPEndPointFromHostName(Host, TcpPortNumber, false);
                }
            }
            catch (FormatException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return false;
            }

            // The socket uses the endpoint's address family, so an IPv6 host gets an IPv6 socket.
            // It is not connected until OpenCommunications.
            if (mTCP_Remote_EndPoint != null)
            {
                //----Create Receiving Socket----              
                mTCP_Connect_Socket = new Socket(mTCP_Remote_EndPoint.AddressFamily, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Resolves a host name to one endpoint. A DNS failure of any kind gives null rather than
        /// an exception.
        /// </summary>
        public static IPEndPoint GetIPEndPointFromHostName(string hostName, int port, bool throwIfMoreThanOneIP)
        {
            IPAddress[] addresses = null;

            try
            {
                // May return several addresses, for example both IPv4 and IPv6 for one name.
                addresses = System.Net.Dns.GetHostAddresses(hostName);
            }
            catch
            {
                return null;
            }

            // The first IPv4 address DNS returns is used, else the first address. IPEndPoint throws
            // ArgumentOutOfRangeException for a port outside 0 to 65535.
            return new IPEndPoint(addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0], port); // Port gets validated here.
        }

        /// <summary>
        /// TCP Connect to remote host and wait for connect event.  IAsyncResult returns State Object.
        /// </summary>
        /// <param name="iar">IAsyncResult</param>
        private void TCP_Connect_Connected(IAsyncResult iar)
        {
            // The state is the connect socket. Storing it here is what lets TCP_Connect sends
            // work.
            mTCP_Socket_Client = (Socket)iar.AsyncState;

            // Connected is false when the connect failed or the socket was closed by the timeout.
            // The flag is then cleared, so OpenCommunications can be called again.
            if (mTCP_Socket_Client.Connected)
            {
                try
                {
                    //----Shipoff decetect message to event----
                    if (ConnectionEvents != null)
                    {
                        // Opened is raised before EndConnect and before the first receive is
                        // posted.
                        ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.Opened, Message = "Connected to: " + mTCP_Remote_EndPoint.Address.ToString() + ":" + mTCP_Remote_EndPoint.Port.ToString() });
                    }

                    //----complete the BeginConnect() asynchronous call by calling EndConnect()-----
                    mTCP_Socket_Client.EndConnect(iar);

                    //----Listen Again----
                    mTCP_Socket_Client.BeginReceive(mTCP_Received_Data, 0, mTCP_Received_Data_Size, SocketFlags.None, new AsyncCallback(TCP_Connect_ReceiveData), mTCP_Socket_Client);

                }
                catch (ObjectDisposedException)
                { } //ignore on shutdown
                catch (SocketException ex)
                {
                    if (ConnectionEvents != null)
                    {
                        ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.Error, Message = ex.Message });
                    }
                }

            }
            else
            {
                // No event is raised here. A timeout has already raised ConnectionTimeout from its
                // timer.
                MPortsAlreadOpen = false;
            }
        }
        /// <summary>
        /// Receive data callback.  After receive callback, send data.
        /// </summary>
        /// <param name="iar"></param>
        private void TCP_Connect_ReceiveData(IAsyncResult iar)
        {
            // The timers restart on every completion, including a zero-byte close and a failure.
            ResetBufferTimer();

            ResetTerminatorTimer();

            //----Get State Object and Socket----
            Socket socket = (Socket)iar.AsyncState;

            try
            {
                // A return of 0 bytes means the remote end finished the connection. Bytes above 0
                // are new data in mTCP_Received_Data.
                int bytesRead = socket.EndReceive(iar);
                //----Decode Received Data and Shipoff to message received----
                if (bytesRead > 0)
                {
                    byte[] receivedData = new byte[bytesRead];
                    // Copied out because the next receive reuses mTCP_Received_Data.
                    Array.Copy(mTCP_Received_Data, receivedData, bytesRead);

                    DataPacket _dataPacket = new DataPacket()
                    {
                        Data = receivedData,
                        DeviceNickname = this.Remote1_Nickname,
                        TimeStamp = DateTime.Now
                    };

                    ProcessForMessageDetection(_dataPacket, MessageDetectionOverride.None);

                    //----Listen Again----
                    mTCP_Socket_Client.BeginReceive(mTCP_Received_Data, 0, mTCP_Received_Data_Size, SocketFlags.None, new AsyncCallback(TCP_Connect_ReceiveData), mTCP_Socket_Client);
                }
                else
                {
                    //if 0 is returned, the socket and been closed remotely.
                    Console.WriteLine("Remote device has disconnected...");
                    if (ConnectionEvents != null)
                    {
                        ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.ForcedClosed, Message = "Remote device has disconnected..." });
                    }
                    // Only the flag is cleared, and no new receive is posted, so receiving stops
                    // for this connection.
                    mPortsAlreadOpen = false;
                }
            }
            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionReset)
            {
                // A connection reset by the remote end is reported as its close is.
                mPortsAlreadOpen = false;
                if (ConnectionEvents != null)
                {
                    ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.ForcedClosed, Message = ex.Message });
                }
            }
            catch (Exception ex)
            {
                // Other failures, including ObjectDisposedException after CloseCommunications, end
                // the receive loop with only a console line.
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Send data complete.
        /// </summary>
        /// <param name="iar"></param>
        private void TCP_Connect_EndSend(IAsyncResult iar)
        {
            //----Get State Object and Socket----
            Socket socket = (Socket)iar.AsyncState;

            //----Complete Send----              
            socket.EndSend(iar);
        }
        #endregion

        #region TCP Listen Section
        /// <summary>
        /// Setup TCP Listener for connections on local port
        /// </summary>
        /// <param name="TcpPortNumber"></param>
        public void TCP_Listen_SetupCommunications(int TcpPortNumber)
        {
            // Listens on IPv4 only. Binding happens in OpenCommunications, so a port already in
            // use is reported there.
            mCommunicationType = CommunicationType.TCP_Listen;

            mStopwatchMessage = new Stopwatch();
            mStopwatchMessage.Start();

            mStopwatchData = new Stopwatch();
            mStopwatchData.Start();

            mByteBufferList = new List<byte>();

            // IPAddress.Any accepts connections arriving on any local adapter.
            mTCP_Local_EndPoint = new IPEndPoint(IPAddress.Any, TcpPortNumber);

            mTCP_Listener_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
        }

        /// <summary>
        /// Handles the single BeginAccept posted by OpenCommunications. No new accept is posted, so
        /// one client is taken per open.
        /// </summary>
        public void TCP_Listen_AcceptCallback(IAsyncResult ar)
        {
            try
            {
                // Signals allDone first, before anything here can fail.
                allDone.Set();
                Socket listener = (Socket)ar.AsyncState;
                // EndAccept throws if the listener was closed while waiting. The empty catch at
                // the end absorbs that.
                mTCP_Listener_Handler_Socket = listener.EndAccept(ar);

                if (ConnectionEvents != null)
                {
                    ConnectionEvents(this, new ConnectionArgs()
                    {
                        connectionEventTypes = ConnectionEventTypes.Opened,
                        Message = "Accepted remote connection from: " + Utilities.ByteArrayToIPV4String(((IPEndPoint)mTCP_Listener_Handler_Socket.RemoteEndPoint).Address.GetAddressBytes()) + ":" + ((IPEndPoint)mTCP_Listener_Handler_Socket.RemoteEndPoint).Port.ToString() + " on port " + ((IPEndPoint)mTCP_Listener_Handler_Socket.LocalEndPoint).Port.ToString()
                    });
                }

                // The inactivity timer starts at acceptance, so a client that never sends is
                // reported after AutoTCPListenDisconnectTimeMS.
                if (AutoTCPListenDisconnectTimeMS != 0)
                {
                    mTimer_AutoDisconnectTCP.Interval = AutoTCPListenDisconnectTimeMS;
                    mTimer_AutoDisconnectTCP.Start();
                }
                // The port counts as open only once a client is accepted. Until then, SendData
                // returns null.
                MPortsAlreadOpen = true;

                // Create the state object.
                StateObject state = new StateObject();
                state.workSocket = mTCP_Listener_Handler_Socket;
                // Starts the receive loop that TCP_Listen_ReadCallback continues with the same
                // state object.
                mTCP_Listener_Handler_Socket.BeginReceive(state.buffer, 0, state.buffer.Length, SocketFlags.None, new AsyncCallback(TCP_Listen_ReadCallback), state);
            }
            catch
            { }
        }

        /// <summary>
        /// Continues the accepted client's receive loop. Each data chunk restarts the inactivity
        /// timer and is reposted after processing.
        /// </summary>
        public void TCP_Listen_ReadCallback(IAsyncResult ar)
        {
            // As in the other receive paths, the timers restart on every completion, even the
            // final zero-byte one.
            ResetBufferTimer();

            ResetTerminatorTimer();

            // Retrieve the state object and the handler socket
            // from the asynchronous state object.
            StateObject state = (StateObject)ar.AsyncState;
            Socket handler = state.workSocket;

            try
            {
                // Read data from the client socket. 
                int bytesRead = handler.EndReceive(ar);

                if (bytesRead > 0)
                {
                    // Stop then Start restarts the inactivity count from this arrival.
                    if (AutoTCPListenDisconnectTimeMS != 0)
                    {
                        mTimer_AutoDisconnectTCP.Stop();
                        mTimer_AutoDisconnectTCP.Start();
                    }

                    byte[] receivedData = new byte[bytesRead];
                    // Copied out because state.buffer is reused by the next receive.
                    Array.Copy(state.buffer, receivedData, bytesRead);

                    DataPacket _dataPacket = new DataPacket()
                    {
                        Data = receivedData,
                        DeviceNickname = this.Remote1_Nickname,
                        TimeStamp = DateTime.Now
                    };

                    ProcessForMessageDetection(_dataPacket, MessageDetectionOverride.None);

                    // A new receive is posted only after processing, so chunks from this client
                    // are processed one at a time.
                    handler.BeginReceive(state.buffer, 0, state.buffer.Length, SocketFlags.None, new AsyncCallback(TCP_Listen_ReadCallback), state);

                }
                else
                {
                    //if 0 is returned, the socket and been closed remotely.
                    Console.WriteLine("Remote device has disconnected...");
                    if (ConnectionEvents != null)
                    {
                        ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.ForcedClosed, Message = "Remote device has disconnected..." });
                    }
                    // The flag is cleared and no receive is posted. The sockets stay open until
                    // CloseCommunications.
                    mPortsAlreadOpen = false;
                }
            }
            catch (ObjectDisposedException) { } //ignore when shutting down
            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionReset)
            {
                // A connection reset by the remote end is reported as its close is.
                mPortsAlreadOpen = false;
                if (ConnectionEvents != null)
                {
                    ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.ForcedClosed, Message = ex.Message });
                }
            }
            catch (SocketException) { }
        }
        #endregion

        /// <summary>
        /// Returns milliseconds since the previous call or since setup, then restarts the count.
        /// For example, calls 250 ms apart return 250.
        /// </summary>
        private long Timing_MillisecondsSinceLastDataRecieved()
        {
            long elapsedMilliseconds = mStopwatchData.ElapsedMilliseconds;

            mStopwatchData.Reset();
            mStopwatchData.Start();

            return elapsedMilliseconds;
        }

        /// <summary>
        /// Same as the data version, but for the message stopwatch.
        /// </summary>
        private long Timing_MillisecondsSinceLastMessageRecieved()
        {
            long elapsedMilliseconds = mStopwatchMessage.ElapsedMilliseconds;

            mStopwatchMessage.Reset();
            mStopwatchMessage.Start();

            return elapsedMilliseconds;
        }

        /// <summary>
        /// Buffer TImeout Check Handler.
        /// </summary>
        private void Buffer_TimeoutElapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped first so it fires once per quiet period. Each arrival restarts it.
            mTimerBufferCheck.Stop();
            // The buffer is reported but not cleared, so the same bytes can still become part of a
            // later message.
            if (mByteBufferList.Count > 0)
            {
                if (BufferHasDataTimeout != null)
                    BufferHasDataTimeout(this, mByteBufferList.ToArray());
            }
        }

        /// <summary>
        /// Runs TerminatorTimeout ms after the last arrival. Stopping first makes it fire once per
        /// silence.
        /// </summary>
        private void mTimerTerminator_Tick(object sender, EventArgs e)
        {
            mTimerTerminator.Stop();

            ProcessForMessageDetection(null, MessageDetectionOverride.SendMessageWithCurrentBufferData);
        }

        /// <summary>
        /// mTimerTerminator is created only by TerminatorTimeout, so that property must have been
        /// used before this call. The flush emits a message only in Timeout mode.
        /// </summary>
        public void SendCurrentBufferDataAsMessage()
        {
            // Stopping first keeps a pending tick from flushing the same bytes again.
            mTimerTerminator.Stop();

            ProcessForMessageDetection(null, MessageDetectionOverride.SendMessageWithCurrentBufferData);
        }

        #region Open/Close Communications
        /// <summary>
        /// Opens the communications.
        /// </summary>
        /// <returns></returns>
        public bool OpenCommunications()
        {
            // An already open transport makes the whole call return false without changing
            // anything.
            if (!MPortsAlreadOpen)
            {
                switch (mCommunicationType)
                {
                    #region Serial Port
                    case CommunicationType.Serial:
                        try
                        {
                            // SerialPort.Open throws IOException when the port is missing and
                            // UnauthorizedAccessException when it is in use. Both are reported as
                            // Error.
                            mSerialPort_Primary.Open();
                            mPortsAlreadOpen = true;
                            // The polling thread stands in for DataReceived, which Mono never
                            // raises.
                            if (mMonoRuntime)
                            {
                                SerialPort port = mSerialPort_Primary;
                                // The local copy ties the thread to this port even if setup later
                                // replaces the field. A background thread does not keep the
                                // process alive.
                                new Thread(() => Serial_ReadWhileOpen(port)) { IsBackground = true }.Start();
                            }

                            if (ConnectionEvents != null)
                            {
                                ConnectionEvents(this, new ConnectionArgs() 
                                { 
                                    connectionEventTypes = ConnectionEventTypes.Opened, 
                                    Message = "Serial Port Open: " + 
                                        mSerialPort_Primary.PortName + ", " + 
                                        mSerialPort_Primary.BaudRate.ToString() + ", " + 
                                        mSerialPort_Primary.DataBits.ToString() + ", " + 
                                        mSerialPort_Primary.Parity.ToString() + ", " + 
                                        mSerialPort_Primary.StopBits.ToString() + ", Nickname: " + 
                                        Remote1_Nickname 
                                });
                            }

                            // Opened is raised before this returns.
                            return mSerialPort_Primary.IsOpen;

                        }
                        catch (System.IO.IOException ex)
                        {
                            // The open flag stays false, so OpenCommunications may be retried.
                            if (ConnectionEvents != null)
                            {
                                ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.Error, Message = ex.Message });
                            }
                            return false;
                        }
                        catch (System.UnauthorizedAccessException ex)
                        {
                            if (ConnectionEvents != null)
                            {
                                ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.Error, Message = ex.Message });
                            }
                            return false;
                        }

                    #endregion

                    #region TCP Listen
                    case CommunicationType.TCP_Listen:
                        // No listener socket means setup has not run since the last close, and the
                        // call returns false.
                        if (mTCP_Listener_Socket != null)
                        {
                            try
                            {
                                // Bind throws SocketException when the port is in use. That is
                                // reported as ForcedClosed with the socket error code.
                                mTCP_Listener_Socket.Bind(mTCP_Local_EndPoint);
                                // Up to 100 pending connections may wait in the backlog, though
                                // only one is accepted.
                                mTCP_Listener_Socket.Listen(100);

                                mTCP_Listener_Socket.BeginAccept(new AsyncCallback(TCP_Listen_AcceptCallback), mTCP_Listener_Socket);

                                if (ConnectionEvents != null)
                                {
                                    ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.Listening, Message = "Waiting for incoming TCP connection on port " + mTCP_Local_EndPoint.Port.ToString() + "..." });
                                }

                            }
                            catch (SocketException ex)
                            {
                                if (ConnectionEvents != null)
                                {
                                    ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.ForcedClosed, Message = ex.Message, errorCode = ex.ErrorCode });
                                }
                            }
                        }
                        // Even on success this falls through to the final return false. Success is
                        // reported by the Listening event and later by Opened from the accept
                        // callback.
                        break;
                    #endregion

                    #region TCP Connect
                    case CommunicationType.TCP_Connect:
                        if (mTCP_Connect_Socket != null)
                        {
                            // BeginConnect returns at once, so Connected is normally still false
                            // at the return below. Success arrives through the Opened event
                            // from TCP_Connect_Connected. The port is marked open first and cleared
                            // there if the connect fails, which can happen before BeginConnect
                            // returns.
                            mPortsAlreadOpen = true;
                            mTCP_Connect_Socket.BeginConnect(mTCP_Remote_EndPoint, new AsyncCallback(TCP_Connect_Connected), mTCP_Connect_Socket);

                            //----Adding 1 second connect timeout----
                            mTimer_Connection = new System.Timers.Timer();
                            mTimer_Connection.Interval = 1000;
                            mTimer_Connection.Elapsed += new ElapsedEventHandler(timer_connection_Elapsed);
                            mTimer_Connection.Start();

                            return mTCP_Connect_Socket.Connected;
                        }
                        // Reached when setup produced no socket, for example after a failed lookup
                        // or a close.
                        break;
                        #endregion
                }

                #region UDP
                // UDP and CAN have no case in the switch above and are opened here.
                if (mCommunicationType == CommunicationType.UDP)
                {
                    //----Create Send/Receive Socket----
                    try
                    {
                        // Created unbound, so the bind below decides the listen address and port.
                        mUDP_Client = new UdpClient();

                        // Allows sends to broadcast addresses.
                        mUDP_Client.EnableBroadcast = true;

                        //Get Source IP and Destination IP from received packet
                        mUDP_Client.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.PacketInformation, true);

                        //If message is IPv4 Multicast - Enable Multicasting
                        if (mUDP_Local_EndPoint.Address.GetAddressBytes().Length == 4)
                        {

                            // A first byte of 224 to 239 marks the IPv4 multicast range, so only a
                            // multicast listen address joins a group. The group is joined on a
                            // socket bound to the port on every adapter, as a group address cannot
                            // be bound to. MulticastLoopback also delivers this host's own sends to
                            // the group.
                            byte[] listenAddressBytes = mUDP_Local_EndPoint.Address.GetAddressBytes();
                            if (listenAddressBytes[0] >= 224 & listenAddressBytes[0] <= 239)
                            {
                                //Lets other programs on this host listen to the same group and port.
                                mUDP_Client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                                mUDP_Client.Client.Bind(new IPEndPoint(IPAddress.Any, mUDP_Local_EndPoint.Port));
                                mUDP_Client.JoinMulticastGroup(mUDP_Local_EndPoint.Address);
                                mUDP_Client.MulticastLoopback = true;
                            }
                        }

                        // Any listen address other than a joined group is bound directly. Port 0
                        // lets the system choose a free port.
                        if (!mUDP_Client.Client.IsBound)
                            mUDP_Client.Client.Bind(new IPEndPoint(mUDP_Local_EndPoint.Address, mUDP_Local_EndPoint.Port));
                        mUDP_Receive_State = new UDPData();
                        mUDP_Receive_State.client = mUDP_Client;
                        mUDP_Receive_State.receiveSocket = mUDP_Client.Client;
                        // Only the initial value. UDP_Receive replaces it with each datagram's
                        // sender.
                        mUDP_Receive_State.remote = mUDP_Local_EndPoint;
                        if (mUDP_Client != null)
                        {

                            string remotePort = "None";
                            if (mUDP_Remote_EndPoint != null)
                                remotePort = mUDP_Remote_EndPoint.Port.ToString();
                            string remoteIP = "None";
                            if (mUDP_Remote_EndPoint != null)
                                remoteIP = mUDP_Remote_EndPoint.Address.ToString();

                            // Posted before the flag is set. The first datagram may therefore be
                            // processed before Opened is raised.
                            UDP_BeginReceive(mUDP_Receive_State);
                            mPortsAlreadOpen = true;

                            if (ConnectionEvents != null)
                            {
                                ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.Opened, Message = "UPD  - Listening: " + mUDP_Local_EndPoint.Port.ToString() + " Sending: " + remotePort + " IP: " + remoteIP });
                            }
                            return true;
                        }
                        return false;

                    }
                    catch (SocketException ex)
                    {
                        // The half-built client is closed and dropped, so the next open starts
                        // again from a new client.
                        if (mUDP_Client != null)
                        {
                            try { mUDP_Client.Close(); }
                            catch { }

                            mUDP_Client = null;
                        }
                        if (ConnectionEvents != null)
                        {
                            ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.Error, Message = "UDP Error - Could not bind to port " + mUDP_Local_EndPoint.Port.ToString() + ". Port may already be in use. (" + ex.Message + ")" });
                        }
                        return false;
                    }
                }
                #endregion

                #region CANBus
                if (mCommunicationType == CommunicationType.CAN)
                {
                    try
                    {
                        // Either failure throws into the catch below, which closes the device and
                        // raises Error.
                        if (mCanDevice == null)
                            throw new InvalidOperationException("Select a CAN device before connecting.");

                        // Opens the device with its own hardware ID.
                        if (!mCanDevice.Open(mCanDevice.HardwareID))
                            throw new InvalidOperationException("CAN device could not be opened.");

                        // Both channels get the baud rates from CAN_SetupCommunications. Each
                        // channel is enabled according to its flag on the bus.
                        mCanDevice.Configure(new List<CanChannelConfiguration>
                        {
                            new CanChannelConfiguration
                            {
                                Number = 1,
                                BaudRate = mCanDevice.Channel1BaudRate,
                                Enabled = this.mCanBus.Channel1Enabled
                            },
                            new CanChannelConfiguration
                            {
                                Number = 2,
                                BaudRate = mCanDevice.Channel2BaudRate,
                                Enabled = this.mCanBus.Channel2Enabled
                            }
                        });

                        // Set only after Open and Configure have succeeded.
                        mPortsAlreadOpen = true;

                        if (ConnectionEvents != null)
                        {
                            ConnectionEvents(this, new ConnectionArgs()
                            {
                                connectionEventTypes = ConnectionEventTypes.Opened,
                                Message = "CAN Device Open: " + mCanDevice.DeviceFriendlyName
                            });
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        // A failure while closing is appended to the original message, so one
                        // Error event carries both.
                        var message = ex.Message;

                        try
                        {
                            mCanDevice?.Close();
                        }
                        catch (Exception cleanupEx)
                        {
                            message += " Cleanup: " + cleanupEx.Message;
                        }

                        mPortsAlreadOpen = false;
                        if (ConnectionEvents != null)
                        {
                            ConnectionEvents(this, new ConnectionArgs()
                            {
                                connectionEventTypes = ConnectionEventTypes.Error,
                                Message = message
                            });
                        }

                        return false;
                    }
                }
                #endregion
            }

            // Reached when already open, for TCP listen, after a failed connect setup, and for
            // capture types, which open through PCAP_StartCapturing.
            return false;
        }

        /// <summary>
        /// Runs one second after BeginConnect. A connect that completed within that second is left
        /// alone.
        /// </summary>
        private void timer_connection_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Unsubscribing keeps this timer from running the handler again.
            mTimer_Connection.Elapsed -= new ElapsedEventHandler(timer_connection_Elapsed);
            mTimer_Connection.Stop();

            if (mTCP_Connect_Socket != null)
            {
                if (mTCP_Connect_Socket.Connected == false)
                {
                    // Closing ends the pending connect. Because the socket is not recreated,
                    // TCP_Connect_SetupCommunications must run before the next open.
                    mTCP_Connect_Socket.Close();
                    if (ConnectionEvents != null)
                    {
                        ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.ConnectionTimeout, Message = "Connection timeout..." });
                    }
                }
            }
        }
        #endregion


        private void MessageReceivedPostHandeler()
        {
            // Restarts the wait timer and clears the flag, so the send below goes out instead of
            // being queued.
            WaitOnResponse_Reset();
            mQueueSendsUntilReponse = false;

            // Only the oldest queued send goes out. Anything queued after it is discarded. For
            // example, with A, B and C queued, A is sent and B and C are dropped.
            if(SendQueue != null && SendQueue.Count > 0)
            {
                this.SendData(SendQueue.Dequeue());
                SendQueue.Clear();
            }
        }

        /// <summary>
        /// Sends the data.
        /// </summary>
        /// <param name="Data">The data.</param>
        /// <param name="AppendTerminators">if set to <c>true</c> [append terminators].</param>
        /// <returns></returns>
        public byte[] SendData(byte[] Data, bool AppendTerminators)
        {
            // With terminators, the sending start bytes, the data and the sending end bytes are
            // combined into one array before the send.
            if (AppendTerminators)
            {
                return SendData(AppendSendingTerminators(Data));
            }
            else
            {
                return SendData(Data);
            }
        }

        /// <summary>
        /// Sends the data.
        /// </summary>
        /// <param name="messagePacket">The message packet.</param>
        /// <returns></returns>
        public MessagePacket SendData(MessagePacket messagePacket)
        {
            // Data is replaced by the return value, so a queued or rejected send leaves the
            // packet's Data null.
            messagePacket.Data = SendData(messagePacket.Data);
            return messagePacket;
        }

        /// <summary>
        /// Every public SendData overload ends here. It either queues the data, refuses it, or
        /// writes it with the current transport.
        /// </summary>
        public byte[] SendData(byte[] Data)
        {
            // While queuing, data is stored before the open and null checks, so sends made with
            // the port closed, and null data, are still queued. A queued or rejected send returns
            // null. Otherwise the input comes back even if writing failed; failures are only
            // reported as ForcedClosed.
            if(mQueueSendsUntilReponse)
            {
                SendQueue.Enqueue(Data);
                return null;
            }

            if (!MPortsAlreadOpen)
            {
                return null;
            }

            if(Data == null)
                return null;

            try
            {
                switch (mCommunicationType)
                {
                    case CommunicationType.Serial:
                        // A blocking write on the serial port.
                        mSerialPort_Primary.Write(Data, 0, Data.Length);
                        break;
                    case CommunicationType.TCP_Connect:
                        // Asynchronous: the call returns before the bytes leave, and
                        // TCP_Connect_EndSend completes it. mTCP_Socket_Client is set only after
                        // a connect callback has run.
                        mTCP_Socket_Client.BeginSend(Data, 0, Data.Length, SocketFlags.None, new AsyncCallback(TCP_Connect_EndSend), mTCP_Socket_Client);
                        break;
                    case CommunicationType.TCP_Listen:
                        // Blocking send on the accepted client socket. Before a client connects
                        // this socket is null, and the catch below reports ForcedClosed.
                        mTCP_Listener_Handler_Socket.Send(Data);
                        break;
                    case CommunicationType.UDP:
                        // Without a remote endpoint nothing is sent, yet the data is still
                        // returned as if sent.
                        if (mUDP_Remote_EndPoint != null)
                        {
                            mUDP_Client.Send(Data, Data.Length, mUDP_Remote_EndPoint);
                        }
                        break;
                }
            }
            catch
            {
                // Any failure raises ForcedClosed, but the open flag is left as it was.
                if (ConnectionEvents != null)
                {
                    ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.ForcedClosed, Message = "Fatal error with communicaiton system..." });
                }

            }

            return Data;
        }


        /// <summary>
        /// Turns message bytes into text with the Utilities conversion chosen by
        /// mMessageConverterType.
        /// </summary>
        private string MessageToStringConverter(byte[] Bytes)
        {
            // A converter type without a case gives the fixed text below.
            switch (mMessageConverterType)
            {
                case MessageConverterType.Ascii:

                    return Utilities.ByteArrayToString(Bytes);

                case MessageConverterType.Hex:

                    return Utilities.ByteArrayToHexString(Bytes);

                case MessageConverterType.Binary:

                    return Utilities.ByteArrayToBinaryString(Bytes);

                default:
                    return "Converter Type Not Defined";

            }
        }


        #region Message Terminator for Sending
        /// <summary>
        /// Appends the terminators.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public byte[] AppendSendingTerminators(byte[] data)
        {
            // The order is start terminators, then data, then end terminators.
            return Utilities.ByteArrayCombine(mStartTerminatorsForSending, data, mEndTerminatorsForSending);
        }

        /// <summary>
        /// Same as the sending version, but with the reading terminators.
        /// </summary>
        public byte[] AppendReceivingTerminators(byte[] data)
        {
            return Utilities.ByteArrayCombine(mStartTerminatorsReading, data, mEndTerminatorsForReading);
        }

        /// <summary>
        /// Removes the sending terminators.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public byte[] RemoveSendingTerminators(byte[] data)
        {
            return RemoveTerminatorsBytes(data, mStartTerminatorsForSending, mEndTerminatorsForSending);
        }

        /// <summary>
        /// Strips the reading terminators with RemoveTerminatorsBytes.
        /// </summary>
        public byte[] RemoveReceivingTerminators(byte[] data)
        {
            return RemoveTerminatorsBytes(data, mStartTerminatorsReading, mEndTerminatorsForReading);
        }


        /// <summary>
        /// Removes the terminators bytes.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="startTerminators">The start terminator bytes.</param>
        /// <param name="endTerminators">The end terminator bytes.</param>
        /// <returns></returns>
        public byte[] RemoveTerminatorsBytes(byte[] data, byte[] startTerminators, byte[] endTerminators)
        {

            // A null terminator counts as empty, so that end is compared over zero bytes.
            if (startTerminators == null)
            {
                startTerminators = new byte[0];
            }

            if (endTerminators == null)
            {
                endTerminators = new byte[0];
            }

            // The start bytes are removed only when they are a prefix of the data. For example,
            // with start 02, end 03 and data 02 41 03, this step leaves 41 03.
            if (data.Length >= startTerminators.Length && Utilities.ByteArrayCompare(Utilities.ByteArraySubset(data, 0, startTerminators.Length), startTerminators))
            {
                data = Utilities.ByteArraySubset(data, startTerminators.Length, data.Length - startTerminators.Length);
            }

            // The end bytes are then removed only when they are a suffix of what remains, so 41 03
            // becomes 41. Data lacking either terminator keeps that end unchanged.
            if (data.Length >= endTerminators.Length && Utilities.ByteArrayCompare(Utilities.ByteArraySubset(data, data.Length - endTerminators.Length, endTerminators.Length), endTerminators))
            {
                data = Utilities.ByteArraySubset(data, 0, data.Length - endTerminators.Length);
            }

            return data;
        }

        #endregion

        /// <summary>
        /// None buffers a packet normally. SendMessageWithPacketDataKeepBuffer emits the packet as
        /// its own message and leaves the buffer alone. SendMessageWithCurrentBufferData is a flush
        /// with no packet. Callers pass exactly one value, and the code compares with ==.
        /// </summary>
        private enum MessageDetectionOverride { None = 1, SendMessageWithPacketDataKeepBuffer = 2, SendMessageWithCurrentBufferData = 4 }
        /// <summary>
        /// The one place where received data becomes messages. Every transport, the terminator
        /// timer and the sniffer call it, often from different threads.
        /// </summary>
        private void ProcessForMessageDetection(DataPacket dataPacket, MessageDetectionOverride messageDetectionOverride)
        {
            // PacketRecevied runs before any mode logic, so subscribers see raw packets even in
            // Script mode.
            if(PacketRecevied != null && dataPacket != null)
            {
                PacketRecevied(this, dataPacket);
            }

            //If the Packet data is not intended to be treated as part of bytebuffer, send the message now  (WINPCAP)
            if (messageDetectionOverride == MessageDetectionOverride.SendMessageWithPacketDataKeepBuffer)
            {
                MessagePacket messagePacket = new MessagePacket()
                {
                    Data = dataPacket.Data,
                    TimeStamp = dataPacket.TimeStamp,
                    SynchronousResponse = mQueueSendsUntilReponse,
                    DataPacket = dataPacket,
                    STX = this.mStartTerminatorsReading,
                    ETX = this.mEndTerminatorsForReading,
                     TreatAsPureAscii = true
                };

                if (this.MessageReceived != null)
                {
                    MessageReceived(this, messagePacket);
                }

                this.CheckForEmptyBuffer();

                this.MessageReceivedPostHandeler();


                return;
            }
            else if(dataPacket != null)
            {
                // The packet is kept for a later Timeout flush, and its bytes join the end of the
                // buffer.
                this.mlastDataPacket = dataPacket;
                // The lock guards against the Timeout flush, which takes the buffer on the timer's
                // thread.
                lock (mByteBufferList)
                    this.mByteBufferList.AddRange(dataPacket.Data);
            }
            else if (messageDetectionOverride == MessageDetectionOverride.SendMessageWithCurrentBufferData && this.ReceiveTermMode == ReceiveTermMode.Timeout && this.mlastDataPacket != null)
            {
                // A flush proceeds only in Timeout mode and only after at least one packet has
                // arrived. Every other null call ends below with just the empty-buffer check.
                dataPacket = this.mlastDataPacket;
            }
            else
            {

                // A null packet that is not a valid Timeout flush ends here with only the
                // empty-buffer check.
                this.CheckForEmptyBuffer();

                return;
            }

            #region No Termination
            // Script mode discards the buffered bytes and raises no MessageReceived. Subscribers see
            // the data only through PacketRecevied.
            if (ReceiveTermMode == ReceiveTermMode.Script)
            {
                mByteBufferList.Clear();
                this.CheckForEmptyBuffer();
                this.MessageReceivedPostHandeler();
                return;

            }
            #endregion

            #region Termination Reading

            #region..special 'Packet' message type
            // Packet mode turns each arriving packet into a message of its own. The buffer is
            // cleared, so bytes held from earlier packets are dropped.
            if (ReceiveTermMode == ReceiveTermMode.Packet)
            {
                byte[] bytes = dataPacket.Data;
                MessagePacket messagePacket = new MessagePacket()
                {
                    Data = bytes,
                    TimeStamp = dataPacket.TimeStamp,
                    SynchronousResponse = this.mQueueSendsUntilReponse,
                    DataPacket = dataPacket,
                    STX = this.mStartTerminatorsReading,
                    ETX = this.mEndTerminatorsForReading
                };

                // Clearing drops any bytes buffered before a switch to Packet mode.
                mByteBufferList.Clear();

                if (MessageReceived != null)
                {
                    MessageReceived(this, messagePacket);
                }

                this.CheckForEmptyBuffer();

                this.MessageReceivedPostHandeler();

                return;
            }
            #endregion
            #region..EOM - message terminated by buffer inactivity timeout
            else if (ReceiveTermMode == ReceiveTermMode.Timeout && messageDetectionOverride == MessageDetectionOverride.SendMessageWithCurrentBufferData)
            {
                // In Timeout mode an arriving packet matches none of these branches and is only
                // buffered. The bytes leave as one message when the terminator tick calls back
                // with no packet. An empty buffer at that point raises nothing and skips the post
                // handler, so a pending send queue stays as it is.
                if (mByteBufferList.Count > 0)
                {
                    MessagePacket messagePacket;
                    // The timer's thread takes the bytes while a receive thread may add more.
                    lock (mByteBufferList)
                    {
                        messagePacket = new MessagePacket()
                        {
                            Data = mByteBufferList.ToArray(),
                            TimeStamp = dataPacket.TimeStamp,
                            SynchronousResponse = this.mQueueSendsUntilReponse,
                            DataPacket = dataPacket
                        };

                        mByteBufferList.Clear();
                    }

                    if (MessageReceived != null)
                    {
                        MessageReceived(this, messagePacket);
                    }

                    this.CheckForEmptyBuffer();

                    this.MessageReceivedPostHandeler();

                    return;
                }
            }

            #endregion
            #region..NOM message terminated by max length
            else if (ReceiveTermMode == ReceiveTermMode.Byte_Count)
            {
                // Cuts whole messages while enough bytes remain. For example, with Term_Byte_Count
                // 4 and 10 buffered bytes, two messages of 4 bytes are raised and 2 bytes stay.
                // Each message carries the arriving packet, even if its bytes came earlier.
                while (mByteBufferList.Count >= Term_Byte_Count)
                {
                    // GetRange copies the head bytes before RemoveRange drops them.
                    byte[] bytes = mByteBufferList.GetRange(0, Term_Byte_Count).ToArray();
                    MessagePacket messagePacket = new MessagePacket()
                    {
                        Data = bytes,
                        TimeStamp = dataPacket.TimeStamp,
                        SynchronousResponse = this.mQueueSendsUntilReponse,
                        DataPacket = dataPacket,
                        STX = this.mStartTerminatorsReading,
                        ETX = this.mEndTerminatorsForReading
                    };

                    mByteBufferList.RemoveRange(0, Term_Byte_Count);

                    if (MessageReceived != null)
                    {
                        MessageReceived(this, messagePacket);
                    }
                }

                this.CheckForEmptyBuffer();

                MessageReceivedPostHandeler();

                return;
            }

            #endregion
            #region ..EOM message terminated fixed delimited or with start/stop definition
            else if ((ReceiveTermMode == ReceiveTermMode.STX_ETX_Bytes && mEndTerminatorsForReading != null) || ReceiveTermMode == ReceiveTermMode.RegEx)
            {
                // STX_ETX_Bytes runs only when end terminators are set; without them the bytes are
                // added to the buffer and no message is raised. Start terminators may be null and
                // then count as empty, so each message runs from the head of the buffer to the
                // next end terminator.
                string startTerminatorString = "";

                // The terminators are turned into text with the same one-byte-per-char encoding as
                // the buffer.
                if (mStartTerminatorsReading != null)
                {
                    startTerminatorString = mEncoding.GetString(mStartTerminatorsReading);
                }

                string endTerminatorString = "";
                if (mEndTerminatorsForReading != null)
                {
                    endTerminatorString = mEncoding.GetString(mEndTerminatorsForReading);
                }

                // The whole buffer is matched as text on each arrival, so bytes held back earlier
                // are searched again together with the new ones.
                string _byteBufferString = mEncoding.GetString(mByteBufferList.ToArray());
                MatchCollection matchedMessages;
                if (ReceiveTermMode == ReceiveTermMode.STX_ETX_Bytes)
                {
                    // Builds "(start.*?end)" from the terminator text, escaped so that terminators
                    // such as '$' or '.' match only themselves. The lazy ".*?" ends each
                    // match at the first end terminator after it. With start 02 and end 03, a
                    // buffer of 02 41 42 03 02 43 gives one message, 02 41 42 03; the trailing 02
                    // 43 stays buffered until its 03 arrives.
                    matchedMessages = Regex.Matches(_byteBufferString, "(" + Regex.Escape(startTerminatorString) + ".*?" + Regex.Escape(endTerminatorString) + ")", RegexOptions.Singleline);
                }
                else
                {
                    // RegEx mode uses the caller's pattern as given, with Singleline so that '.'
                    // also matches newline bytes.
                    matchedMessages = Regex.Matches(_byteBufferString, mRegExPatternForMessageDetection, RegexOptions.Singleline);
                }

                // Buffer position up to which earlier matches have been removed.
                int removedUpTo = 0;
                // Matches come in buffer order, which the running removal count below depends on.
                foreach (Match eachMessage in matchedMessages)
                {
                    // Empty matches are skipped. They remove nothing and raise no message.
                    if (eachMessage.Value.Length > 0)
                    {
                        // Groups[0] is the whole match. Converting it back through the same
                        // encoding restores the original bytes.
                        byte[] bytes = mEncoding.GetBytes(eachMessage.Groups[0].Value);
                        MessagePacket messagePacket = new MessagePacket()
                        {
                            Data = bytes,
                            TimeStamp = dataPacket.TimeStamp,
                            SynchronousResponse = this.mQueueSendsUntilReponse,
                            DataPacket = dataPacket,
                            STX = this.mStartTerminatorsReading,
                            ETX = this.mEndTerminatorsForReading
                        };

                        // Drops the buffer through the end of the match, with whatever came
                        // before it. Char counts equal byte counts only because mEncoding maps one
                        // byte to one char.
                        mByteBufferList.RemoveRange(0, eachMessage.Index + eachMessage.Length - removedUpTo);
                        // Later match indexes refer to the original buffer, so removedUpTo
                        // subtracts what is already gone. For example, with matches at index 2
                        // length 4 and at index 8 length 3, the first removes 6 bytes and the
                        // second removes 8+3-6 = 5.
                        removedUpTo = eachMessage.Index + eachMessage.Length;

                        if (MessageReceived != null)
                        {
                            MessageReceived(this, messagePacket);
                        }
                    }

                }

                // Raises the empty-buffer event when every buffered byte was consumed.
                this.CheckForEmptyBuffer();

                // As in Byte_Count mode, any arriving chunk releases the send queue, even one that
                // completed no message.
                MessageReceivedPostHandeler();

                return;

            }
            #endregion
            #endregion
        }

        /// <summary>
        /// Returns how many handlers are subscribed to MessageReceived, or 0 when there are none.
        /// </summary>
        public int GetMessageRecivedInvocationCount()
        {
            if (MessageReceived != null)
            {
                Delegate[] invocationlist = MessageReceived.GetInvocationList();

                return invocationlist.Length;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Closes the communications.
        /// </summary>
        public void CloseCommunications()
        {
            // Capture types have no case here. Capturing is stopped through PCAP_StopCapturing.
            switch (mCommunicationType)
            {
                case CommunicationType.Serial:
                    if (mSerialPort_Primary != null)
                    {
                        try
                        {
                            // Close errors are ignored, and Closed is still raised.
                            mSerialPort_Primary.Close();
                        }
                        catch { }
                        // The port object is kept, so the same settings can be opened again.
                        MPortsAlreadOpen = false;

                        if (ConnectionEvents != null)
                        {
                            ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.Closed, Message = "Serial port closed... (" + mSerialPort_Primary.PortName + ")" });
                        }
                    }

                    break;
                case CommunicationType.TCP_Connect:
                    if (mTCP_Connect_Socket != null)
                    {
                        try
                        {
                            // Shutdown throws on a socket that never connected. The error is
                            // ignored so that Close still runs.
                            mTCP_Connect_Socket.Shutdown(SocketShutdown.Both);
                        }
                        catch { }
                        try
                        {
                            mTCP_Connect_Socket.Close();
                        }
                        catch { }

                        if (ConnectionEvents != null)
                        {
                            ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.Closed, Message = "Connection closed..." });
                        }

                        // Setting the socket to null makes a new TCP_Connect_SetupCommunications
                        // call necessary before reopening.
                        mTCP_Connect_Socket = null;
                        MPortsAlreadOpen = false;
                    }
                    break;
                case CommunicationType.TCP_Listen:
                    // With a client connected, both the client socket and the listening socket are
                    // closed. Otherwise the listener is closed, which ends a pending accept, and so
                    // is a client socket whose remote end has already gone.
                    if (mTCP_Listener_Handler_Socket != null && mTCP_Listener_Handler_Socket.Connected)
                    {
                        mTCP_Listener_Handler_Socket.Shutdown(SocketShutdown.Both);
                        mTCP_Listener_Handler_Socket.Close();
                        mTCP_Listener_Handler_Socket = null;
                        MPortsAlreadOpen = false;
                        if (mTCP_Listener_Socket != null)
                        {
                            mTCP_Listener_Socket.Close();
                            mTCP_Listener_Socket = null;
                            MPortsAlreadOpen = false;
                        }

                        if (ConnectionEvents != null)
                        {
                            ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.Closed, Message = "Connection closed..." });
                        }
                    }
                    else if (mTCP_Listener_Socket != null)
                    {
                        mTCP_Listener_Handler_Socket?.Close();
                        mTCP_Listener_Handler_Socket = null;
                        mTCP_Listener_Socket.Close();
                        mTCP_Listener_Socket = null;
                        MPortsAlreadOpen = false;
                        if (ConnectionEvents != null)
                        {
                            ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.Closed, Message = "Waiting canceled..." });
                        }
                    }
                    break;
                case CommunicationType.UDP:
                    if (mUDP_Client != null)
                    {
                        // Closing ends the pending receive, and UDP_Receive then stops posting new
                        // ones. OpenCommunications creates a new client.
                        mUDP_Client.Close();
                    }
                    // Closed is raised even when no client had been created.
                    MPortsAlreadOpen = false;
                    if (ConnectionEvents != null)
                    {
                        ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.Closed, Message = "Connection closed..." });
                    }
                    break;

                case CommunicationType.CAN:
                    try
                    {
                        // The device object is kept, so OpenCommunications can reopen it with the
                        // same settings.
                        mCanDevice?.Close();
                    }
                    catch (Exception ex)
                    {
                        if (ConnectionEvents != null)
                        {
                            ConnectionEvents(this, new ConnectionArgs()
                            {
                                connectionEventTypes = ConnectionEventTypes.Error,
                                Message = ex.Message
                            });
                        }
                    }

                    // A close failure is reported as Error, and Closed is still raised
                    // afterwards.
                    MPortsAlreadOpen = false;
                    if (ConnectionEvents != null)
                    {
                        ConnectionEvents(this, new ConnectionArgs()
                        {
                            connectionEventTypes = ConnectionEventTypes.Closed,
                            Message = "CAN device closed... "
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true when an address in the list has the same bytes as ipa. A null list or a
        /// null address gives false, so the frame fails the filter.
        /// </summary>
        private bool ListContainsIPAddress(List<IPAddress> ipList, IPAddress ipa)
        {
            if (ipList != null)
            {
                if (ipa != null)
                {
                    for (int i = ipList.Count - 1; i >= 0; i--)
                    {
                        var ip = ipList[i];
                        if(Utilities.ByteArrayCompare(ip.GetAddressBytes(), ipa.GetAddressBytes()))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Lists the capture devices that can be opened, with their description, MAC and addresses.
        /// </summary>
        public List<PCAP_Adapter> PCAP_GetAdapters()
        {
            List<PCAP_Adapter> pcapAdapters = new List<PCAP_Adapter>();
            // The shared device list from SharpPcap.
            var devices = LibPcapLiveDeviceList.Instance;


            if (devices.Count > 0)
            {
                foreach (var liveDevice in devices)
                {
                    PCAP_Adapter thisAdapter = new PCAP_Adapter();
                    var dev = ((ICaptureDevice)liveDevice);
                    //We'll grab some attributes of the PCAP devices.
                    // Open the device for capturing
                    int readTimeoutMilliseconds = 1000;
                    // Each device is opened only long enough to read its attributes, then closed
                    // again. The Device stored in each PCAP_Adapter is closed, and
                    // PCAP_StartCapturing opens it. A device that cannot be opened, such as
                    // Linux's D-Bus and Bluetooth monitors without their services, cannot be
                    // captured on and is left out.
                    try
                    {
                        dev.Open(SharpPcap.DeviceModes.None, readTimeoutMilliseconds);
                    }
                    catch (PcapException)
                    {
                        continue;
                    }

                    thisAdapter.Device = dev;

                    //Save the device info into our DeviceInfo object.
                    thisAdapter.Description = dev.Description;
                    thisAdapter.MAC = dev.MacAddress;
                    thisAdapter.FullDescription = dev.ToString();
                    thisAdapter.IPs = new List<IPAddress>();
                    // Each address entry the capture library reports for the device is added as
                    // given.
                    foreach (SharpPcap.LibPcap.PcapAddress addr in ((LibPcapLiveDevice)dev).Addresses)
                    {
                        thisAdapter.IPs.Add(addr.Addr.ipAddress);
                    }

                    pcapAdapters.Add(thisAdapter);

                    // Closed again, so PCAP_StartCapturing must open it before capturing.
                    dev.Close();
                }
            }

            return pcapAdapters;
        }

        /// <summary>
        /// Stops a capture started by PCAP_StartCapturing. A null or stopped device is left as it
        /// is.
        /// </summary>
        public void PCAP_StopCapturing(ICaptureDevice dev)
        {
            if (dev != null)
            {
                if (dev.Started)
                {
                    try
                    {
                        // The handler is removed before stopping, so no frame arrives during or
                        // after the stop. Any error is swallowed, and then Closed is not raised.
                        dev.OnPacketArrival -= device_OnPacketArrival;
                        dev.StopCapture();

                        if (ConnectionEvents != null)
                        {
                            ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.Closed, Message = "WinPcap capture mode stopped..." });
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Starts promiscuous capture on a closed device. Each frame reaches ProcessCapturedPacket
        /// on the capture thread.
        /// </summary>
        public void PCAP_StartCapturing(ICaptureDevice dev, CommunicationType comType)
        {
            // Any type is accepted, but only LAN_Sniffer and EtherCAT_Sniffer get a filter, frame
            // processing and an Opened event.
            mCommunicationType = comType;

            mStopwatchMessage = new Stopwatch();
            mStopwatchData = new Stopwatch();

            mByteBufferList = new List<byte>();

            // Subscribed before Open and StartCapture, so no early frame is missed.
            dev.OnPacketArrival += device_OnPacketArrival;

            int readTimeoutMilliseconds = 1000;
            // The 1000 ms read timeout bounds how long a capture read waits for frames.
            dev.Open(SharpPcap.DeviceModes.Promiscuous, readTimeoutMilliseconds);

            //Define our packet capture filters();

            string filterString = "";
            if (mCommunicationType == CommunicationType.LAN_Sniffer)
            {
                if (SnifferProtocol == Lan_Protocol.UDP)
                {
                    // pcap filter syntax gives "and" and "or" equal precedence, read left to
                    // right, so this means "(ip and udp) or icmp". ICMP passes in every LAN_Sniffer
                    // setting.
                    filterString = "ip and udp or icmp";
                }
                else if (SnifferProtocol == Lan_Protocol.TCP)
                {
                    filterString = "ip and tcp or icmp";
                }
                else if (SnifferProtocol == Lan_Protocol.TCP_UDP)
                {
                    filterString = "(ip and (udp or tcp)) or icmp";
                }
                else
                {
                    filterString = "icmp";
                }

            }

            if (mCommunicationType == CommunicationType.EtherCAT_Sniffer)
            {
                // EtherCAT mode captures only frames whose EtherType field has this value.
                filterString = "ether proto 0x88a4";
            }

            // Other types leave the filter string empty.
            dev.Filter = filterString;
            dev.StartCapture();
            if (mCommunicationType == CommunicationType.LAN_Sniffer && ConnectionEvents != null)
            {
                ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.Opened, Message = "WinPcap LAN capture mode started..." });
            }

            if (mCommunicationType == CommunicationType.EtherCAT_Sniffer && ConnectionEvents != null)
            {
                ConnectionEvents(this, new ConnectionArgs() { connectionEventTypes = ConnectionEventTypes.Opened, Message = "WinPcap EtherCAT capture mode started..." });
            }

        }

        /// <summary>
        /// Filled by SendData while queuing and emptied by MessageReceivedPostHandeler, which sends
        /// only the first entry.
        /// </summary>
        private Queue<byte[]> SendQueue = new Queue<byte[]>();
        /// <summary>
        /// While true, SendData queues data instead of sending it. A message or the wait timer
        /// clears it.
        /// </summary>
        private bool mQueueSendsUntilReponse;
        /// <summary>
        /// All logs every parsed captured frame. Selected_IP logs only frames that pass the IP
        /// filters.
        /// </summary>
        private PacketLogging_Options mPacketLogging_Options;

        //This device captures any packet that is sent/received by our device
        private void device_OnPacketArrival(object sender, PacketCapture e)
        {
            // Parses and processes each frame on the capture thread.
            ProcessCapturedPacket(e.GetPacket());
        }

        /// <summary>
        /// Returns the first layer of type T inside the parsed frame, or null when there is none.
        /// </summary>
        private static T ExtractPacket<T>(Packet packet) where T : Packet
        {
            return packet.Extract<T>();
        }

        //IP v4 Addresses Defined Here
        public IPAddress Device1IP;
        /// <summary>
        /// Device1IP and Device2IP are compared with each captured frame's source address to pick a
        /// nickname. Both are read for every ICMP, TCP and UDP frame that reaches that step, so
        /// both need values before LAN capture.
        /// </summary>
        public IPAddress Device2IP;

        /// <summary>
        /// Chooses the capture filter and which transport branches below process frames. ICMP is
        /// handled in every setting.
        /// </summary>
        public Lan_Protocol SnifferProtocol;

        /// <summary>
        /// Thin flag readers used to build the SYN, ACK and FIN text.
        /// </summary>
        private static bool TcpAck(TcpPacket packet)
        {
            return packet.Acknowledgment;
        }

        private static bool TcpSyn(TcpPacket packet)
        {
            return packet.Synchronize;
        }

        private static bool TcpFin(TcpPacket packet)
        {
            return packet.Finished;
        }

        //Main WinPcap packet extract
        private void ProcessCapturedPacket(RawCapture captured)
        {


            //Local vars used during the process phase
            DateTime receivedTime = captured.Timeval.Date.ToLocalTime();

            // Stays empty when the source matches neither device address.
            string deviceNickname = "";

            try
            {
                // The frame is parsed according to its link type. Any failure in what follows is
                // swallowed by the catch at the end, and the frame is then dropped.
                Packet p = Packet.ParsePacket(captured.LinkLayerType, captured.Data);

                // All logs every parsed frame before any filter. Selected_IP logs
                // frames that pass the IP filters, before the port check.
                if (mCommunicationType == CommunicationType.LAN_Sniffer)
                {
                    //Log the individual packet if the logging is set to "All Packets"
                    if (mPacketLogging_Options == PacketLogging_Options.All)
                        ipPacketLogging(p, receivedTime);

                    // Looks two layers below the link layer, which for an Ethernet frame is the
                    // layer IP carries.
                    if (p.PayloadPacket.PayloadPacket is IcmpV4Packet)
                    {
                        IcmpV4Packet icmpV4 = ExtractPacket<IcmpV4Packet>(p);
                        IPPacket ipPacket = (IPPacket)icmpV4.ParentPacket;
                        IPAddress recSource;
                        IPAddress recDestination;
                        recSource = ipPacket.SourceAddress;
                        recDestination = ipPacket.DestinationAddress;

                        // A ping is reported only when both IP filters pass and ShowPings is on.
                        // Port filters do not apply.
                        if ((
                            (ListContainsIPAddress(mDestinationIpFilters, recDestination)) & (ListContainsIPAddress(mSourceIpFilters, recSource))) & (mShowPings))
                        {

                            // Device2IP is checked second, so it wins when both device addresses
                            // are the same.
                            if (Utilities.ByteArrayCompare(recSource.GetAddressBytes(), Device1IP.GetAddressBytes()))
                                deviceNickname = Remote1_Nickname;

                            if (Utilities.ByteArrayCompare(recSource.GetAddressBytes(), Device2IP.GetAddressBytes()))
                                deviceNickname = Remote2_Nickname;

                            // The message text is the ICMP type and code, not the ICMP payload.
                            byte[] payloadData = Utilities.StringToByteArray(icmpV4.TypeCode.ToString());

                            DataPacket dataPacket = new DataPacket()
                            {
                                SourceIP = recSource,
                                DestinationIP = recDestination,
                                Data = payloadData,
                                DeviceNickname = deviceNickname,
                                TimeStamp = receivedTime
                            };

                            // Sent as a message of its own, so ping text never mixes into buffered
                            // stream bytes.
                            this.ProcessForMessageDetection(dataPacket, MessageDetectionOverride.SendMessageWithPacketDataKeepBuffer);

                        }
                    }
                    else if (p.PayloadPacket.PayloadPacket is TcpPacket)
                    {
                        // TCP frames are dropped unless TCP or TCP_UDP is selected.
                        if ((SnifferProtocol == Lan_Protocol.TCP) || (SnifferProtocol == Lan_Protocol.TCP_UDP))
                        {
                            TcpPacket tcp = null;
                            tcp = ExtractPacket<TcpPacket>(p);
                            IPPacket ipPacket = (IPPacket)tcp.ParentPacket;


                            int sPort = tcp.SourcePort;
                            int dPort = tcp.DestinationPort;
                            byte[] payloadData = tcp.PayloadData;

                            IPAddress recSource = ipPacket.SourceAddress;
                            IPAddress recDestination = ipPacket.DestinationAddress;

                            if (Utilities.ByteArrayCompare(recSource.GetAddressBytes(), Device1IP.GetAddressBytes()))
                            {
                                deviceNickname = Remote1_Nickname;

                            }
                            if (Utilities.ByteArrayCompare(recSource.GetAddressBytes(), Device2IP.GetAddressBytes()))
                                deviceNickname = Remote2_Nickname;

                            #region Handle Port/IP Filtering
                            // Both the source and destination must pass before logging or port
                            // checks.
                            if (ListContainsIPAddress(mDestinationIpFilters, recDestination) && ListContainsIPAddress(mSourceIpFilters, recSource))
                            {

                                if (mPacketLogging_Options == PacketLogging_Options.Selected_IP)
                                    ipPacketLogging(p, receivedTime);

                                // Either port matching is enough. For example, a reply from a
                                // filtered server port passes by its source port.
                                if (mDestinationPortsFilters.Contains(dPort) || mSourcePortsFilters.Contains(sPort))
                                {

                                    // Payload bytes go through normal buffering, so TCP data seen
                                    // on the wire is split by ReceiveTermMode like a direct
                                    // connection.
                                    if ((payloadData != null) && (payloadData.Length != 0))
                                    {
                                        this.ResetTerminatorTimer();

                                        DataPacket dataPacket = new DataPacket()
                                        {
                                            SourceIP = recSource,
                                            DestinationIP = recDestination,
                                            SourcePort = sPort,
                                            DestinationPort = dPort,
                                            Data = payloadData,
                                            DeviceNickname = deviceNickname,
                                            TimeStamp = receivedTime
                                        };

                                        this.ResetBufferTimer();

                                        this.ProcessForMessageDetection(dataPacket, MessageDetectionOverride.None);

                                    }
                                    else if ((TcpAck(tcp) || TcpSyn(tcp) || TcpFin(tcp)) && this.mShowSynAckFin)
                                    {
                                        List<string> flagData = new List<string>();

                                        // SYN without ACK gives "Syn (Port:N)" with the
                                        // destination port. SYN with ACK gives "Syn,Ack". A plain
                                        // ACK gives "Ack", and FIN with ACK gives "Ack,Fin".
                                        if (TcpSyn(tcp) && !TcpAck(tcp))
                                            flagData.Add("Syn (Port:" + dPort.ToString() + ")");
                                        if (TcpSyn(tcp) && TcpAck(tcp))
                                            flagData.Add("Syn");
                                        if (TcpAck(tcp))
                                            flagData.Add("Ack");
                                        if (TcpFin(tcp))
                                            flagData.Add("Fin");

                                        // The flag names are joined with commas into the message
                                        // bytes.
                                        payloadData = Utilities.StringToByteArray(String.Join(",", flagData.ToArray()));

                                        DataPacket dataPacket = new DataPacket()
                                        {
                                            SourceIP = recSource,
                                            DestinationIP = recDestination,
                                            SourcePort = sPort,
                                            DestinationPort = dPort,
                                            Data = payloadData,
                                            DeviceNickname = deviceNickname,
                                            TimeStamp = receivedTime
                                        };

                                        // Flag messages bypass the buffer so that they do not
                                        // split or join payload messages.
                                        this.ProcessForMessageDetection(dataPacket, MessageDetectionOverride.SendMessageWithPacketDataKeepBuffer);

                                    }

                                }
                            }
                            #endregion
                        }
                    }
                    else if (p.PayloadPacket.PayloadPacket is UdpPacket)
                    {
                        // UDP frames are dropped unless UDP or TCP_UDP is selected.
                        if (SnifferProtocol == Lan_Protocol.UDP || SnifferProtocol == Lan_Protocol.TCP_UDP)
                        {
                            IPPacket ipPacket = null;
                            UdpPacket udp = ExtractPacket<UdpPacket>(p);

                            ipPacket = (IPPacket)udp.ParentPacket;

                            int sPort = udp.SourcePort;
                            int dPort = udp.DestinationPort;
                            byte[] payloadData = udp.PayloadData;
                            IPAddress recSource = ipPacket.SourceAddress;
                            IPAddress recDestination = ipPacket.DestinationAddress;


                            //Device Nickname
                            if (Utilities.ByteArrayCompare(recSource.GetAddressBytes(), Device1IP.GetAddressBytes()))
                                deviceNickname = Remote1_Nickname;

                            if (Utilities.ByteArrayCompare(recSource.GetAddressBytes(), Device2IP.GetAddressBytes()))
                                deviceNickname = Remote2_Nickname;

                            #region Handle Destination IP Filtering
                            // As for TCP, both IP filters must pass before logging and port
                            // checks.
                            if (ListContainsIPAddress(mDestinationIpFilters, recDestination) && ListContainsIPAddress(mSourceIpFilters, recSource))
                            {
                                if (mPacketLogging_Options == PacketLogging_Options.Selected_IP)
                                    ipPacketLogging(p, receivedTime);

                                if (mDestinationPortsFilters.Contains(dPort) || mSourcePortsFilters.Contains(sPort))
                                {

                                    // Datagrams with no payload are ignored. No text message is
                                    // made for them.
                                    if ((payloadData != null) && (payloadData.Length != 0))
                                    {
                                        DataPacket dataPacket = new DataPacket()
                                        {
                                            SourceIP = recSource,
                                            DestinationIP = recDestination,
                                            SourcePort = sPort,
                                            DestinationPort = dPort,
                                            Data = payloadData,
                                            DeviceNickname = deviceNickname,
                                            TimeStamp = receivedTime
                                        };

                                        this.ResetTerminatorTimer();

                                        this.ResetBufferTimer();

                                        this.ProcessForMessageDetection(dataPacket, MessageDetectionOverride.None);

                                    }

                                }
                            }
                            #endregion
                        }

                    }
                }


                // Walks the frame payload after its first two bytes as a sequence of datagrams,
                // each with a 10-byte header, data and a 2-byte counter.
                if (mCommunicationType == CommunicationType.EtherCAT_Sniffer)
                {
                    var elt = Utilities.ByteArraySubset(p.PayloadData, 0, 2);
                    var data = Utilities.ByteArraySubset(p.PayloadData, 2, p.PayloadData.Length - 2);
                    int offset = 0;
                    while (offset < data.Length)
                    {
                        ushort header_length = 10;
                        ushort wkc_length = 2;
                        // The length comes from bytes 6 and 7 of the header, read in machine byte
                        // order, with the low 11 bits kept. For example, bytes 05 80 read
                        // little-endian give 0x8005, which masks to 5.
                        ushort length = (ushort)(BitConverter.ToUInt16(Utilities.ByteArraySubset(Utilities.ByteArraySubset(data, offset, header_length), 6, 2), 0) & 0b0000011111111111);
                        // The data starts right after the 10-byte header.
                        var datagram = Utilities.ByteArraySubset(data, offset + header_length, length);
                        var command = Utilities.ByteArraySubset(data, offset, 1)[0];
                        // The counter follows the data directly.
                        var wkc = BitConverter.ToUInt16(Utilities.ByteArraySubset(data, offset + header_length + length, wkc_length), 0);
                        // A datagram whose first byte is 7 and whose counter is not 0 is reported
                        // as text with the counter value.
                        if (command == 7 && wkc != 0)
                        {
                            SendDirectStringMessage(wkc.ToString() + " slave(s) found on bus", deviceName: "EtherCAT");
                        }
                        // Steps over header, data and counter. For example, a length of 5 advances
                        // 10+5+2 = 17 bytes.
                        offset = offset + header_length + length + wkc_length;
                    }

                }

            }
            catch { }
        }

        /// <summary>
        /// Wraps text in a broadcast-addressed packet and emits it as a message of its own, leaving
        /// the buffer untouched.
        /// </summary>
        private void SendDirectStringMessage(string message, string deviceName)
        {
            DataPacket dataPacket = new DataPacket()
            {
                SourceIP = IPAddress.Broadcast,
                DestinationIP = IPAddress.Broadcast,
                SourcePort = 0,
                DestinationPort = 0,
                Data = Utilities.StringToByteArray(message),
                DeviceNickname = deviceName,
                TimeStamp = DateTime.Now
            };

            this.ProcessForMessageDetection(dataPacket, MessageDetectionOverride.SendMessageWithPacketDataKeepBuffer);
        }

        /// <summary>
        /// Acts only once BufferCheckTimeout has created the timer. Until then, arrivals start no
        /// buffer checks.
        /// </summary>
        private void ResetBufferTimer()
        {
            if (mTimerBufferCheck != null)
            {
                mTimerBufferCheck.Stop();
                // The interval is read again, so a change to BufferCheckTimeout applies from the
                // next arrival.
                mTimerBufferCheck.Interval = this.BufferCheckTimeout;
                mTimerBufferCheck.Start();
            }
        }

        private void CheckForEmptyBuffer()
        {
            //Check to see if our incoming buffer is empty and raise a buffer timeout event()
            if (mByteBufferList.Count == 0)
            {
                // Also raised with an empty array, so subscribers can tell "buffer emptied" from
                // "data timed out" by the array length.
                if (BufferHasDataTimeout != null)
                    BufferHasDataTimeout(this, mByteBufferList.ToArray());
            }
        }

        /// <summary>
        /// Acts only in Timeout mode, and only after TerminatorTimeout was read or set, since the
        /// timer is created there. Restarting on each arrival means the tick comes
        /// TerminatorTimeout ms after the last bytes, which ends the message.
        /// </summary>
        private void ResetTerminatorTimer()
        {
            if (ReceiveTermMode == ReceiveTermMode.Timeout && mTimerTerminator != null)
            {

                mTimerTerminator.Stop();
                // The period is read again on each arrival, so a changed TerminatorTimeout applies
                // from the next message.
                mTimerTerminator.Period = this.TerminatorTimeout;
                mTimerTerminator.Start();
            }
        }

        /// <summary>
        /// Resolves this host's own name through DNS and joins its IPv4 addresses with ", ". No
        /// IPv4 address gives an empty string.
        /// </summary>
        public string GetLocalIpAddressesAsString()
        {
            string addresses = "";
            IPHostEntry host;
            // Dns.GetHostEntry throws SocketException when the name cannot be resolved.
            host = Dns.GetHostEntry(Dns.GetHostName());

            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    addresses = addresses + ip.ToString() + ", ";
                }
            }

            // Trims the separator left after the last address.
            if (addresses.EndsWith(", "))
            {
                addresses = addresses.Substring(0, addresses.Length - 2);
            }

            return addresses;
        }

        /// <summary>
        /// Same lookup as the string version, but returns the IPv4 addresses as separate strings.
        /// </summary>
        public List<string> GetLocalIpAddressesAsListOfStrings()
        {
            List<string> addresses = new List<string> { };
            IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());

            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    addresses.Add(ip.ToString());
                }
            }
            return addresses;
        }

        /// <summary>
        /// Pairs a datagram length with its bytes. Both properties are private to this class.
        /// </summary>
        private class EcatDatagram
        {
            private UInt16 Length { get; set; }
            private byte[] Data { get; set; }
        }
    }
}
