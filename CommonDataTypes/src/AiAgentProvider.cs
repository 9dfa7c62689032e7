/*
 * Names four AI chat providers, with implicit values zero through three.
 */
using Common_UI;

namespace Common_DataTypes
{
    public enum AiAgentProvider
    {
        ChatGPT,
        Claude,
        Grok,
        Gemini
    }
}
