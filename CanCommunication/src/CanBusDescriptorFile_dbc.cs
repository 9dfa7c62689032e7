/*
 * Parses a DBC-format CAN database text into message descriptors, each owning its own signal
 * descriptors, and also gathers every signal into one flat sortable list for binding. LoadFile
 * runs one regex over the whole text to find message blocks. For each block it runs a second regex
 * over the text after the header line to find signal lines. It then attaches comments and value
 * types found by file-wide regexes, keyed on the raw message ID and the signal name. Each signal
 * keeps a back-reference to its message, and MessageID and Node are read through it; GetSignalInfo
 * searches the loaded result, and ReloadLoadFile re-reads the stored path.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace CanCommunication
{
    public class CanBusDescriptorFileDbc
    {
        /// <summary>
        /// Replaced with a new list on each load, so a caller still holding the old list reference
        /// keeps the old contents.
        /// </summary>
        List<DbcMessageDescriptor> messageDescriptors;
        /// <summary>
        /// Flat list of every signal of every message, in file order; LoadFile clears it in place
        /// rather than replacing it.
        /// </summary>
        SortableBindingList<DbcSignalDescriptor> signalDescriptors;
        /// <summary>
        /// Set only after a file that exists has been parsed; stays null until then unless assigned
        /// through FilePath.
        /// </summary>
        string filePath = null;

        public CanBusDescriptorFileDbc()
        {
            this.messageDescriptors = new List<DbcMessageDescriptor>();
            this.signalDescriptors = new SortableBindingList<DbcSignalDescriptor>();
        }

        /// <summary>
        /// Does nothing when no path is stored; otherwise it re-parses that path, and LoadFile
        /// clears both lists first.
        /// </summary>
        public void ReloadLoadFile()
        {
            if (string.IsNullOrEmpty(filePath) == false)
                LoadFile(filePath);
        }
        
        /// <summary>
        /// Both lists are reset, SignalDescriptors in place so that grids bound to it follow. An
        /// empty path or a missing file leaves the lists empty and FilePath unchanged, without
        /// error.
        /// </summary>
        public void LoadFile(string filePath)
        {
            messageDescriptors = new List<DbcMessageDescriptor>();
            signalDescriptors.Clear();

            if (string.IsNullOrEmpty(filePath))
                return;

            if (File.Exists(filePath))
            {
                // The whole file is held as one string so the regexes below can span line breaks;
                // Encoding.Default is the platform's default encoding.
                string file = File.ReadAllText(filePath, Encoding.Default);

                // Each match runs from a "BO_ " header to just before the next occurrence of the
                // text "BO_" or the end of text. Singleline lets . cross line breaks, so Signals
                // takes every line after the header. Example: the header "BO_ 100 Engine: 8 ECU1"
                // gives ID "100", name "Engine", DLC "8" and node "ECU1".
                MatchCollection mColMessages = Regex.Matches(file, @"BO_ (?<MessageID>\d*?) (?<MessageName>.*?): (?<DLC>\d*?) (?<Node>.*?)(\r\n|\n)(?<Signals>.*?)(?=BO_|\z)", RegexOptions.Singleline);

                // Message comments, collected once for the whole file and matched per message
                // below; the lazy ID group stops at the first space and the comment text ends at
                // the next double quote.
                MatchCollection mColComments = Regex.Matches(file, @"CM_ BO_ (?<MessageID>.*?) ""(?<MessageComment>.*?)""", RegexOptions.Singleline);
                // Signal comments, split the same way: the ID up to the first space, the signal
                // name up to the next space, then the quoted text.
                MatchCollection mColSignalComments = Regex.Matches(file, @"CM_ SG_ (?<MessageID>.*?) (?<SignalName>.*?) ""(?<SignalComment>.*?)""", RegexOptions.Singleline);

                // Value-type entries; RenderDataType later reads DataType 1 as a float for 32-bit
                // and 8-bit signals and 2 as a float for 64-bit signals.
                MatchCollection mColSignalValueType = Regex.Matches(file, @"SIG_VALTYPE_ (?<MessageID>.*?) (?<SignalName>.*?) : (?<DataType>.*?);", RegexOptions.Singleline);

                foreach (Match message in mColMessages)
                {
                    DbcMessageDescriptor messageDescriptor = new DbcMessageDescriptor();
                    messageDescriptor.MessageName = message.Groups["MessageName"].Value;
                    // Stored first as the file's raw decimal text; the comment and value-type
                    // lookups below compare against the raw group, not this property.
                    messageDescriptor.MessageID = message.Groups["MessageID"].Value;

                    // long.Parse throws FormatException on an empty or non-numeric ID, which ends
                    // the load with the messages already parsed left in place and FilePath
                    // unchanged.
                    long intMessageID = long.Parse(messageDescriptor.MessageID);
                    // Extended IDs carry bit 31 (2147483648). The bit is removed and the ID gets
                    // an "x" suffix, so 2147484320 becomes "672x" and 2147483648 becomes "0x".
                    if (intMessageID >= 2147483648)
                    {
                        intMessageID -= 2147483648;
                        messageDescriptor.MessageID = intMessageID.ToString() + "x";
                    }

                    // Convert.ToInt32 throws on an empty DLC group in the same way.
                    messageDescriptor.Dlc = Convert.ToInt32(message.Groups["DLC"].Value);
                    messageDescriptor.Node = message.Groups["Node"].Value;

                    // Everything after this message's header line up to the next message; only
                    // lines matching the signal pattern are used.
                    string signalsText = message.Groups["Signals"].Value;


                    // Example: SG_ Speed : 8|16@1+ (0.1,0) [0|6553.5] "km/h" gives name "Speed",
                    // start bit 8, 16 bits, MsbLsb "1", unsigned, factor 0.1, offset 0, range 0 to
                    // 6553.5 and unit "km/h". The optional Mode group takes a marker such as "M "
                    // and is not stored.
                    string pattern = @"SG_ (?<SignalName>.*?) (?<Mode>.*? )?: (?<PosOffset>.*?)\|(?<BitCount>.*?)@(?<MsbLsb>.*?)(?<Signed>[+-]) \((?<Factor>(-)?.*?),(?<Offset>(-)?.*?)\) \[(?<Min>(-)?.*)\|(?<Max>(-)?.*)\] ""(?<Unit>.*?)""";
                    // Without Singleline the dot stops at line ends, so each match stays within
                    // one signal line.
                    foreach (Match signalMatch in Regex.Matches(signalsText, pattern))
                    {
                        DbcSignalDescriptor signalDescriptor = new DbcSignalDescriptor();
                        // Replaces the empty message each signal is created with, so MessageID and
                        // Node now read this message's values.
                        signalDescriptor.MessageDescriptor = messageDescriptor;
                        signalDescriptor.SignalName = signalMatch.Groups["SignalName"].Value;
                        signalDescriptor.StartBit = Convert.ToInt32(signalMatch.Groups["PosOffset"].Value);
                        signalDescriptor.Length = Convert.ToInt32(signalMatch.Groups["BitCount"].Value);
                        signalDescriptor.ByteOrder = signalMatch.Groups["MsbLsb"].Value == "1" ? "LSB" : "MSB";
                        signalDescriptor.Signed = signalMatch.Groups["Signed"].Value == "-";
                        // DBC text uses '.' for decimals whatever the machine's culture.
                        signalDescriptor.Factor = Convert.ToDouble(signalMatch.Groups["Factor"].Value, CultureInfo.InvariantCulture);
                        signalDescriptor.Offset = Convert.ToDouble(signalMatch.Groups["Offset"].Value, CultureInfo.InvariantCulture);
                        signalDescriptor.Min = Convert.ToDouble(signalMatch.Groups["Min"].Value, CultureInfo.InvariantCulture);
                        signalDescriptor.Max = Convert.ToDouble(signalMatch.Groups["Max"].Value, CultureInfo.InvariantCulture);
                        signalDescriptor.Unit = signalMatch.Groups["Unit"].Value;
                        messageDescriptor.SignalDescriptors.Add(signalDescriptor);
                        // The same object goes into both the message's list and the flat bound
                        // list, so a change made through either is seen in both.
                        signalDescriptors.Add(signalDescriptor);

                        // Matched on the ID as the file writes it, before any "x" conversion
                        // above. When several comments match, the last one wins.
                        foreach (Match comment in mColSignalComments)
                        {
                            if ((comment.Groups["MessageID"].Value == message.Groups["MessageID"].Value) & (comment.Groups["SignalName"].Value == signalDescriptor.SignalName))
                            {
                                signalDescriptor.Comment = comment.Groups["SignalComment"].Value;
                            }
                        }

                        // The value type is matched the same way as the comment, on the raw file
                        // ID and the signal name; a non-numeric DataType text throws.
                        foreach (Match valueType in mColSignalValueType)
                        {
                            if ((valueType.Groups["MessageID"].Value == message.Groups["MessageID"].Value) & (valueType.Groups["SignalName"].Value == signalDescriptor.SignalName))
                            {
                                signalDescriptor.DataType = Convert.ToInt32(valueType.Groups["DataType"].Value);
                            }
                        }
                    }

                    foreach (Match comment in mColComments)
                    {
                        // Same match on the file's ID, and again the last matching comment wins.
                        if (comment.Groups["MessageID"].Value == message.Groups["MessageID"].Value)
                            messageDescriptor.Comment = comment.Groups["MessageComment"].Value;
                    }

                    this.messageDescriptors.Add(messageDescriptor);
                }

                this.filePath = filePath;
            }
        }

        /// <summary>
        /// The setter swaps the list wholesale; the next LoadFile replaces it again.
        /// </summary>
        public List<DbcMessageDescriptor> MessageDescriptors
        {
            get { return this.messageDescriptors; }
            set { this.messageDescriptors = value; }
        }

        /// <summary>
        /// LoadFile clears whatever instance is held here, so a grid must be bound to the current
        /// instance to follow reloads.
        /// </summary>
        public SortableBindingList<DbcSignalDescriptor> SignalDescriptors
        {
            get { return this.signalDescriptors; }
            set { this.signalDescriptors = value; }
        }

        public string FilePath
        {
            get { return this.filePath; }
            set { this.filePath = value; }
        }

        /// <summary>
        /// messageID must be in stored form, so an extended ID needs its "x" suffix: "672x", not
        /// "2147484320".
        /// </summary>
        public DbcSignalDescriptor GetSignalInfo(string messageID, string signalName)
        {
            // Linear scan returning the first signal with that name in any message carrying that
            // ID, or null when there is none.
            foreach (DbcMessageDescriptor msg in this.messageDescriptors)
            {
                if(msg.MessageID == messageID)
                {
                    foreach(DbcSignalDescriptor sig in msg.SignalDescriptors)
                    { 
                        if (sig.SignalName == signalName)
                        {
                            return sig;
                        }
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Header fields of one message plus its own signal list; every string starts empty and the
    /// list starts empty rather than null.
    /// </summary>
    public class DbcMessageDescriptor
    { 
        string messageID;
        string messageName;
        int dlc;
        List<DbcSignalDescriptor> messageSignalDescriptors;
        string comment;
        string node;

        public DbcMessageDescriptor()
        {
            this.messageID = "";
            this.messageName = "";
            this.dlc = 0;
            this.messageSignalDescriptors = new List<DbcSignalDescriptor>();
            this.comment = "";
            this.node = "";
        }

        public string MessageID
        {
            get { return this.messageID; }
            set { this.messageID = value; }
        }

        public string MessageName
        {
            get { return this.messageName; }
            set { this.messageName = value; }
        }

        public int Dlc
        {
            get { return this.dlc; }
            set { this.dlc = value; }
        }

        public List<DbcSignalDescriptor> SignalDescriptors
        {
            get { return this.messageSignalDescriptors; }
            set { this.messageSignalDescriptors = value; }
        }

        public string Comment
        {
            get { return this.comment; }
            set { this.comment = value; }
        }

        public string Node
        {
            get { return this.node; }
            set { this.node = value; }
        }
    }

    /// <summary>
    /// Layout, scaling, comment and value type of one signal; MessageID and Node are read-only
    /// views of the owning message.
    /// </summary>
    public class DbcSignalDescriptor
    {
        string signalName;
        int startBit;
        int length;
        bool signed;
        string msbLsb;
        double factor;
        double offset;
        double min;
        double max;
        string unit;
        string comment;
        int dataType;

        /// <summary>
        /// Each new signal starts with its own empty message, so MessageID and Node read as empty
        /// strings until LoadFile assigns the real owner.
        /// </summary>
        DbcMessageDescriptor messageDescriptor = new DbcMessageDescriptor();

        public DbcSignalDescriptor()
        {
            this.SignalName = "";
            this.startBit = 0;
            this.length = 0;
            this.signed = false;
            // The default label matches what the parser gives for "@1".
            this.msbLsb = "LSB";
            this.factor = 0;
            this.offset = 0;
            this.min = 0;
            this.max = 0;
            this.unit = "";
            this.comment = "";
            this.dataType = 0;
        }

        /// <summary>
        /// The setter discards the value; the ID changes only through the owning message.
        /// </summary>
        public string MessageID
        {
            get { return messageDescriptor.MessageID; }
            set { }
        }

        public string Node
        {
            get { return messageDescriptor.Node; }
            set { }
        }

        public string SignalName
        {
            get { return this.signalName; }
            set { this.signalName = value; }
        }

        public int StartBit
        {
            get { return this.startBit; }
            set { this.startBit = value; }
        }

        public int Length
        {
            get { return this.length; }
            set { this.length = value; }
        }

        public bool Signed
        {
            get { return this.signed; }
            set { this.signed = value; }
        }

        public string ByteOrder
        {
            get { return this.msbLsb; }
            set { this.msbLsb = value; }
        }

        public double Factor
        {
            get { return this.factor; }
            set { this.factor = value; }
        }

        public double Offset
        {
            get { return this.offset; }
            set { this.offset = value; }
        }

        public double Min
        {
            get { return this.min; }
            set { this.min = value; }
        }

        public double Max
        {
            get { return this.max; }
            set { this.max = value; }
        }

        public string Unit
        {
            get { return this.unit; }
            set { this.unit = value; }
        }

        public string Comment
        {
            get { return this.comment; }
            set { this.comment = value; }
        }

        public int DataType
        {
            get { return this.dataType; }
            set { this.dataType = value; }
        }

        /// <summary>
        /// Name of RenderDataType for display; assignments are discarded.
        /// </summary>
        public string RenderDataTypeStr
        {
            get { return RenderDataType.ToString(); }
            set { }
        }

        /// <summary>
        /// Checks are made in order: 64 bits with DataType 2 gives Float64, 32 or 8 bits with
        /// DataType 1 gives Float32, and 8, 16, 32 or 64 bits with DataType 0 gives a signed or
        /// unsigned integer chosen by Signed. Anything else falls through by length: 2 to 7 bits
        /// gives RawBin, 1 bit gives RawBit, and the rest gives RawHex. Example: a 12-bit signal,
        /// or a 16-bit signal with DataType 1, gives RawHex.
        /// </summary>
        public CanBusDataType RenderDataType
        {
            get
            {
                if (this.length == 64 & this.dataType == 2)
                    return CanBusDataType.Float64;
                else if (this.length == 64 & this.Signed & this.dataType == 0)
                    return CanBusDataType.SInt64;
                else if (this.length == 64 & !this.Signed & this.dataType == 0)
                    return CanBusDataType.UInt64;
                else if (this.length == 32 & this.dataType == 1)
                    return CanBusDataType.Float32;
                else if (this.length == 32 & this.Signed & this.dataType == 0)
                    return CanBusDataType.SInt32;
                else if (this.length == 32 & !this.Signed & this.dataType == 0)
                    return CanBusDataType.UInt32;
                else if (this.length == 16 & this.Signed & this.dataType == 0)
                    return CanBusDataType.SInt16;
                else if (this.length == 16 & !this.Signed & this.dataType == 0)
                    return CanBusDataType.UInt16;
                else if (this.length == 8 & this.dataType == 1)
                    return CanBusDataType.Float32;
                else if (this.length == 8 & this.Signed & this.dataType == 0)
                    return CanBusDataType.SInt8;
                else if (this.length == 8 & !this.Signed & this.dataType == 0)
                    return CanBusDataType.UInt8;
                else if (this.length >= 2 & this.length <= 7)
                    return CanBusDataType.RawBin;
                else if (this.length == 1)
                    return CanBusDataType.RawBit;
                else
                    return CanBusDataType.RawHex;
            }
        }

        public DbcMessageDescriptor MessageDescriptor
        {
            get { return this.messageDescriptor; }
            set { this.messageDescriptor = value; }
        }
    }
}
