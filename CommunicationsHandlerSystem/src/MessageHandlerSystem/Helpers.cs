using Common;
using Common_DataTypes;

namespace MessageHandlerSystem
{
    /// <summary>
    /// Common tasks for user scripts.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// The settings of the simulator that is loaded.
        /// </summary>
        public static CommunicationSimulatorSettings SimulatorSettings { get; set; }

        /// <summary>
        /// Sets a simulator variable, creating it when there is none of that name.
        /// </summary>
        public static void SetSimulatorVariableValue(string name, string value)
        {
            Utilities.SetSimulatorVariableValue(name, value);
        }

        public static string ByteArrayToString(byte[] data)
        {
            return Utilities.ByteArrayToString(data);
        }

        public static byte[] StringToByteArray(string text)
        {
            return Utilities.StringToByteArray(text);
        }
    }
}
