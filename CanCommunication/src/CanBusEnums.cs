using System.ComponentModel;

namespace CanCommunication
{
    /// <summary>
    /// How a payload, a slice of it or a message ID is shown or sent. Saved by name in simulator
    /// files, and the transmit grid's combo shows each Description.
    /// </summary>
    public enum CanBusDataType
    {
        [Description("Raw Hex")] RawHex,
        [Description("Raw Dec")] RawDec,
        [Description("Raw Bin")] RawBin,
        [Description("Raw Bit")] RawBit,
        [Description("Float 64")] Float64,
        [Description("Signed Int 64")] SInt64,
        [Description("Unsigned Int 64")] UInt64,
        [Description("Float 32")] Float32,
        [Description("Signed Int 32")] SInt32,
        [Description("Unsigned Int 32")] UInt32,
        [Description("Signed Int 16")] SInt16,
        [Description("Unsigned Int 16")] UInt16,
        [Description("Signed Int 8")] SInt8,
        [Description("Unsigned Int 8")] UInt8,
        [Description("Ascii")] Ascii
    };

    public enum CanBusByteOrder
    {
        [Description("LSB (Intel)")] LSB,
        [Description("MSB (Motorola)")] MSB
    };

    public enum CanBusTransmitFunction
    {
        [Description("None")] None,
        [Description("Sine")] SineWave,
        [Description("Square")] SquareWave,
        [Description("Sawtooth")] SawtoothWave,
        [Description("Triangle")] TriangleWave,
        [Description("Clone")] CloneChannel
    };

    /// <summary>
    /// Repeat intervals. The repeat timer ticks every 50 ms, so each is a multiple of 50.
    /// </summary>
    public enum CanBusRepeatMS
    {
        [Description("50 ms")] ms50,
        [Description("100 ms")] ms100,
        [Description("200 ms")] ms200,
        [Description("250 ms")] ms250,
        [Description("500 ms")] ms500,
        [Description("1000 ms")] ms1000,
        [Description("2000 ms")] ms2000,
        [Description("5000 ms")] ms5000
    };
}
