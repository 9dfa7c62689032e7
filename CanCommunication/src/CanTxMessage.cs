/*
 * Describes one CAN message to transmit and computes its payload bytes on demand.
 * DataFromGenerator interprets the Data text according to Function. For CloneChannel, Data names a
 * received message whose raw bytes are copied from the dictionary given through
 * CanMessageDictionaryRef. For the four waveform functions, Data holds "frequency,start,end", and
 * the value at the stopwatch's elapsed time is converted to bytes according to DataType. In any
 * other case, or when parsing fails, the result is eight zero bytes. Enum-backed settings are
 * exposed as their names so the object can be bound and XML-serialized.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Xml.Serialization;

namespace CanCommunication
{
    [Serializable]
    public class CanTxMessage
    {
        string channelNumber;
        string messageId;
        CanBusDataType dataType;
        CanBusByteOrder byteOrder;
        CanBusTransmitFunction transmitFunction;
        string data;
        int dlc;
        int startBit;
        CanBusRepeatMS repeatMS;
        bool repeatEnabled;
        Stopwatch stopwatch;
        string notes;
        
        double gain = 1;
        double offset = 0;
        /// <summary>
        /// Received messages keyed like "1_672" or "2_416x", the form DataFromGenerator builds for
        /// CloneChannel; it stays null unless set through the property.
        /// </summary>
        private Dictionary<string, CanRxMessage> canMessageDictionaryRef = null;

        /// <summary>
        /// Parameterless constructor as XmlSerializer needs; enum fields start at their zero
        /// values.
        /// </summary>
        public CanTxMessage()
        { }

        /// <summary>
        /// Stopwatch and CanMessageDictionaryRef are not copied. A copy has no stopwatch, so
        /// one must be assigned before DataFromGenerator is read for a waveform.
        /// </summary>
        public CanTxMessage(CanTxMessage o)
        {
            ChannelNumber = o.ChannelNumber;
            MessageId = o.MessageId;
            DataType = o.DataType;
            ByteOrder = o.ByteOrder;
            transmitFunction = o.transmitFunction;
            Data = o.Data;
            Dlc = o.Dlc;
            StartBit = o.StartBit;
            RepeatMS = o.RepeatMS;
            RepeatEnabled = o.repeatEnabled;
            Gain = o.gain;
            Offset = o.offset;
            notes = o.notes;
        }


        public string ChannelNumber
        {
            get { return channelNumber; }
            set { channelNumber = value; }
        }

        public string MessageId
        {
            get { return messageId; }
            set { messageId = value; }
        }

        /// <summary>
        /// Enum.Parse here is case-sensitive and throws on a name that is not a CanBusDataType
        /// member.
        /// </summary>
        public string DataType
        {
            get { return dataType.ToString(); }
            set { dataType = (CanBusDataType)Enum.Parse(typeof(CanBusDataType), value); }
        }

        public string ByteOrder
        {
            get { return byteOrder.ToString(); }
            set { byteOrder = (CanBusByteOrder)Enum.Parse(typeof(CanBusByteOrder), value); }
        }

        public string Function
        {
            get { return transmitFunction.ToString(); }
            set { transmitFunction = (CanBusTransmitFunction)Enum.Parse(typeof(CanBusTransmitFunction), value); }
        }

        public string Data
        {
            get { return data; }
            set { data = value; }
        }

        public int Dlc
        {
            get { return dlc; }
            set { dlc = value; }
        }

        public int StartBit
        {
            get { return startBit; }
            set { startBit = value; }
        }

        public string RepeatMS
        {
            get { return repeatMS.ToString(); }
            set { repeatMS = (CanBusRepeatMS)Enum.Parse(typeof(CanBusRepeatMS), value); }
        }

        public bool RepeatEnabled
        {
            get { return repeatEnabled; }
            set { repeatEnabled = value; }
        }

        public Stopwatch Stopwatch
        {
            get { return stopwatch; }
            set { stopwatch = value; }
        }

        public byte[] DataFromGenerator
        {
            get
            {
                double frequency = 0;
                double end = 0;
                
                double range = 0;
                double offset = 0;

                // A local copy, so the rewrites below never change Data.
                string strData = data;

                bool hasFormula = false;

                // %var% names in the text are replaced with the variables' values.
                if (strData.Contains("%"))
                    strData = Utilities.ReplaceVariablesNameWithValues(strData);
                
                // Example: "2_1A0h x" loses its space, "2_" is split off as the channel (default
                // "1_"), "x" marks the ID as extended, and "h" marks hex, so 1A0 becomes 416 and
                // the key is "2_416x". A key not in the dictionary falls through to the zero
                // payload.
                if (transmitFunction == CanBusTransmitFunction.CloneChannel && this.canMessageDictionaryRef != null)
                {
                    string channel = "1_";
                    bool isExtended = false;

                    strData = strData.Replace(" ","");

                    if (strData.StartsWith("1_") || strData.StartsWith("2_"))
                    {
                        channel = strData.Substring(0, 2);
                        strData = strData.Remove(0, 2);
                    }

                    if (strData.Contains("x"))
                    {
                        isExtended = true;
                        strData = strData.Replace("x", "");
                    }

                    if (strData.Contains("h"))
                    {
                        strData = strData.Replace("h", "");
                        strData = strData.Trim();
                        // Hex text that does not parse throws FormatException out of the getter,
                        // since no try surrounds this.
                        strData = int.Parse(strData, System.Globalization.NumberStyles.HexNumber).ToString();
                    }

                    strData = channel + strData;

                    if (isExtended == true)
                        strData += "x";

                    if (this.canMessageDictionaryRef.ContainsKey(strData) == true)
                        return this.canMessageDictionaryRef[strData].RawBytes;
                }


                if (transmitFunction == CanBusTransmitFunction.SineWave ||
                    transmitFunction == CanBusTransmitFunction.SquareWave ||
                    transmitFunction == CanBusTransmitFunction.SawtoothWave ||
                    transmitFunction == CanBusTransmitFunction.TriangleWave)
                {
                    // Needs exactly three comma-separated numbers; for example, "2,0,100" is 2 Hz
                    // swinging between 0 and 100.
                    string[] tokens = strData.Split(',');
                    if (tokens.Length == 3)
                    {
                        try // to catch bad data entered by user
                        {
                            // Each number passes through float precision and is parsed with the
                            // current culture's number format.
                            frequency = Convert.ToSingle(tokens[0]);    // in Hz
                            offset = Convert.ToSingle(tokens[1]);       // window start
                            end = Convert.ToSingle(tokens[2]) - offset; // window end
                            
                            // For "2,10,30": end is 20, range 10 and offset 20, so the sine spans
                            // 10 to 30.
                            range = end / 2;    // half of window
                            offset += range;    // adjusts to window start when added
                            hasFormula = true;
                        }
                        catch
                        {
                        }
                    }
                }

                if (hasFormula == true)
                {
                    double data = 0;
                    byte[] output = new byte[8];

                    switch (transmitFunction)
                    {
                        case CanBusTransmitFunction.SineWave:
                            // Phase comes from the stopwatch's elapsed seconds, so the sample
                            // depends on when the getter is read relative to the stopwatch's
                            // start.
                            data = Math.Sin((frequency * 2 * Math.PI * stopwatch.Elapsed.TotalSeconds)) * range + offset;
                            break;

                        case CanBusTransmitFunction.SquareWave:
                            // Math.Sign gives -1, 0 or 1, so the output sits at offset plus or
                            // minus range, or exactly at offset where the sine is zero, as at
                            // elapsed time 0.
                            data = Math.Sign(Math.Sin((frequency * 2 * Math.PI * stopwatch.Elapsed.TotalSeconds))) * range + offset;
                            break;

                        case CanBusTransmitFunction.SawtoothWave:
                            // end/2 equals range; the arctangent of the cotangent of pi·f·t falls
                            // linearly from pi/2 to -pi/2 each period, so after negation the value
                            // ramps from start up to end and jumps back.
                            data = -((2 * (end / 2) / Math.PI) * Math.Atan(1 / Math.Tan((Math.PI * stopwatch.Elapsed.TotalSeconds) / (1 / frequency)))) + offset;
                            break;

                        case CanBusTransmitFunction.TriangleWave:
                            // asin(sin(2·pi·f·t)) is a triangle between -pi/2 and pi/2, scaled
                            // here to plus or minus range around offset, so the value goes from
                            // start to end and back once per period.
                            data = ((2 * (end / 2) / Math.PI) * Math.Asin(Math.Sin(2 * (Math.PI / (1 / frequency)) * stopwatch.Elapsed.TotalSeconds))) + offset;
                            break;

                        default:
                            data = 0;
                            break;
                    }

                    try
                    {
                        // BitConverter uses the host's byte order and the type's own width, such
                        // as 4 bytes for Float32 and 2 for SInt16, so the result is not always 8
                        // bytes. Convert rounds to the nearest integer, with halves going to even,
                        // and throws OverflowException outside the type's range; the catch then
                        // leaves the zeroed eight-byte array.
                        switch (dataType)
                        {
                            case CanBusDataType.Float64:
                                output = BitConverter.GetBytes(data);
                                break;

                            case CanBusDataType.SInt64:
                                output = BitConverter.GetBytes(Convert.ToInt64(data));
                                break;

                            case CanBusDataType.UInt64:
                                output = BitConverter.GetBytes(Convert.ToUInt64(data));
                                break;

                            case CanBusDataType.Float32:
                                output = BitConverter.GetBytes(Convert.ToSingle(data));
                                break;

                            case CanBusDataType.SInt32:
                                output = BitConverter.GetBytes(Convert.ToInt32(data));
                                break;

                            case CanBusDataType.UInt32:
                                output = BitConverter.GetBytes(Convert.ToUInt32(data));
                                break;

                            case CanBusDataType.SInt16:
                                output = BitConverter.GetBytes(Convert.ToInt16(data));
                                break;

                            case CanBusDataType.UInt16:
                                output = BitConverter.GetBytes(Convert.ToUInt16(data));
                                break;

                            case CanBusDataType.SInt8:
                                // The 8-bit types are widened to Int16, so two bytes come back; -1
                                // gives FF FF on a little-endian host.
                                output = BitConverter.GetBytes(Convert.ToInt16(Convert.ToSByte(data)));
                                break;

                            case CanBusDataType.UInt8:
                                output = BitConverter.GetBytes(Convert.ToInt16(Convert.ToByte(data)));
                                break;

                            default:
                                output = new byte[8];
                                break;
                        }
                    }
                    catch
                    { }

                    return output;
                }
                else
                    return new byte[8];
            }
            // Assignments are discarded; the bytes are always computed from the other properties.
            set { }
        }
        
        /// <summary>
        /// Not serialized, so after loading from XML the reference must be set again before
        /// CloneChannel can copy anything.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, CanRxMessage> CanMessageDictionaryRef
        {
            get { return this.canMessageDictionaryRef; }
            set { this.canMessageDictionaryRef = value; }
        }

        public string Notes
        {
            get { return notes; }
            set { notes = value; }
        }

        public double Gain
        {
            get { return gain; }
            set { gain = value; }
        }

        public double Offset
        {
            get { return offset; }
            set { offset = value; }
        }
    }
}
