namespace Common
{
    // how bracketed data in text is interpreted
    public enum BracketDataType
    {
        /// <summary>
        /// Members use implicit values from 0, so reordering any enum here changes the integer each
        /// name stands for.
        /// </summary>
        Decimal,
        DecimalSkipSpaces,
        Hex,
        HexSkipSpaces
    };

    // kind of connection
    public enum CommunicationType
    {
        Serial,
        Serial_Sniffer,
        Serial_MITM,
        TCP_Connect,
        TCP_Listen,
        TCP_MITM,
        LAN_Sniffer,
        EtherCAT_Sniffer,
        UDP,
        CAN
    };

    // connection state events
    public enum ConnectionEventTypes
    {
        Opened,
        Closed,
        Error,
        ForcedClosed,
        Listening,
        ConnectionTimeout,
        Ping
    };

    public enum Lan_Protocol
    {
        TCP,
        UDP,
        TCP_UDP
    };

    public enum MessageConverterType
    {
        Ascii,
        Hex,
        Binary,
        Script
    };

    public enum MessageWindowConverter
    {
        Ascii,
        Hex,
        Script
    };

    public enum PacketLogging_Options
    {
        None,
        All,
        Selected_IP
    };

    // how the end of a received message is detected
    public enum ReceiveTermMode
    {
        STX_ETX_Bytes,
        Timeout,
        Packet,
        Byte_Count,
        Script,
        RegEx,
        CommandResponse,
        // no end detection: received bytes stay in the buffer until it is dumped
        Disabled
    };

    public enum SendBoxConverter
    {
        Ascii,
        Hex,
        Script
    };

    public interface IMessageWindowConverters
    {
        /// <summary>
        /// Turns received bytes into text for the message window.
        /// </summary>
        string MessageWindowConverter(byte[] data);
    }

    public interface ISendBoxConverters
    {
        /// <summary>
        /// Turns send-box text into the bytes to transmit.
        /// </summary>
        byte[] SendBoxConverter(string text);
    }

    public interface IStartStopNotification
    {
        void UserPressedStartStopToolbarButton(StartStopNotification notification);
    }
}
