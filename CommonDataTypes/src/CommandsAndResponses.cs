using System.Collections.Generic;

namespace Common_DataTypes
{
    /// <summary>
    /// The commands sent to a device, each with the response that followed, as the message tracer
    /// records them; saved in the simulator file.
    /// </summary>
    public class CommandsAndResponses : List<CommandAndResponse>
    {
    }

    public class CommandAndResponse
    {
        public MessagePacket Command { get; set; }

        /// <summary>
        /// null while no response has followed the command.
        /// </summary>
        public MessagePacket Response { get; set; }
    }
}
