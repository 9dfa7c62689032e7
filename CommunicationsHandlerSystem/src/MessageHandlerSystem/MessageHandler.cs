using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Common;
using Common_DataTypes;
using WeifenLuo.WinFormsUI.Docking;

namespace MessageHandlerSystem
{
    /// <summary>
    /// Answers received messages from the auto-response table, replaces tokens in outgoing text
    /// and runs the user script's hooks around receiving and sending.
    /// </summary>
    public class MessageHandler
    {
        /// <summary>
        /// Each call that reads bracket data is given the bracket type in force then.
        /// </summary>
        public MessageHandler(BracketDataType bracketDataType)
        {
        }

        public event AutoResponseLinesUpdatedEventArgs AutoResponseUpdated;

        public AutoResponseLines AutoResponseLines { get; set; } = new AutoResponseLines();

        /// <summary>
        /// The variables the whole program shares (the same list as
        /// Utilities.SimulatorVariablesReference).
        /// </summary>
        public SyncList<AutoResponseStaticVariable> LocalVariables { get; set; } = new SyncList<AutoResponseStaticVariable>();

        public BindingList<AutoResponseStaticVariable> IntiVariables { get; set; }

        /// <summary>
        /// The main form's context. Variables change through LocalVariables, which already
        /// raises its events on the form's thread.
        /// </summary>
        public SynchronizationContext uiContext { get; set; }

        /// <summary>
        /// The instance of the user's compiled script class, or null.
        /// </summary>
        public object CompiledScript { get; set; }

        public AutoResponseEditor AutoResponseEditor { get; private set; }

        public void ConstructEditor()
        {
            AutoResponseEditor = new AutoResponseEditor() { AutoResponseLines = AutoResponseLines };
            AutoResponseEditor.AutoResponseUpdated += (sender, lines) => AutoResponseUpdated?.Invoke(this, lines);
        }

        public void DisplayEditor(DockPanel dockPanel)
        {
            AutoResponseEditor.Show(dockPanel);
            AutoResponseEditor.DockState = DockState.DockBottom;
        }

        #region Auto response

        /// <summary>
        /// The response to a received message, converted to bytes by the send-box converter, or
        /// null when nothing answers. A compiled script's PreAutoResponseHandler answers first;
        /// then the first line of the table that matches, or else a NoMatchResponse line.
        /// </summary>
        public byte[] CheckForAutoResponse(byte[] dataWithoutTerminators, MessagePacket messagePacket, BracketDataType bracketDataType, SendBoxConverter sendBoxConverter)
        {
            byte[] scriptResponse = (byte[])CallScript("PreAutoResponseHandler", messagePacket, null);
            if (scriptResponse != null)
            {
                return scriptResponse;
            }

            string received = Utilities.ByteArrayToString(dataWithoutTerminators ?? new byte[0]);
            AutoResponseLine answer = AutoResponseLines.FirstOrDefault(line => Matches(line, received, bracketDataType))
                ?? AutoResponseLines.FirstOrDefault(line => line.Mode == PatternMatchMode.NoMatchResponse);
            if (answer == null)
            {
                return null;
            }

            foreach (AutoResponseStaticVariable variable in answer.StaticVariablesAsList)
            {
                Utilities.SetSimulatorVariableValue(variable.Name, variable.Value);
            }
            if (int.TryParse(answer.ResponseDelayMs, out int delayMs) && (delayMs > 0))
            {
                Thread.Sleep(delayMs);
            }

            string response = ReplaceAllTokensInString(answer.ResponseMessage, bracketDataType);
            switch (sendBoxConverter)
            {
                case SendBoxConverter.Hex:
                    return Utilities.HexStringToByteArray(response);
                case SendBoxConverter.Script:
                    return SendBoxConverterViaScript(response);
                default:
                    return Utilities.StringToByteArray(response);
            }
        }

        private bool Matches(AutoResponseLine line, string received, BracketDataType bracketDataType)
        {
            return PatternMatches(line.Mode, line.ReceivedMessagePattern, received, bracketDataType, line.RegexVariableNamesAsList);
        }

        /// <summary>
        /// Whether the pattern matches the whole text (Exact), a part of it (Contains, RegEx) or its
        /// start (StartsWith); tokens in the other patterns are replaced first. A RegEx match
        /// stores its groups in the named variables, in order.
        /// </summary>
        public bool PatternMatches(PatternMatchMode mode, string pattern, string text, BracketDataType bracketDataType, IList<string> regexVariableNames)
        {
            if (mode == PatternMatchMode.RegEx)
            {
                Match match = Regex.Match(text, pattern);
                for (int i = 0; match.Success && (regexVariableNames != null) && (i < regexVariableNames.Count) && (i + 1 < match.Groups.Count); i++)
                {
                    Utilities.SetSimulatorVariableValue(regexVariableNames[i], match.Groups[i + 1].Value);
                }
                return match.Success;
            }
            string expected = ReplaceAllTokensInString(pattern, bracketDataType);
            switch (mode)
            {
                case PatternMatchMode.Exact:
                    return text == expected;
                case PatternMatchMode.Contains:
                    return text.Contains(expected);
                case PatternMatchMode.StartsWith:
                    return text.StartsWith(expected, StringComparison.Ordinal);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Replaces each %Name% with the variable's value and each &lt;nn&gt; with the character
        /// of that code, read as decimal or hex by the bracket type.
        /// </summary>
        public string ReplaceAllTokensInString(string text, BracketDataType bracketDataType)
        {
            return Utilities.ByteArrayToString(Utilities.BracketsToBytes(Utilities.ReplaceVariablesNameWithValues(text), bracketDataType));
        }

        #endregion

        #region Script hooks

        /// <summary>
        /// Calls the compiled script's method of that name, or returns otherwise when there is no
        /// script or the script has no such method.
        /// </summary>
        private object CallScript(string methodName, object argument, object otherwise)
        {
            var method = CompiledScript?.GetType().GetMethod(methodName);
            return (method == null) ? otherwise : method.Invoke(CompiledScript, new[] { argument });
        }

        public MessagePacket MessageReceivedScript(MessagePacket messagePacket)
        {
            return (MessagePacket)CallScript("MessageReceived", messagePacket, messagePacket);
        }

        public byte[] PostAutoResponseHandlerViaScript(byte[] data)
        {
            return (byte[])CallScript("PostAutoResponseHandler", data, data);
        }

        /// <summary>
        /// The bytes for send-box text; null cancels the send.
        /// </summary>
        public byte[] SendBoxConverterViaScript(string text)
        {
            return (byte[])CallScript("SendBoxConverter", text, Utilities.StringToByteArray(text));
        }

        public byte[] SendingBytesManipulationScript(byte[] data)
        {
            return (byte[])CallScript("SendingBytesManipulationScript", data, data);
        }

        public MessagePacket SendingBytesManipulationScript(MessagePacket messagePacket)
        {
            messagePacket.Data = SendingBytesManipulationScript(messagePacket.Data);
            return messagePacket;
        }

        public void UserPressedStartStopToolbarButtonViaScript(StartStopNotification notification)
        {
            CallScript("UserPressedStartStopToolbarButton", notification, null);
        }

        #endregion
    }
}
