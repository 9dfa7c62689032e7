/*
 * Holds the settings of one simulator session in a single object that a property grid edits and
 * that is written to and read back from XML. The constructor first installs a dynamic type
 * descriptor for the instance. It then assigns defaults for each connection type, message framing,
 * message window display and the starter script, so any value a loaded file leaves out keeps the
 * default set here. Attributes on each property supply the grid category, caption, help text,
 * editor and converter. XmlIgnore, ShouldSerialize and DefaultValue decide what reaches the saved
 * file. Five properties raise PropertyChanged when assigned; the rest are plain auto-properties
 * that notify nobody.
 */
using Common;
using System;
using System.Xml.Serialization;
using System.IO.Ports;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using DynamicTypeDescriptor;
using System.Windows.Forms;
using Common_UI;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;


namespace Common_DataTypes
{
    /// <summary>
    /// Implements INotifyPropertyChanged, but only five setters raise the event:
    /// Communication_Type, PacketLogging_Options, Send_Start_Chars, Receive_Start_Chars and
    /// Auto_Respond. Assigning any other property, including AI_ApiKey and AI_Model despite their
    /// backing fields, changes state silently, so code that reacts through this event sees only
    /// those five.
    /// </summary>
    public class CommunicationSimulatorSettings : INotifyPropertyChanged    
    {
        /// <summary>
        /// A public field, so XmlSerializer would write it just like a property; XmlIgnore keeps
        /// the descriptor out of saved files. The constructor fills it from
        /// ProviderInstaller.Install(this).
        /// </summary>
        [XmlIgnore]
        public DynamicCustomTypeDescriptor m_dctd;

        /// <summary>
        /// Backing fields for AI_Model and AI_ApiKey. They start as empty text rather than null,
        /// and both setters turn null into empty text, so reading either property never yields
        /// null.
        /// </summary>
        private string mAiModel = "";
        private string mAiApiKey = "";

        /// <summary>
        /// Parameterless constructor, which XmlSerializer also calls before it copies file values
        /// over these defaults. No PropertyChanged handler can be attached yet, so the notifying
        /// setters used below raise nothing during construction.
        /// </summary>
        public CommunicationSimulatorSettings()
        {
            // Runs before any property is assigned, so the descriptor exists for this instance
            // from the start; the returned descriptor is kept in m_dctd.
            m_dctd = ProviderInstaller.Install(this);

            BlankLineAfter = CRPoints.Remote;
            Local_Nickname = "Local";
            Communication_Type = CommunicationType.Serial;
            Message_Window_Converter = MessageWindowConverter.Ascii;
            // Starter script every new simulator carries. It is a verbatim string, so each doubled
            // quote inside stands for one quote in the script source. The script class implements
            // four interfaces and gives each hook a pass-through or empty body. PacketReceived
            // returns null to signal that no full message has arrived yet. PreAutoResponseHandler
            // returns null so the auto response grid still looks for a match. MessageReceived,
            // PostAutoResponseHandler and SendingBytesManipulationScript return their input
            // unchanged. For bytes 0x41 0x42, MessageWindowConverter returns the trimmed Helpers
            // text, then 41-42, then Length:2, joined with slashes.
            ScriptingCode = new ScriptingHandlerSystem.ScriptWrapper 
            { 
#region script
ScriptCode = @"using System;
using System.Collections.Generic;
using System.Text;
using Common;
using Common_DataTypes;
using MessageHandlerSystem;

//Use the static class ""Helpers"" for common tasks like converting bytes to strings...
//Use ""Break();"" for debugging with visual studio or SharpDevelop http://www.icsharpcode.net/OpenSource/SD/Download/

class SimulatorScripting : IMessageWindowConverters, ISendBoxConverters, IAutoResponseScripting, IStartStopNotification
{

	//Called after the simulator file has successfully loaded
	public void SimulatorFileLoaded()
	{
		
	}
	
	//Called once the network connection is made to remote device or COM port has been opened
	public void SimulatorConnected()
	{
		
	}
	
	//Called once the network connection is broken to remote device or COM port has been closed
	public void SimulatorDisconnected()
	{
		
	}
	
	//Called as each chuck of data arrives from the .NET framework to allow the users script to determine when full message has been received.
	//Message termination mode must be set to ""Script""
	public MessagePacket PacketReceived(DataPacket dataPacket)
	{
		//EXAMPLE MessagePacket
		//MessagePacket messagePacket = new MessagePacket();
		//messagePacket.Data = dataPacket.Data;
		//messagePacket.DataPacket = dataPacket;
		//messagePacket.TimeStamp = dataPacket.TimeStamp;
		//return messagePacket;	

		return null; //return null if script has not yet detected a full message 
	}
	
	//Called just after a full message is detected. Allows manipulation of the received message packet before further processing.
	public MessagePacket MessageReceived(MessagePacket messagePacket)
	{
		return messagePacket; 
	}
	
	//Called any time something tries to write to message window. Allows the manipulation of what is to be writen to the message window.
	public string MessageWindowConverter(byte[] data)
	{
		//Example of how to make a custom message for message window
		if (data != null && data.Length > 0)
		{
			string BytesAsString = Helpers.ByteArrayToString(data);
			string BytesAsHexString = BitConverter.ToString(data);
			string BytesLengthAsString = data.Length.ToString();

			return BytesAsString.Trim() + "" / "" + BytesAsHexString + "" / Length:"" + BytesLengthAsString;

		}

		return """";
	}

	//Called when the user clicks the send button
	//Send Box converter mode must be set to ""Script""
	public byte[] SendBoxConverter(string text)
	{
		return Helpers.StringToByteArray(text);
	}

	//Called just before Auto Response System
	public byte[] PreAutoResponseHandler(MessagePacket messagePacket)
	{
		// Returning ""null"" means auto reponse grid will still check for match
		// Returning a array of bytes will bypassing auto reponse grid, it is considered handled
		
		return null; 
	}

	//Called just after Auto Response Systems 
	public byte[] PostAutoResponseHandler(byte[] data)
	{
		return data;
	}

	//Called just before data is sent
	public byte[] SendingBytesManipulationScript(byte[] data)
	{
		return data;
	}
	
	//Called when the user click/unclicks the play button on the tool bar
	public void UserPressedStartStopToolbarButton(StartStopNotification notification)
	{
		
	}

	//Called only if a debugger is attached
    //Place this in your code to allow debugger to connect
	public void Break()
	{
		if(System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
	}

}"
#endregion
            };
            // Message window starts with whitespace exposed and nicknames shown.
            Show_Whitespace = true;
            Show_Nicknames = true;
            Show_Date = false;
            Notes = "";

            // Each table and list is created here, so code working with a fresh instance finds
            // empty collections rather than null.
            Autoresponses = new AutoResponseLines();
            SelectedSeqIndex = 0;
            Sequences = new Sequences();
            CommandsAndResponses = new CommandsAndResponses();

            FilterSystemEnabled = false;
            FilterRules = new FilterRuleLines();
            FilteringMode = FilterSystemMode.Blacklist;

            Device_Commands = new DeviceCommands();

            // Sharing variables over multicast stays off until the user turns it on.
            VariableMulticast = false;

            // CAN Settings
            CAN_Device_ID = "";
            // Both CAN channels start enabled at 500000 with no descriptor file. The baud values
            // are strings, not numbers, so any reader must parse them.
            CAN_Channel_1_Enabled = true;
            CAN_Channel_1_Baud = "500000";
            CAN_Channel_1_Descriptor_File = "";
            CAN_Channel_2_Enabled = true;
            CAN_Channel_2_Baud = "500000";
            CAN_Channel_2_Descriptor_File = "";
            // A fresh CanBus is created, so the property is not null on a new instance.
            CanBus = new CanCommunication.CanBus();

            //LAN Sniffer Settings
            Device1_As_Destination = true;
            // Each sniffed device starts visible both as source and as destination, so traffic in
            // both directions is shown.
            Device1_As_Source = true;
            Device1_IP = "192.168.1.100";
            Device1_Nickname = "Device1";
            Device2_As_Destination = true;
            Device2_As_Source = true;
            Device2_IP = "192.168.1.101";
            Device2_Nickname = "Device2";


            // Message Termination
            Buffer_Timeout = 500;
            AutoTCPListenDisconnectTimeMS = 0;
            Bracket_DataType = BracketDataType.Decimal;
            // Terminators use bracket notation. Because Bracket_DataType was set to Decimal just
            // above, <13> names byte 13, which the descriptions call CR. Under Hex, the same text
            // would name 0x13, which is decimal 19.
            Receive_End_Chars = "<13>";
            Receive_End_Timeout = 250;
            Receive_Start_Chars = "";
            Send_End_Chars = "<13>";
            Send_Start_Chars = "";
 
            // TCP Connect
            TCP_Remote_IP = "127.0.0.1";
            // TCP defaults to the local machine on port 10000. Per its description, TCP_Port is
            // the remote port when connecting and the local port when listening.
            TCP_Port = 10000;
            TCP_Remote_Nickname = "Remote";

            // TCP MITM
            TCP_MITM_Device1_Nickname = "Device1";
            // MITM listens for Device 1 on port 10000 and connects to Device 2 on the local
            // machine at port 10001.
            TCP_MITM_Device1_Listen_Port = 10000;
            TCP_MITM_Device2_Nickname = "Device2";
            TCP_MITM_Device2_Connection_IP = "127.0.0.1";
            TCP_MITM_Device2_Connection_Port = 10001;

            // Heartbeat starts disabled with an empty message. It repeats every 5000 ms and waits
            // up to 100 ms for a response, and its messages are shown when enabled.
            Heartbeat_Enabled = false;
            Heartbeat_Message = "";
            Heartbeat_Message_Repeat_Time = 5000;
            Heartbeat_Message_Timeout = 100;
            Heartbeat_Show_Messages = true;

            // UDP
            UDP_Receive_Port = 10000;
            // UDP starts with the remote and receive ports both at 10000, and with the local
            // adapter value that the UDP_Local_IP description says lets the OS choose.
            UDP_Remote_IP = "255.255.255.255";
            UDP_Destination_Port = 10000;
            UDP_Remote_Nickname = "Remote";
            UDP_Local_IP = "0.0.0.0";
            // Goes through the combined UDP_Show_IP setter, which clears both UDP_PrintSenderIP
            // and UDP_PrintDestinationIP. UDP_PrintLocalAdapterIP is not touched and keeps the
            // bool default of false.
            UDP_Show_IP = false;

            // Termination
            Termination_ByteCount = 1;
            // Byte-count detection starts at 1. The regex .* matches at the start of any input,
            // even empty input.
            MessageDetection_RegEx = ".*";

            // Sniffer
            TCP_Sniffer_Port = 10000;
            TCP_Sniffer_Port_As_Destination = true;
            TCP_Sniffer_Port_As_Source = true;
            Sniffer_ShowPings = true;
            Sniffer_ShowSynAckFins = false;
            // The property has the same name as its enum type, so C# resolves
            // PacketLogging_Options.None on the right-hand side to the enum member. The assignment
            // goes through the notifying setter, but no handler exists yet.
            PacketLogging_Options = PacketLogging_Options.None;
            EtherCAT_Sniffer_DefaultLocalAdapterIP = "";

            // Message Window
            Timestamp_Messages = true;
            Show_Date = true;

            //Send Box
            RepeatValue = 1;

            // Serial
            // Serial 1
            Serial_Port_Name = "COM1";
            Serial_Remote_Nickname = "Remote";
            // The primary port starts as COM1 at 9600 baud with 8 data bits, no parity, one stop
            // bit and no handshake. The second port gets only a name and a nickname here.
            Serial_BaudRate = 9600;
            Serial_DataBits = 8;
            Serial_Handshake = Handshake.None;
            Serial_Parity = Parity.None;
            Serial_StopBits = StopBits.One;

            // Serial 2
            Serial2_Port_Name = "COM2";
            Serial2_Remote_Nickname = "Remote2";

            //File Version
            XMLFileVersion = "1.0.1";
            // These are the values of a new instance. When a loaded file carries these elements,
            // XmlSerializer replaces them, so after loading XMLFileVersion reports the file's
            // text.
            SimulatorVersion = "Unknown";

            //Receive End Mode
            Receive_End_Mode = ReceiveTermMode.Disabled;

            //Init Variable Values
            InitVariableValues = new BindingList<AutoResponseStaticVariable>();

        }


        /// <summary>
        /// Holds the user's script source. The constructor fills it with the starter template shown
        /// above.
        /// </summary>
        public ScriptingHandlerSystem.ScriptWrapper ScriptingCode { get; set; }
        /// <summary>
        /// Declared as float, so fractional repeat values can be stored; the constructor starts it
        /// at 1.
        /// </summary>
        public float RepeatValue { get; set; }       




        #region Simulator Settings


        /// <summary>
        /// Backing field for the notifying property below. The setter writes this field before
        /// raising the event, so a handler that reads Communication_Type sees the new value.
        /// </summary>
        CommunicationType mCommunication_Type;
        /// <summary>
        /// The Id attribute carries two numbers. In this class, the second number is shared by
        /// every property in one category (1 here, 10 for the primary serial port, 9999 for AI
        /// Agent), while the first differs between the properties of that category.
        /// </summary>
        [DynamicTypeDescriptor.Id(1, 1)]
        [Category("Simulator Settings"),
        DisplayName("Communication Type"),
        Description("Serial = Communicate via serial ports\n" +
                    "Serial_Sniffer = Monitor two serial devices with EZTap Hardware\n" +
                    "Serial_MITN = Montior two serial devices by becoming a man in the middle using two local COM ports\n" +
                    "TCP_Connect = Act as a TCP Client\n" +
                    "TCP_Listen = Act as a TCP Server\n" +
                    "LAN_Sniffer = Monitor two LAN devices using a HUB or Switch with a mirrored port\n" +
                    "LAN_MITM = Montior two LAN devices by becoming a man in the middle using only a local network port\n" +
                    "UDP = Communicate via UDP\n" +
                    "CAN = Read and Write CAN messages with a ValueCAN3 device.")]
        public CommunicationType Communication_Type
        {
            get { return mCommunication_Type; }
            set
            {
                mCommunication_Type = value;
                // Raises the event on every assignment, even when the new value equals the old
                // one, so handlers must tolerate repeats.
                if (this.PropertyChanged != null)
                {

                    // The property name is passed as a literal string; renaming the property
                    // without also changing this string leaves listeners matching the old name.
                    PropertyChanged(this, new PropertyChangedEventArgs("Communication_Type"));

                }

            }
        }


        /// <summary>
        /// Not assigned in the constructor, so file logging starts off.
        /// </summary>
        [DynamicTypeDescriptor.Id(2, 1)]
        [Category("Simulator Settings"),
        DisplayName("Log to File"),
        Description("Turn on and off Logging to text file.")]
        public Boolean Log_To_File { get; set; }


        /// <summary>
        /// Edited through Common_UI's MemoEditorUI. The constructor sets it to empty text rather
        /// than null.
        /// </summary>
        [DynamicTypeDescriptor.Id(3, 1)]
        [Category("Simulator Settings"),
        DisplayName("Notes"),
        Editor(typeof(Common_UI.Common_UI.MemoEditorUI), typeof(UITypeEditor)),
        Description("This is place to put note about this simulator. These note will be written to the window on load of file.")]        
        public string Notes { get; set; }

        [DynamicTypeDescriptor.Id(5, 1)]
        [Category("Simulator Settings"),
        DisplayName("Local Nickname"),
        Description("This will replace the word LOCAL in message window")]
        public string Local_Nickname { get; set; }


        [DynamicTypeDescriptor.Id(6, 1)]
        [Category("Simulator Settings"),
        DisplayName("Extra Blank Line After"),
        Description("This will replace the word LOCAL in message window")]
        public CRPoints BlankLineAfter { get; set; }

        /// <summary>
        /// Decides how numbers inside angle brackets are read, so it also decides which bytes
        /// Send_End_Chars, Receive_End_Chars and the start strings name. Changing it without
        /// rewriting those strings changes the bytes actually framed.
        /// </summary>
        [DynamicTypeDescriptor.Id(7, 1)]
        [Category("Simulator Settings"),
        DisplayName("Whitespace Code Type"),
        Description("Interpreted characters inside < > brackets as Decimal or Hex")]
        public BracketDataType Bracket_DataType { get; set; }

        
        [DynamicTypeDescriptor.Id(8, 1)]
        [Category("Simulator Settings"),
        DisplayName("Variable Multicasting"),
        Description("Share variables between applications on local machine via multicast UDP 224.0.0.200:20000")]
        public Boolean VariableMulticast { get; set; }


        /// <summary>
        /// The two version strings have no grid attributes, but they are public read/write, so
        /// XmlSerializer saves them with the rest.
        /// </summary>
        public String XMLFileVersion { get; set; }

        public string SimulatorVersion { get; set; }

        #endregion

        #region Serial Port Settings
        // Serial 1
        [DynamicTypeDescriptor.Id(6, 10)]
        [Category("Primary Serial Port Settings"),
        DisplayName("Nickname"),
        Description("This will replace the word REMOTE in message window")]
        public String Serial_Remote_Nickname { get; set; }
        
        /// <summary>
        /// Stored as port-name text, such as COM14, and edited through ComPortEditorUI; the
        /// constructor picks COM1.
        /// </summary>
        [DynamicTypeDescriptor.Id(7, 10)]
        [Category("Primary Serial Port Settings"),
        DisplayName("Port Name"),
        Description("COM1, COM2, COM14..."),
        Editor(typeof(Common_UI.Common_UI.ComPortEditorUI), typeof(UITypeEditor))]
        public String Serial_Port_Name { get; set; }


        /// <summary>
        /// Stored as an int and edited in the grid through SerialBaudDropDownConverter.
        /// </summary>
        [DynamicTypeDescriptor.Id(8, 10)]
        [Category("Primary Serial Port Settings"),
        DisplayName("Baud Rate"),
        TypeConverter(typeof(SerialBaudDropDownConverter))]
        public int Serial_BaudRate { get; set; }


        [DynamicTypeDescriptor.Id(9, 10)]
        [Category("Primary Serial Port Settings"),
        DisplayName("Data Bits")]
        public int Serial_DataBits { get; set; }

        /// <summary>
        /// Parity, StopBits and Handshake use the System.IO.Ports enums directly, so each value
        /// matches a SerialPort setting of the same name.
        /// </summary>
        [DynamicTypeDescriptor.Id(10, 10)]
        [Category("Primary Serial Port Settings"),
        DisplayName("Parity")]
        public Parity Serial_Parity { get; set; }


        [DynamicTypeDescriptor.Id(11, 10)]
        [Category("Primary Serial Port Settings"),
        DisplayName("Stop Bits")]
        public StopBits Serial_StopBits { get; set; }


        [DynamicTypeDescriptor.Id(12, 10)]
        [Category("Primary Serial Port Settings"),
        DisplayName("Handshake")]
        public Handshake Serial_Handshake { get; set; }

        //Serial 2
        [DynamicTypeDescriptor.Id(13, 11)]
        [Category("Secondary Serial Port Settings"),
        DisplayName("Nickname"),
        Description("This will replace the word REMOTE in message window")]
        public String Serial2_Remote_Nickname { get; set; }
       
        [DynamicTypeDescriptor.Id(14, 11)]
        [Category("Secondary Serial Port Settings"),
        DisplayName("Port Name"),
        Description("COM1, COM2, COM14..."),
        Editor(typeof(Common_UI.Common_UI.ComPortEditorUI), typeof(UITypeEditor))]
        public String Serial2_Port_Name { get; set; }
        #endregion

        #region TCP Settings
        [DynamicTypeDescriptor.Id(15, 20)]
        [Category("TCP Settings"),
        DisplayName("Nickname"),
        Description("Name that will be displayed in message window")]
        public String TCP_Remote_Nickname { get; set; }
        
        /// <summary>
        /// No ipConverter is attached here, unlike the MITM and sniffer addresses, which leaves
        /// room for the host name the description allows.
        /// </summary>
        [DynamicTypeDescriptor.Id(16, 20)]
        [Category("TCP Settings"),
        DisplayName("IP Address"),
        Description("The IP address or host name of the device you want to connect to.")]
        public string TCP_Remote_IP { get; set; }


        [DynamicTypeDescriptor.Id(17, 20)]
        [Category("TCP Settings"),
        DisplayName("Port"),
        Description("The remote port if connecting. The local port if listening. ")]
        public int TCP_Port { get; set; }

        /// <summary>
        /// In milliseconds; the constructor sets it to 0.
        /// </summary>
        [DynamicTypeDescriptor.Id(18, 20)]
        [Category("TCP Settings"),
        DisplayName("Auto Disconnect Time (ms)"),
        Description("The connection will be closed if no data is received after x number of milliseconds.")]
        public int AutoTCPListenDisconnectTimeMS { get; set; }

        #endregion

        #region TCP MITM Settings
        // TCP MITM - Device 1 and 2

        [DynamicTypeDescriptor.Id(1, 25)]
        [Category("MITM Settings"),
        DisplayName("Device 1 Nickname"),
        Description("Name to display in message window.")]
        public String TCP_MITM_Device1_Nickname { get; set; }

        [DynamicTypeDescriptor.Id(2, 25)]
        [Category("MITM Settings"),
        DisplayName("Device 1 Port"),
        Description("Port to listen on for incoming connection from Device 1")]
        public int TCP_MITM_Device1_Listen_Port { get; set; }


        [DynamicTypeDescriptor.Id(3, 25)]
        [Category("MITM Settings"),
        DisplayName("Device 2 Nickname"),
        Description("Name to display in message window.")]
        public String TCP_MITM_Device2_Nickname { get; set; }

        /// <summary>
        /// Uses ipConverter to convert the typed text in the grid; the constructor sets the local
        /// machine.
        /// </summary>
        [DynamicTypeDescriptor.Id(4, 25)]
        [Category("MITM Settings"),
        DisplayName("Device 2 IP Address"),
        Description("IP address of Device 2 for connection."),
        TypeConverter(typeof(ipConverter))]
        public String TCP_MITM_Device2_Connection_IP { get; set; }


        [DynamicTypeDescriptor.Id(5, 25)]
        [Category("MITM Settings"),
        DisplayName("Device 2 Port"),
        Description("Port of Device 2 for connection.")]
        public int TCP_MITM_Device2_Connection_Port { get; set; }


        #endregion

        #region CAN Settings

        [DynamicTypeDescriptor.Id(1, 35)]
        [Category("CAN Settings"),
        DisplayName("Can Device ID"),
        Description("The CAN device ID. Usually the device serial number."),
        Editor(typeof(Common_UI.Common_UI.CanDeviceSelectorUI), typeof(UITypeEditor))]
        public String CAN_Device_ID { get; set; }

        [DynamicTypeDescriptor.Id(2, 35)]
        [Category("CAN Settings"),
        DisplayName("Enable Channel 1"),
        Description("Enable Channel 1 in for sending and receiving.")]
        public Boolean CAN_Channel_1_Enabled { get; set; }

        /// <summary>
        /// Baud is kept as a string, such as the default 500000, and edited through
        /// CanDeviceBaudDropDownConverter.
        /// </summary>
        [DynamicTypeDescriptor.Id(3, 35)]
        [Category("CAN Settings"),
        DisplayName("Channel 1 Baud"),
        Description("Device channel 1 baud rate"),
        TypeConverter(typeof(CanDeviceBaudDropDownConverter))]
        public String CAN_Channel_1_Baud { get; set; }


        /// <summary>
        /// FileNameEditor is the standard WinForms editor that opens a file dialog from the grid
        /// and stores the chosen path as text.
        /// </summary>
        [DynamicTypeDescriptor.Id(4, 35)]
        [Category("CAN Settings"),
        DisplayName("Channel 1 Descriptor File"),
        Description("Device channel 1 descriptor file path (DBC File)"),
        Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(UITypeEditor))]
        public String CAN_Channel_1_Descriptor_File { get; set; }


        [DynamicTypeDescriptor.Id(5, 35)]
        [Category("CAN Settings"),
        DisplayName("Enable Channel 2"),
        Description("Enable Channel 2 in for sending and receiving.")]
        public Boolean CAN_Channel_2_Enabled { get; set; }


        [DynamicTypeDescriptor.Id(6, 35)]
        [Category("CAN Settings"),
        DisplayName("Channel 2 Baud"),
        Description("Baud rate for device channel 2"),
        TypeConverter(typeof(CanDeviceBaudDropDownConverter))]
        public String CAN_Channel_2_Baud { get; set; }


        [DynamicTypeDescriptor.Id(7, 35)]
        [Category("CAN Settings"),
        DisplayName("Channel 2 Descriptor File"),
        Description("Baud rate for device channel 2"),
        Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(UITypeEditor))]
        public String CAN_Channel_2_Descriptor_File { get; set; }


        /// <summary>
        /// No grid attributes; the constructor creates a new CanBus for it.
        /// </summary>
        public CanCommunication.CanBus CanBus { get; set; }

        #endregion

        #region Heartbeat Settings

        [DynamicTypeDescriptor.Id(1, 83)]
        [Category("Heartbeat Settings"),
        DisplayName("Heartbeat Enabled"),
        Description("Enable heartbeat messages.")]
        public Boolean Heartbeat_Enabled { get; set; }
       

        [DynamicTypeDescriptor.Id(2, 83)]
        [Category("Heartbeat Settings"),
        DisplayName("Heartbeat Message"),
        Description("Message to send to Device 2 to keep connection alive if no data is received from Device 1")]
        public string Heartbeat_Message { get; set; }


        /// <summary>
        /// Repeat time and response timeout are both in milliseconds; the defaults are 5000 and
        /// 100.
        /// </summary>
        [DynamicTypeDescriptor.Id(3, 83)]
        [Category("Heartbeat Settings"),
        DisplayName("Heartbeat Repeat (ms)"),
        Description("Milliseconds between sending heartbeat messages.")]
        public int Heartbeat_Message_Repeat_Time { get; set; }


        [DynamicTypeDescriptor.Id(4, 83)]
        [Category("Heartbeat Settings"),
        DisplayName("Heartbeat Response Timeout (ms)"),
        Description("Max milliseconds to wait for heartbeat response message. Most recent send message will be queued until heartbeat response or heartbeat timeout has occurred.")]
        public int Heartbeat_Message_Timeout { get; set; }


        [DynamicTypeDescriptor.Id(5, 83)]
        [Category("Heartbeat Settings"),
        DisplayName("Show Heartbeat Messages"),
        Description("Print heartbeat messages to message window.")]
        public Boolean Heartbeat_Show_Messages { get; set; }


        #endregion

        #region Sniffer Settings

        /// <summary>
        /// Addresses of the two monitored devices are edited through ipConverter. Each device's
        /// nickname replaces its address in the message window.
        /// </summary>
        [DynamicTypeDescriptor.Id(18, 30)]
        [Category("LAN Sniffer Settings"),
        DisplayName("Device1 IP"),
        Description("The IP address of 1st device you would like to monitor."),
        TypeConverter(typeof(ipConverter))]
        public String Device1_IP { get; set; }


        [DynamicTypeDescriptor.Id(19, 30)]
        [Category("LAN Sniffer Settings"),
        DisplayName("Device1 Nickname"),
        Description("The name to replace IP address in message window.")]
        public String Device1_Nickname { get; set; }

        
        [DynamicTypeDescriptor.Id(20, 30)]
        [Category("LAN Sniffer Settings"),
        DisplayName("Device1 as Source"),
        Description("Should messages sent from this device be shown in message window.")]
        public Boolean Device1_As_Source { get; set; }

        
        [DynamicTypeDescriptor.Id(21, 30)]
        [Category("LAN Sniffer Settings"),
        DisplayName("Device1 as Destination"),
        Description("Should messages sent to this device be shown in message window.")]
        public Boolean Device1_As_Destination { get; set; }

        
        [DynamicTypeDescriptor.Id(22, 30)]
        [Category("LAN Sniffer Settings"),
        DisplayName("Device2 IP"),
        Description("The IP address of 2nd device you would like to monitor."),
        TypeConverter(typeof(ipConverter))]
        public String Device2_IP { get; set; }

        
        [DynamicTypeDescriptor.Id(23, 30)]
        [Category("LAN Sniffer Settings"),
        DisplayName("Device2 Nickname"),
        Description("The name to replace IP address in message window.")]
        public String Device2_Nickname { get; set; }

        
        [DynamicTypeDescriptor.Id(24, 30)]
        [Category("LAN Sniffer Settings"),
        DisplayName("Device2 as Source"),
        Description("Should messages sent from this device be shown in message window.")]
        public Boolean Device2_As_Source { get; set; }

        
        [DynamicTypeDescriptor.Id(25, 30)]
        [Category("LAN Sniffer Settings"),
        DisplayName("Device2 as Destination"),
        Description("Should messages sent to this device be shown in message window.")]
        public Boolean Device2_As_Destination { get; set; }

        
        /// <summary>
        /// Port filter for the sniffer. The two flags below decide whether a packet's source port,
        /// destination port or either one must equal it.
        /// </summary>
        [DynamicTypeDescriptor.Id(26, 30)]
        [Category("LAN Sniffer Settings"),
        DisplayName("Port"),
        Description("Sniffer will only include messages that have this port number.")]
        public Int32 TCP_Sniffer_Port { get; set; }

       
        [DynamicTypeDescriptor.Id(27, 30)]
        [Category("LAN Sniffer Settings"),
        DisplayName("Port as Source"),
        Description("Should packets with the define port be shown if it port matches packet source port")]
        public Boolean TCP_Sniffer_Port_As_Source { get; set; }


        [DynamicTypeDescriptor.Id(28, 30)]
        [Category("LAN Sniffer Settings"),
        DisplayName("Port as Destination"),
        Description("Should packets with the define port be shown if it port matches packet destination port")]
        public Boolean TCP_Sniffer_Port_As_Destination { get; set; }

        /// <summary>
        /// Not assigned in the constructor, so it starts at the Lan_Protocol member numbered zero.
        /// </summary>
        [DynamicTypeDescriptor.Id(29, 30)]
        [Category("LAN Sniffer Settings"),
        DisplayName("Protocol"),
        Description("Which protocol to monitor, TCP or UDP")]
        public Lan_Protocol Sniffer_Protocol { get; set; }
        

        [DynamicTypeDescriptor.Id(30, 30)]
        [Category("LAN Sniffer Settings"),
        DisplayName("Show PINGs"),
        Description("Should pings be shown in message window.")]
        public Boolean Sniffer_ShowPings { get; set; }

        [DynamicTypeDescriptor.Id(31, 30)]
        [Category("LAN Sniffer Settings"),
        DisplayName("Show Syn, Ack, Fin"),
        Description("Should Syn, Ack and Fins packets be shown in message window.")]
        public Boolean Sniffer_ShowSynAckFins { get; set; }

        /// <summary>
        /// Backing field for the notifying PacketLogging_Options property; it follows the same
        /// write-then-notify order as Communication_Type.
        /// </summary>
        PacketLogging_Options mPacketLogging_Options;
        [DynamicTypeDescriptor.Id(32, 30)]
        [Category("LAN Sniffer Settings"),
        DisplayName("Packet Logging"),
        Description("Logs IP and Ports for packets recived.")]
        public PacketLogging_Options PacketLogging_Options
        {
            get { return mPacketLogging_Options; }
            set
            {
                mPacketLogging_Options = value;
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("PacketLogging_Options"));                
                }
            }
        }

        /// <summary>
        /// Kept separate from EtherCAT_Sniffer_DefaultLocalAdapterIP, so the LAN and EtherCAT
        /// sniffers each remember their own adapter.
        /// </summary>
        [DynamicTypeDescriptor.Id(33, 30)]
        [Category("LAN Sniffer Settings"),
        DisplayName("Local Adapter IP"),
        Description("If this IP address is found on local machine the adapter selection window is suppressed.")]
        public String Sniffer_DefaultLocalAdapterIP { get; set; }

        [DynamicTypeDescriptor.Id(33, 35)]
        [Category("EtherCAT Sniffer Settings"),
        DisplayName("Local Adapter IP"),
        Description("If this IP address is found on local machine the adapter selection window is suppressed.")]
        public String EtherCAT_Sniffer_DefaultLocalAdapterIP { get; set; }


        #endregion

        #region UDP Settings

        [DynamicTypeDescriptor.Id(30, 40)]
        [Category("UDP"),
        DisplayName("Nickname"),
        Description("The name that will be displayed in the message window")]
        public String UDP_Remote_Nickname { get; set; }


        /// <summary>
        /// Ports and addresses for UDP are edited independently, so the destination and receive
        /// ports may differ even though both start at 10000.
        /// </summary>
        [DynamicTypeDescriptor.Id(31, 40)]
        [Category("UDP"),
        DisplayName("IP Mask"),
        Description("IP address of remote device to receive messages. Use 255.255.255.255 for broadcast."),
        TypeConverter(typeof(ipConverter))]
        public String UDP_Remote_IP { get; set; }


        [DynamicTypeDescriptor.Id(32, 40)]
        [Category("UDP"),
        DisplayName("Port (Destination)"),
        Description("Port on remote device to receive messages.")]
        public Int32 UDP_Destination_Port { get; set; }


        [DynamicTypeDescriptor.Id(33, 40)]
        [Category("UDP"),
        DisplayName("Port (Receive)"),
        Description("Local port to receive messages.")]
        public Int32 UDP_Receive_Port { get; set; }


        /// <summary>
        /// Has both a converter and an editor, so the address can be typed or picked through
        /// LocalIPEditorUI.
        /// </summary>
        [DynamicTypeDescriptor.Id(34, 40)]
        [Category("UDP"),
        DisplayName("Local Adapter IP"),
        Description("IP address of the local network adapter (NIC) to send and receive UDP messages. Use 0.0.0.0 to let the OS choose."),
        TypeConverter(typeof(ipConverter)),
        Editor(typeof(Common_UI.Common_UI.LocalIPEditorUI), typeof(UITypeEditor))]
        public string UDP_Local_IP { get; set; }


        /// <summary>
        /// These three flags are the stored form of the IP display choices. UDP_Show_IP below only
        /// reads and writes the sender and destination flags.
        /// </summary>
        [DynamicTypeDescriptor.Id(35, 40)]
        [Category("UDP"),
        DisplayName("Print Sender IP"),
        Description("Print the sender IP in received message headers.")]
        public bool UDP_PrintSenderIP { get; set; }

        [DynamicTypeDescriptor.Id(36, 40)]
        [Category("UDP"),
        DisplayName("Print Local Adapter IP"),
        Description("Print the IPv4 address of the adapter on which the UDP packet was received.")]
        public bool UDP_PrintLocalAdapterIP { get; set; }

        [DynamicTypeDescriptor.Id(37, 40)]
        [Category("UDP"),
        DisplayName("Print Destination IP"),
        Description("Print the actual packet destination, including broadcast or multicast addresses. Sent messages show the configured destination."),
        ]
        public bool UDP_PrintDestinationIP { get; set; }

        /// <summary>
        /// Combined setting: true only when both the sender IP and the destination IP are printed.
        /// Setting it sets both.
        /// </summary>
        [Browsable(false)]
        public Boolean UDP_Show_IP { get { return UDP_PrintSenderIP && UDP_PrintDestinationIP; } set { UDP_PrintSenderIP = value; UDP_PrintDestinationIP = value; } }
        /// <summary>
        /// XmlSerializer and the property grid both check a ShouldSerialize{Name} method. Returning
        /// false keeps the combined flag out of saved files, so only the underlying flags are
        /// stored. A file that does carry a UDP_Show_IP element still sets both flags through the
        /// setter on load.
        /// </summary>
        public Boolean ShouldSerializeUDP_Show_IP() { return false; }




        #endregion

        #region Message Termination

        /// <summary>
        /// Silence in milliseconds before leftover buffer bytes are checked; it starts at 500,
        /// twice the 250 ms receive timeout.
        /// </summary>
        [DynamicTypeDescriptor.Id(34, 70)]
        [Category("Message Termination"),
        DisplayName("Buffer Timeout"),
        Description("Length of silence in milliseconds before checking for unhandled bytes in buffer")]
        public Int32 Buffer_Timeout { get; set; }


        /// <summary>
        /// Send_Start_Chars and Receive_Start_Chars notify listeners, while Send_End_Chars and
        /// Receive_End_Chars are plain auto-properties. Only edits to the start bytes raise
        /// PropertyChanged. All four start as empty text, except the end bytes, which start at
        /// &lt;13&gt;.
        /// </summary>
        String mSend_Start_Chars;
        [DynamicTypeDescriptor.Id(35, 70)]
        [Category("Message Termination"),
        DisplayName("Send STX Bytes"),
        Description("Data appended to the start of the outgoing message.\n\n<02> = STX\n<02><32> = STX+Space\n<02><95> = STX+_"),
        TypeConverter(typeof(StxDropDownConverter))]
        public String Send_Start_Chars
        {
            get { return mSend_Start_Chars; }
            set
            {
                // Same write-then-notify order as the other notifying setters, with the name
                // passed as a literal string.
                mSend_Start_Chars = value;
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Send_Start_Chars"));
                }
            }
        }

        /// <summary>
        /// Empty text appends nothing. The default &lt;13&gt; adds the byte the description calls
        /// CR after each outgoing message, as read under Bracket_DataType.
        /// </summary>
        [DynamicTypeDescriptor.Id(36, 70)]
        [Category("Message Termination"),
        DisplayName("Send ETX Bytes"),
        Description("Data appended to the end of the outgoing message.\n\n<03> = ETX\n<13>= CR\n<10> = LF\n<13><10> = CR+LF\n<10><13> = LF+CR"),
        TypeConverter(typeof(EtxDropDownConverter))]
        public String Send_End_Chars { get; set; }

        /// <summary>
        /// Backing field for Receive_Start_Chars, which notifies on every assignment.
        /// </summary>
        String mReceive_Start_Chars;
        [DynamicTypeDescriptor.Id(37, 70)]
        [Category("Message Termination"),
        DisplayName("Receive STX Bytes"),
        Description("Data to detect the start of the incoming message.\n\n<02> = STX\n<02><32> = STX+Space\n<02><95> = STX+_"),
        TypeConverter(typeof(StxDropDownConverter))]
        public String Receive_Start_Chars
        {
            get { return mReceive_Start_Chars; }
            set
            {
                mReceive_Start_Chars = value;
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Receive_Start_Chars"));
                }
            }
        }

        [DynamicTypeDescriptor.Id(38, 70)]
        [Category("Message Termination"),
        DisplayName("Receive ETX Bytes"),
        Description("Data to detect the end of the incoming message.\n\n<03> = ETX\n<13>= CR\n<10> = LF\n<13><10> = CR+LF\n<10><13> = LF+CR"),
        TypeConverter(typeof(EtxDropDownConverter))]
        public String Receive_End_Chars { get; set; }

        
        /// <summary>
        /// Silence in milliseconds that marks the end of an incoming message; it starts at 250.
        /// </summary>
        [DynamicTypeDescriptor.Id(39, 70)]
        [Category("Message Termination"),
        DisplayName("Receive Timeout"),
        Description("Length of silence in milliseconds to determine end of incoming message.")]
        public Int32 Receive_End_Timeout { get; set; }


        /// <summary>
        /// Starts at 1.
        /// </summary>
        [DynamicTypeDescriptor.Id(41, 70)]
        [Category("Message Termination"),
        DisplayName("Byte Count"),
        Description("Number bytes received to determine incoming message.")]
        public Int32 Termination_ByteCount { get; set; }

        
        /// <summary>
        /// Starts as .*, which matches any text.
        /// </summary>
        [DynamicTypeDescriptor.Id(42, 70)]
        [Category("Message Termination"),
        DisplayName("Regex"),
        Description("A regular expression pattern to determine incoming message.")]
        public String MessageDetection_RegEx { get; set; }

        /// <summary>
        /// Starts as Disabled.
        /// </summary>
        [DynamicTypeDescriptor.Id(43, 70)]
        [Category("Message Termination"),
        DisplayName("Termination Mode"),
        Description("Data to detect the end of the incoming message. <03> = ETX, <13><10> = CR/LF")]
        public ReceiveTermMode Receive_End_Mode { get; set; }

        #endregion

        #region Message Window
        /// <summary>
        /// Not assigned in the constructor, so the window starts unpaused.
        /// </summary>
        [DynamicTypeDescriptor.Id(44, 75)]
        [Category("Message Window"),
        DisplayName("Pause Message Window"),
        Description("Stop message from printing to message window.")]
        public Boolean Freeze_Communication_Output_Window { get; set; }


        [DynamicTypeDescriptor.Id(45, 75)]
        [Category("Message Window"),
        DisplayName("Show Whitespace"),
        Description("Expose white space in messages written to message window.")]
        public Boolean Show_Whitespace { get; set; }


        [DynamicTypeDescriptor.Id(46, 75)]
        [Category("Message Window"),
        DisplayName("Show Nickname"),
        Description("Show devices' nickname in message window.")]
        public Boolean Show_Nicknames { get; set; }

        /// <summary>
        /// Starts as Ascii.
        /// </summary>
        [DynamicTypeDescriptor.Id(48, 75)]
        [Category("Message Window"),
        DisplayName("Converter Mode"),
        Description("Sets how data will be formated when printed to message window")]
        public MessageWindowConverter Message_Window_Converter { get; set; }

        /// <summary>
        /// Timestamps start on.
        /// </summary>
        [DynamicTypeDescriptor.Id(49, 75)]
        [Category("Message Window"),
        DisplayName("Show Time"),
        Description("Appends time stamps to the front of messages in message window.")]
        public Boolean Timestamp_Messages { get; set; }


        [DynamicTypeDescriptor.Id(50, 75)]
        [Category("Message Window"),
        DisplayName("Show Date"),
        Description("Appends time stamps to the front of messages in message window.")]
        public Boolean Show_Date { get; set; }

        #endregion

        #region Auto Response System

        /// <summary>
        /// Backing field for Auto_Respond. It is not assigned in the constructor, so auto response
        /// starts off, and its setter notifies listeners.
        /// </summary>
        Boolean mAuto_Respond;
        [DynamicTypeDescriptor.Id(51, 80)]
        [Category("Auto Response System"),
        DisplayName("Auto Respond"),
        Description("Should simulator auto respond if response match if found.")]
        public Boolean Auto_Respond
        {
            get { return mAuto_Respond; }
            set
            {
                mAuto_Respond = value;
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Auto_Respond"));
                }
            }
        }




        /// <summary>
        /// The auto response table, sequences and starting variable values have no grid attributes.
        /// As public read/write properties they are still saved with the file, and the constructor
        /// creates each one empty.
        /// </summary>
        public AutoResponseLines Autoresponses { get; set; }
        public Int32 SelectedSeqIndex { get; set; }
        public Sequences Sequences { get; set; }
        /// <summary>
        /// A BindingList raises ListChanged when items are added, removed or replaced, so views
        /// bound to it update.
        /// </summary>
        public BindingList<AutoResponseStaticVariable> InitVariableValues { get; set; }

        #endregion

        #region Filters
        /// <summary>
        /// The constructor leaves filtering off and sets the mode to Blacklist, which blocks
        /// only what a rule names, so a new simulator filters nothing.
        /// </summary>
        public Boolean FilterSystemEnabled { get; set; }

        /// <summary>
        /// The rule list starts empty and the mode starts as Blacklist.
        /// </summary>
        public FilterRuleLines FilterRules { get; set; } 
        public FilterSystemMode FilteringMode { get; set; }
        #endregion

        #region Send Box/AutoResponse
        /// <summary>
        /// Not assigned in the constructor, so it starts at the SendBoxConverter member numbered
        /// zero.
        /// </summary>
        [DynamicTypeDescriptor.Id(53, 85)]
        [Category("Send And Auto Response Settings"),
        DisplayName("Converter Mode"),
        Description("Sets how send box and auto response table text will be interpreted")]
        public SendBoxConverter Send_Box_Converter { get; set; }

        /// <summary>
        /// The constructor creates an empty DeviceCommands.
        /// </summary>
        public DeviceCommands Device_Commands { get; set; }
        #endregion

        #region AI Agent
        /// <summary>
        /// DefaultValue tells XmlSerializer to omit a property whose value equals the given
        /// default, so on load an omitted property keeps whatever the constructor or initializer
        /// gave it. The grid also shows values that differ from it in bold.
        /// </summary>
        [DynamicTypeDescriptor.Id(900, 9999)]
        [Category("AI Agent"),
        DisplayName("Provider"),
        DefaultValue(AiAgentProvider.ChatGPT)]
        public AiAgentProvider AI_Provider { get; set; }

        /// <summary>
        /// Setter: null becomes empty text and the value is trimmed. A result longer than 8192
        /// characters, or one with any whitespace left inside, throws ArgumentException and keeps
        /// the old key. For example, " abc " is stored as "abc", while "ab c" is rejected.
        /// XmlIgnore keeps the key out of saved files, PasswordPropertyText masks it in the grid,
        /// and the editor is named by a type string resolved at run time.
        /// </summary>
        [DynamicTypeDescriptor.Id(901, 9999)]
        [Category("AI Agent"),
        DisplayName("API key"),
        PasswordPropertyText(true), XmlIgnore,
        Description("Open the editor to enter a masked key, get a key or forget a stored key. Keys are never saved in simulator files."),
        Editor("CommunicationSimulator.AiApiKeyEditor, CommunicationSimulator", typeof(UITypeEditor))]
        public string AI_ApiKey { get { return mAiApiKey; } set { var key=(value??"").Trim(); if(key.Length>8192||key.Any(char.IsWhiteSpace))throw new ArgumentException("API key must contain at most 8192 characters without whitespace."); mAiApiKey=key; } }
        /// <summary>
        /// Setter: null becomes empty text and the value is trimmed before checking. The result may
        /// be at most 200 characters with no control characters, so tabs and newlines inside are
        /// rejected but spaces are allowed. A rejected value throws ArgumentException and leaves
        /// the old model in place.
        /// </summary>
        [DynamicTypeDescriptor.Id(902, 9999)]
        [Category("AI Agent"),
        DisplayName("Model"),
        Description("Open the dropdown to query models available to your API key. You can also type a model ID."),
        Editor("CommunicationSimulator.AiModelEditor, CommunicationSimulator", typeof(UITypeEditor))]
        public string AI_Model { get { return mAiModel; } set { var model=(value??"").Trim(); if(model.Length>200||model.Any(char.IsControl))throw new ArgumentException("Model ID must contain at most 200 characters without control characters."); mAiModel=model; } }
        /// <summary>
        /// Unlike AI_ApiKey, this flag is not XmlIgnore, so the choice to remember is saved in the
        /// simulator file while the key itself is not.
        /// </summary>
        [DynamicTypeDescriptor.Id(903, 9999)]
        [Category("AI Agent"),
        DisplayName("Remember API key"),
        DefaultValue(false),
        Description("Store this provider key in Windows Credential Manager for this Windows user.")]
        public bool AI_RememberKey { get; set; }
        /// <summary>
        /// The initializer runs before the constructor body and gives true, matching
        /// DefaultValue(true). A saved true is therefore omitted and reloads as true rather than
        /// the bool default of false.
        /// </summary>
        [DynamicTypeDescriptor.Id(904, 9999)]
        [Category("AI Agent"),
        DisplayName("Allow web search"),
        DefaultValue(true)]
        public bool AI_WebSearch { get; set; } = true;
        /// <summary>
        /// Same pairing of initializer and DefaultValue(true) as AI_WebSearch, so an omitted
        /// element reloads as true.
        /// </summary>
        [DynamicTypeDescriptor.Id(905, 9999)]
        [Category("AI Agent"),
        DisplayName("Share settings, script and commands"),
        DefaultValue(true),
        Description("Allow API chat to read simulator settings, scripts, device commands, Auto Responses and variables, and use simulator tools. Saved in this simulator file.")]
        public bool AI_ShareContext { get; set; } = true;
        /// <summary>
        /// Starts false, matching DefaultValue(false), so an omitted element reloads as false.
        /// </summary>
        [DynamicTypeDescriptor.Id(906, 9999)]
        [Category("AI Agent"),
        DisplayName("Allow MCP agents"),
        DefaultValue(false),
        Description("Enable the named-pipe bridge for compatible MCP clients. Saved in this simulator file; the connection name stays the same for this executable folder across restarts.")]
        public bool AI_AllowMcp { get; set; }
        /// <summary>
        /// The getter always returns fixed text and the setter discards its input, so the row holds
        /// no state; it exists in the grid as the host for the setup editor. XmlIgnore keeps it out
        /// of files.
        /// </summary>
        [DynamicTypeDescriptor.Id(907, 9999)]
        [Category("AI Agent"),
        DisplayName("MCP setup"), XmlIgnore,
        Editor("CommunicationSimulator.AiMcpSetupEditor, CommunicationSimulator", typeof(UITypeEditor))]
        public string AI_McpSetup { get { return "Open connection setup..."; } set { } }
        /// <summary>
        /// Starts false, matching DefaultValue(false).
        /// </summary>
        [DynamicTypeDescriptor.Id(908, 9999)]
        [Category("AI Agent"),
        DisplayName("Allow AI device control"),
        DefaultValue(false),
        Description("Allow AI tools to connect/disconnect configured serial, TCP or UDP communications, send text, read the message window and activate the script draft. Saved in this simulator file. The AI cannot change this permission.")]
        public bool AI_AllowDeviceControl { get; set; }
        /// <summary>
        /// The four auto-accept flags all start false and carry DefaultValue(false), so each
        /// reloads as false when its element is omitted.
        /// </summary>
        [DynamicTypeDescriptor.Id(909, 9999)]
        [Category("AI Agent"),
        DisplayName("Auto accept settings"),
        DefaultValue(false),
        Description("Automatically apply new AI setting proposals while disconnected. Saved in this simulator file; the AI cannot change this option.")]
        public bool AI_AutoAcceptSettings { get; set; }
        [DynamicTypeDescriptor.Id(910, 9999)]
        [Category("AI Agent"),
        DisplayName("Auto accept scripts"),
        DefaultValue(false),
        Description("Automatically accept new AI script proposals while disconnected. Accepted API and MCP scripts validate, compile and activate immediately. Saved in this simulator file.")]
        public bool AI_AutoAcceptScripts { get; set; }
        [DynamicTypeDescriptor.Id(911, 9999)]
        [Category("AI Agent"),
        DisplayName("Auto accept device commands"),
        DefaultValue(false),
        Description("Automatically apply new AI device-command list proposals while disconnected. Does not send commands. Saved in this simulator file.")]
        public bool AI_AutoAcceptCommands { get; set; }
        [DynamicTypeDescriptor.Id(912, 9999)]
        [Category("AI Agent"),
        DisplayName("Auto accept auto responses"),
        DefaultValue(false),
        Description("Automatically apply AI Auto Response table and initial-variable proposals while disconnected. Does not enable Auto Respond, connect or send. Saved in this simulator file.")]
        public bool AI_AutoAcceptResponses { get; set; }
        /// <summary>
        /// Hidden from the grid, but without XmlIgnore, so XmlSerializer still includes it with the
        /// rest of the settings.
        /// </summary>
        [Browsable(false)] public AiConversationState AiConversation { get; set; }
        #endregion

        /// <summary>
        /// No grid attributes; the constructor creates an empty instance.
        /// </summary>
        public CommandsAndResponses CommandsAndResponses { get; set; }

        /// <summary>
        /// C# lets only this class raise the event, so it fires only from the five notifying
        /// setters, each time with this instance as sender and the property name as a literal
        /// string.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


    }


}
