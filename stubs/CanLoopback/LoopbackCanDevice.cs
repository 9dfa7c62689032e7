// Stand-in for a CAN adapter: this machine has no CAN hardware, no vendor driver and no
// SocketCAN or vcan in its kernel. An in-process adapter with channels 1 and 2 that receives every
// frame it transmits, so the receive, watch, clone and statistics paths run as with a real bus.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace CanCommunication
{
    public class LoopbackCanDevice : ICanDevice
    {
        public const string LoopbackHardwareID = "loopback";

        private readonly object mLock = new object();
        private readonly Queue<CanRxMessage> mReceived = new Queue<CanRxMessage>();
        private readonly Stopwatch mClock = new Stopwatch();
        private List<CanChannelConfiguration> mChannels = NewChannels();
        private CanBus mCanBus;

        // Counts since Open, and where they stood at the last rate update.
        private long mTxCount, mRxCount, mErrorCount, mTxBits;
        private long mLastTxCount, mLastRxCount, mLastErrorCount, mLastTxBits;
        private double mLastRateUpdateMs, mPeakLoad;

        public static IEnumerable<CanDeviceDescriptor> Discover()
        {
            yield return new CanDeviceDescriptor()
            {
                HardwareID = LoopbackHardwareID,
                FriendlyName = "Loopback CAN (stand-in)",
                Channels = NewChannels(),
                Create = () => new LoopbackCanDevice()
            };
        }

        private static List<CanChannelConfiguration> NewChannels()
        {
            return new List<CanChannelConfiguration>()
            {
                new CanChannelConfiguration() { Number = 1, BaudRate = 500000, Enabled = true },
                new CanChannelConfiguration() { Number = 2, BaudRate = 500000, Enabled = true }
            };
        }

        public CanBus CanBus
        {
            set { mCanBus = value; }
        }

        public bool IsOpen { get; private set; }

        public string HardwareID => LoopbackHardwareID;

        public string DeviceFriendlyName => "Loopback CAN (stand-in)";

        public IEnumerable<CanChannelConfiguration> Channels => mChannels;

        public int Channel1BaudRate
        {
            get { return mChannels[0].BaudRate; }
            set { mChannels[0].BaudRate = value; }
        }

        public int Channel2BaudRate
        {
            get { return mChannels[1].BaudRate; }
            set { mChannels[1].BaudRate = value; }
        }

        public bool Open(string hardwareId)
        {
            if (hardwareId != LoopbackHardwareID)
            {
                return false;
            }
            lock (mLock)
            {
                mReceived.Clear();
                mTxCount = mRxCount = mErrorCount = mTxBits = 0;
                mLastTxCount = mLastRxCount = mLastErrorCount = mLastTxBits = 0;
                mLastRateUpdateMs = 0;
                mPeakLoad = 0;
                mClock.Restart();
                IsOpen = true;
            }
            return true;
        }

        public void Configure(List<CanChannelConfiguration> channels)
        {
            foreach (var configuration in channels)
            {
                var channel = mChannels.FirstOrDefault(c => c.Number == configuration.Number)
                    ?? throw new ArgumentException("The loopback adapter has no CAN channel " + configuration.Number + ".");
                channel.BaudRate = configuration.BaudRate;
                channel.Enabled = configuration.Enabled;
            }
        }

        public void SetChannelBaudRate(int channel, int baudRate)
        {
            (mChannels.FirstOrDefault(c => c.Number == channel)
                ?? throw new ArgumentException("The loopback adapter has no CAN channel " + channel + ".")).BaudRate = baudRate;
        }

        /// <summary>
        /// Nothing reaches a wire. The frame is queued at once as received on the channel it was
        /// sent on, whatever the baud rate. So no frame takes bus time or meets a bus error as on a
        /// real CAN bus, and the error count grows only for bad input or a disabled channel.
        /// </summary>
        public void TransmitMessage(string channelNumber, string messageId, byte[] data)
        {
            if (!IsOpen)
            {
                throw new InvalidOperationException("The CAN adapter is not open.");
            }
            CanFrame frame;
            try
            {
                frame = CanFrame.Parse(channelNumber, messageId, data);
                if (!mChannels.Any(c => (c.Number == frame.Channel) && c.Enabled))
                {
                    throw new ArgumentException("CAN channel " + frame.Channel + " is not enabled on the adapter.");
                }
            }
            catch (ArgumentException)
            {
                lock (mLock)
                {
                    mErrorCount++;
                }
                throw;
            }

            lock (mLock)
            {
                mTxCount++;
                // Frame bits without stuffing: 47 for an 11-bit ID, 67 for a 29-bit one, plus data.
                mTxBits += (frame.IsExtended ? 67 : 47) + (8 * frame.Data.Length);
                mReceived.Enqueue(new CanRxMessage()
                {
                    ChannelNumber = frame.Channel.ToString(),
                    MessageId = frame.MessageId,
                    RawBytes = (byte[])frame.Data.Clone(),
                    ByteCount = frame.Data.Length,
                    TimeStamp = DateTime.Now,
                    // Never 0, which the bus reads as "no earlier frame".
                    HardwareTimeStamp = Math.Max(mClock.Elapsed.TotalMilliseconds, double.Epsilon),
                    TxRx = "Rx"
                });
            }
        }

        public void ReadMessages()
        {
            List<CanRxMessage> frames;
            lock (mLock)
            {
                frames = mReceived.ToList();
                mReceived.Clear();
                mRxCount += frames.Count;
            }
            if (mCanBus == null)
            {
                return;
            }
            foreach (var frame in frames)
            {
                mCanBus.AddOrUpdateCanMessage(frame);
            }
            UpdateStatistics(mCanBus.CanBusStatistics);
        }

        private void UpdateStatistics(CanBusStatistics statistics)
        {
            lock (mLock)
            {
                statistics.SetStatistic("Messages Total", mTxCount + mRxCount);
                statistics.SetStatistic("Messages Rx Total", mRxCount);
                statistics.SetStatistic("Messages Tx Total", mTxCount);
                statistics.SetStatistic("Errors Total", mErrorCount);

                // Rates and load are taken over the last second or more.
                double nowMs = mClock.Elapsed.TotalMilliseconds;
                double seconds = (nowMs - mLastRateUpdateMs) / 1000;
                if (seconds < 1)
                {
                    return;
                }
                statistics.SetStatistic("Messages Msg/s", (long)((mTxCount + mRxCount - mLastTxCount - mLastRxCount) / seconds));
                statistics.SetStatistic("Messages Rx Msg/s", (long)((mRxCount - mLastRxCount) / seconds));
                statistics.SetStatistic("Messages Tx Msg/s", (long)((mTxCount - mLastTxCount) / seconds));
                statistics.SetStatistic("Errors Err/s", (long)((mErrorCount - mLastErrorCount) / seconds));
                // Load is the share of the enabled channels' bit rate that the frames used.
                long bitRate = mChannels.Where(c => c.Enabled).Sum(c => (long)c.BaudRate);
                // Counts only transmitted bits, without stuffing or interframe space, against the
                // enabled channels' rates added together. On a real bus, the same traffic would
                // show a higher load.
                double load = (bitRate > 0) ? (mTxBits - mLastTxBits) / seconds / bitRate * 100 : 0;
                mPeakLoad = Math.Max(mPeakLoad, load);
                statistics.SetStatistic("Load %", load);
                statistics.SetStatistic("Peak Load %", mPeakLoad);

                mLastTxCount = mTxCount;
                mLastRxCount = mRxCount;
                mLastErrorCount = mErrorCount;
                mLastTxBits = mTxBits;
                mLastRateUpdateMs = nowMs;
            }
        }

        public void Close()
        {
            lock (mLock)
            {
                IsOpen = false;
                mReceived.Clear();
                mClock.Stop();
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
