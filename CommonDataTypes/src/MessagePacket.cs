using System;
using System.Net;
using System.Xml.Serialization;

namespace Common_DataTypes
{
    /// <summary>
    /// One complete received or sent message, with the raw packet it came in.
    /// </summary>
    public class MessagePacket
    {
        public byte[] Data { get; set; }

        public DataPacket DataPacket { get; set; }

        /// <summary>
        /// The start and end terminators that framed the message, if any.
        /// </summary>
        public byte[] STX { get; set; }

        public byte[] ETX { get; set; }

        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Set when the sender queues its sends until a response arrives.
        /// </summary>
        public bool SynchronousResponse { get; set; }

        /// <summary>
        /// Shown as plain text, whatever the message window's converter.
        /// </summary>
        public bool TreatAsPureAscii { get; set; }

        public bool MarkAsFiltered { get; set; }
    }

    /// <summary>
    /// One chunk of bytes as a connection delivered it. The addresses are not saved: XmlSerializer
    /// cannot write an IPAddress.
    /// </summary>
    public class DataPacket
    {
        public byte[] Data { get; set; }

        public DateTime TimeStamp { get; set; }

        public string DeviceNickname { get; set; }

        [XmlIgnore]
        public IPAddress SourceIP { get; set; }

        public int SourcePort { get; set; }

        [XmlIgnore]
        public IPAddress DestinationIP { get; set; }

        public int DestinationPort { get; set; }

        [XmlIgnore]
        public IPAddress LocalAdapterIP { get; set; }
    }
}
