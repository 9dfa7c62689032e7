using System;
using System.Collections.Generic;

namespace CanCommunication
{
    /// <summary>
    /// A CAN adapter. Received frames go to CanBus from ReadMessages, which the main form calls
    /// on its own thread.
    /// </summary>
    public interface ICanDevice : IDisposable
    {
        CanBus CanBus { set; }

        bool IsOpen { get; }

        string HardwareID { get; }

        string DeviceFriendlyName { get; }

        IEnumerable<CanChannelConfiguration> Channels { get; }

        int Channel1BaudRate { get; set; }

        int Channel2BaudRate { get; set; }

        bool Open(string hardwareId);

        void Configure(List<CanChannelConfiguration> channels);

        void SetChannelBaudRate(int channel, int baudRate);

        void TransmitMessage(string channelNumber, string messageId, byte[] data);

        /// <summary>
        /// Hands the frames received since the last call to CanBus and updates its statistics.
        /// </summary>
        void ReadMessages();

        void Close();
    }

    public class CanChannelConfiguration
    {
        public int Number { get; set; }

        public int BaudRate { get; set; }

        public bool Enabled { get; set; }
    }
}
