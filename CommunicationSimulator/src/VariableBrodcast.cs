using System.Collections.Generic;
using Common;

namespace CommunicationSimulator
{
    /// <summary>
    /// The variables one running simulator shares with the others by multicast, as JSON.
    /// </summary>
    public class VariableBrodcast
    {
        /// <summary>
        /// The sender's process id, so that a simulator skips its own broadcasts.
        /// </summary>
        public string LocalId { get; set; }

        public IList<AutoResponseStaticVariable> VaribleList { get; set; }
    }
}
