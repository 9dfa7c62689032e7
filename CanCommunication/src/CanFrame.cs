using System;
using System.Globalization;

namespace CanCommunication
{
    /// <summary>
    /// One classic CAN frame as the transmit grid describes it.
    /// </summary>
    public class CanFrame
    {
        public int Channel { get; set; }

        public uint Id { get; set; }

        public bool IsExtended { get; set; }

        public byte[] Data { get; set; }

        /// <summary>
        /// The ID in the form the DBC parser and the receive list use: decimal, with "x" after an
        /// extended ID.
        /// </summary>
        public string MessageId
        {
            get { return Id.ToString() + (IsExtended ? "x" : ""); }
        }

        /// <summary>
        /// Reads a channel number and an ID such as "555" (11-bit), "555x" (29-bit), "h2DF" or
        /// "h 2DFx" (hex). Anything a classic CAN frame cannot carry throws ArgumentException.
        /// </summary>
        public static CanFrame Parse(string channel, string messageId, byte[] data)
        {
            if (!int.TryParse(channel, out int channelNumber) || (channelNumber < 1))
            {
                throw new ArgumentException("CAN channel '" + channel + "' is not a channel number.");
            }
            string id = (messageId ?? "").Replace(" ", "");
            bool isExtended = id.EndsWith("x");
            bool isHex = id.StartsWith("h");
            id = id.TrimEnd('x').TrimStart('h');
            if (!uint.TryParse(id, isHex ? NumberStyles.AllowHexSpecifier : NumberStyles.None, CultureInfo.InvariantCulture, out uint idValue))
            {
                throw new ArgumentException("CAN message ID '" + messageId + "' is not a decimal or h-prefixed hex number.");
            }
            if (idValue > (isExtended ? 0x1FFFFFFFu : 0x7FFu))
            {
                throw new ArgumentException("CAN message ID '" + messageId + "' is too large for a " + (isExtended ? "29" : "11") + "-bit ID.");
            }
            if ((data == null) || (data.Length > 8))
            {
                throw new ArgumentException("A classic CAN frame carries 0 to 8 data bytes.");
            }
            return new CanFrame() { Channel = channelNumber, Id = idValue, IsExtended = isExtended, Data = data };
        }
    }
}
