using System;
using System.Collections.Generic;
using System.Linq;

namespace CanCommunication
{
    /// <summary>
    /// The CAN adapters this build can drive. The settings may hold an adapter's ID without the
    /// "intrepid:" prefix that discovery reports, so both forms find it.
    /// </summary>
    public static class CanDeviceRegistry
    {
        private static readonly object mLock = new object();
        private static List<CanDeviceDescriptor> mKnown = new List<CanDeviceDescriptor>();

        /// <summary>
        /// Lists the adapters that are present now and remembers them for GetKnown and Create.
        /// </summary>
        public static CanDiscoveryResult Discover()
        {
            // The only backend built here is the loopback stand-in (stubs/CanLoopback).
            var devices = LoopbackCanDevice.Discover().ToList();
            lock (mLock)
            {
                mKnown = devices;
            }
            return new CanDiscoveryResult() { Devices = devices };
        }

        /// <summary>
        /// The adapter of that ID found by the last discovery, or null.
        /// </summary>
        public static CanDeviceDescriptor GetKnown(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            lock (mLock)
            {
                return mKnown.FirstOrDefault(d => (d.HardwareID == id) || (d.HardwareID == "intrepid:" + id));
            }
        }

        /// <summary>
        /// A closed device for the adapter of that ID, discovering adapters when it is not known
        /// yet; null when no adapter has the ID.
        /// </summary>
        public static ICanDevice Create(string deviceHardwareID)
        {
            var descriptor = GetKnown(deviceHardwareID);
            if (descriptor == null)
            {
                Discover();
                descriptor = GetKnown(deviceHardwareID);
            }
            return descriptor?.Create();
        }
    }

    public class CanDiscoveryResult
    {
        public List<CanDeviceDescriptor> Devices { get; set; }
    }

    public class CanDeviceDescriptor
    {
        public string HardwareID { get; set; }

        public string FriendlyName { get; set; }

        public List<CanChannelConfiguration> Channels { get; set; }

        /// <summary>
        /// Makes a device object for this adapter.
        /// </summary>
        public Func<ICanDevice> Create { get; set; }
    }
}
