using System;
using System.Linq;
using Common;
using Common_DataTypes;
using MessageHandlerSystem;
using static CommunicationsHandlerSystem.CommunicationsHandler;

namespace FilterHandlerSystem
{
    /// <summary>
    /// Marks the messages that the filter rules keep out of the message window and away from the
    /// auto responses.
    /// </summary>
    public class FilterHandler
    {
        private readonly MessageHandler mMessageHandler;

        public FilterHandler(FilterSystemMode filterSystemMode, FilterRuleLines filterRuleLines, MessageHandler messageHandler)
        {
            FilterSystemMode = filterSystemMode;
            FilterRuleLines = filterRuleLines;
            mMessageHandler = messageHandler;
        }

        public FilterRuleLines FilterRuleLines { get; set; }

        public FilterSystemMode FilterSystemMode { get; set; }

        /// <summary>
        /// Sets MarkAsFiltered. Only the enabled rules for the message's side count: local or
        /// device 1, remote or device 2. A blacklist filters what one of them matches; a whitelist
        /// filters what none of them matches, when there is one. Filtering off filters nothing.
        /// </summary>
        public MessagePacket Filter(MessagePacket messagePacket, BracketDataType bracketDataType, MessageSource source, bool enabled)
        {
            bool localSide = (source == MessageSource.Local) || (source == MessageSource.Device1);
            var rules = (FilterRuleLines ?? new FilterRuleLines())
                .Where(rule => !rule.Disable && (localSide ? rule.ApplyToLocalOrDevice1 : rule.ApplyToRemoteOrDevice2)).ToList();
            string text = Utilities.ByteArrayToString(messagePacket.Data ?? new byte[0]);
            bool matched = rules.Any(rule => mMessageHandler.PatternMatches(rule.Mode, rule.MatchPattern, text, bracketDataType, null));

            messagePacket.MarkAsFiltered = enabled && ((FilterSystemMode == FilterSystemMode.Blacklist) ? matched : (rules.Count > 0) && !matched);
            return messagePacket;
        }
    }
}
