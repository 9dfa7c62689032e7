using System.Collections.Generic;

namespace Common_DataTypes
{
    /// <summary>
    /// The AI agent's conversation, saved in the simulator file so that it goes on after a load.
    /// </summary>
    public class AiConversationState
    {
        public List<AiConversationMessage> Messages { get; set; } = new List<AiConversationMessage>();
    }

    public class AiConversationMessage
    {
        /// <summary>
        /// "user" or "assistant".
        /// </summary>
        public string Role { get; set; }

        public string Text { get; set; }
    }
}
