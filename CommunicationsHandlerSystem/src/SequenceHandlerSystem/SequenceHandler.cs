/*
 * Runs one sequence at a time on a background thread, stepping through its lines and following
 * IfPassGoto and IfFailGoto targets. Play takes the sequence at SelectedSeqIndex, creates the
 * cancellation source under mRunLock and starts Run. Stop only cancels that source, and Run's
 * finally clears it again. While a run is active, ReceivedMessage turns messages from the other
 * side into strings in mReceived, and response waits take them from there. Tokens in commands and
 * arguments are replaced through MessageHandler, using the bracket data type from the settings, or
 * decimal when there are no settings.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using Common;
using Common_DataTypes;
using MessageHandlerSystem;
using static CommunicationsHandlerSystem.CommunicationsHandler;

namespace SequenceHandlerSystem
{
    /// <summary>
    /// Runs a sequence line by line on a thread of its own. Line numbers in IfPassGoto and
    /// IfFailGoto count from 1, as the builder shows them; a line that names none goes on with the
    /// next line.
    /// </summary>
    public class SequenceHandler
    {
        public delegate void SequenceTableUpdatedEventArgs(object sender);

        /// <summary>
        /// Filled by ReceivedMessage on the caller's thread and drained by WaitForResponse on the
        /// run thread. It is emptied when a run starts and before each Send line.
        /// </summary>
        private readonly BlockingCollection<string> mReceived = new BlockingCollection<string>();
        private readonly object mRunLock = new object();
        /// <summary>
        /// Non-null exactly while a run is in progress, which is what IsRunning reports. Play sets
        /// it and Run's finally clears it, both under mRunLock.
        /// </summary>
        private CancellationTokenSource mStop;
        private Sequences mSequences = new Sequences();

        public SequenceHandler()
        {
            SequenceBuilderDockableWindow = new SequenceBuilderDockableWindow(this);
        }

        /// <summary>
        /// Bytes to send, and whether the send terminators go with them.
        /// </summary>
        public event Action<byte[], bool> SendMessageEvent;

        public event SequenceTableUpdatedEventArgs ChangesApplied;

        /// <summary>
        /// Raised when a run starts (true) and when it ends (false).
        /// </summary>
        public event Action<bool> RunningChanged;

        public SequenceBuilderDockableWindow SequenceBuilderDockableWindow { get; }

        public Sequences Sequences
        {
            get { return mSequences; }
            // Replacing the list redraws the builder window but leaves SelectedSeqIndex as it was,
            // so Play checks the index against the new count.
            set
            {
                mSequences = value;
                SequenceBuilderDockableWindow.ShowSequences();
            }
        }

        public int SelectedSeqIndex { get; set; }

        public CommunicationSimulatorSettings CommunicationSimulatorSettings { get; set; }

        public MessageHandler MessageHandler { get; set; }

        public bool IsRunning
        {
            get { lock (mRunLock) return mStop != null; }
        }

        internal void OnChangesApplied()
        {
            ChangesApplied?.Invoke(this);
        }

        /// <summary>
        /// Messages from the other side while a sequence runs are what its Wait_Response lines
        /// look for.
        /// </summary>
        public void ReceivedMessage(MessagePacket messagePacket, BracketDataType bracketDataType, MessageSource source)
        {
            // Nothing is queued outside a run, so old messages cannot satisfy a later wait. Local
            // messages and packets without data are skipped too.
            if (IsRunning && (source != MessageSource.Local) && (messagePacket?.Data != null))
            {
                mReceived.Add(Utilities.ByteArrayToString(messagePacket.Data));
            }
        }

        /// <summary>
        /// Starts the selected sequence, unless one is running.
        /// </summary>
        public void Play()
        {
            // An index outside the list, such as -1, gives null, and Play returns without
            // starting.
            Sequence sequence = ((SelectedSeqIndex >= 0) && (SelectedSeqIndex < mSequences.Count)) ? mSequences[SelectedSeqIndex] : null;
            lock (mRunLock)
            {
                // The check and the assignment share one lock, so two Play calls at once start at
                // most one run.
                if ((sequence == null) || (mStop != null))
                {
                    return;
                }
                mStop = new CancellationTokenSource();
            }
            // Drops messages left from an earlier run. This happens after mStop is set, so a
            // message that arrives in between is dropped as well.
            while (mReceived.TryTake(out _)) { }
            RunningChanged?.Invoke(true);
            // Safe to read without the lock: nothing clears mStop until Run's finally, and that
            // thread has not started yet.
            CancellationToken stop = mStop.Token;
            new Thread(() => Run(sequence, stop)) { IsBackground = true, Name = "Sequence " + sequence.Name }.Start();
        }

        public void Stop()
        {
            lock (mRunLock)
            {
                mStop?.Cancel();
            }
        }

        private void Run(Sequence sequence, CancellationToken stop)
        {
            try
            {
                int index = 0;
                while ((index >= 0) && (index < sequence.SequenceLines.Count) && !stop.IsCancellationRequested)
                {
                    SequenceLine line = sequence.SequenceLines[index];
                    bool? passed = RunLine(line, stop);
                    // Action lines give null, so they take neither target and fall through to the
                    // next line.
                    string target = (passed == true) ? line.IfPassGoto : (passed == false) ? line.IfFailGoto : null;
                    if (int.TryParse(target, out int lineNumber))
                    {
                        index = lineNumber - 1;
                    }
                    else if ((passed == false) && IsWait(line.Mode))
                    {
                        // Only a failed wait without a numeric IfFailGoto ends the run this way. A
                        // failed IfVar test with no target just goes on to the next line.
                        Utilities.WriteToOutputWindow("Sequence '" + sequence.Name + "' stopped: no response at line " + (index + 1));
                        break;
                    }
                    else
                    {
                        index++;
                    }
                }
            }
            finally
            {
                // Runs after a normal end, after a break, after Stop, and when a line throws. So
                // IsRunning turns false and RunningChanged(false) is raised in each case, while
                // any exception still propagates.
                lock (mRunLock)
                {
                    mStop = null;
                }
                RunningChanged?.Invoke(false);
            }
        }

        private static bool IsWait(SequenceLineMode mode)
        {
            return (mode == SequenceLineMode.Wait_ResponseExact) || (mode == SequenceLineMode.Wait_ResponseContains)
                || (mode == SequenceLineMode.Wait_ResponseRegExMatch) || (mode == SequenceLineMode.Wait_ResponseStartsWith);
        }

        /// <summary>
        /// With no settings, tokens are replaced as decimal.
        /// </summary>
        private BracketDataType BracketDataType => CommunicationSimulatorSettings?.Bracket_DataType ?? BracketDataType.Decimal;

        private string Tokens(string text)
        {
            return MessageHandler.ReplaceAllTokensInString(text, BracketDataType);
        }

        /// <summary>
        /// Runs one line: true or false where it tests something, null where it only acts.
        /// </summary>
        private bool? RunLine(SequenceLine line, CancellationToken stop)
        {
            // For variable lines, Command holds the name. Surrounding % signs are stripped, so
            // %count% and count name the same variable.
            string variable = (line.Command ?? "").Trim('%');
            switch (line.Mode)
            {
                case SequenceLineMode.Send:
                    // Emptying the queue before every send means a following wait only matches
                    // replies that arrive after this send.
                    while (mReceived.TryTake(out _)) { }
                    // Tokens are replaced first, then the text is converted to bytes as hex,
                    // through the script, or as plain text. Plain text is also used when there are
                    // no settings.
                    byte[] data = (CommunicationSimulatorSettings?.Send_Box_Converter == SendBoxConverter.Hex) ? Utilities.HexStringToByteArray(Tokens(line.Command))
                        : (CommunicationSimulatorSettings?.Send_Box_Converter == SendBoxConverter.Script) ? MessageHandler.SendBoxConverterViaScript(Tokens(line.Command))
                        : Utilities.StringToByteArray(Tokens(line.Command));
                    // True sends the terminators with the bytes.
                    SendMessageEvent?.Invoke(data, true);
                    return null;
                case SequenceLineMode.Wait_Milliseconds:
                    // Waiting on the cancel handle instead of sleeping lets Stop end the pause at
                    // once. Text that is not an integer waits 0 ms, and -1 waits until Stop.
                    stop.WaitHandle.WaitOne(int.TryParse(Tokens(line.Command), out int ms) ? ms : 0);
                    return null;
                case SequenceLineMode.WriteToMsgWindow:
                    Utilities.WriteToOutputWindow(Tokens(line.Command));
                    return null;
                case SequenceLineMode.SetVar:
                    Utilities.SetSimulatorVariableValue(variable, Tokens(line.Arguments));
                    return null;
                case SequenceLineMode.IncrementVar:
                case SequenceLineMode.DecrementVar:
                    // Both numbers are read in invariant culture. The step is 1 when Arguments is
                    // empty or not a number, and a current value that is not a number counts as 0.
                    // Examples: abc incremented with empty Arguments becomes 1, and 2.5
                    // decremented by 0.5 becomes 2.
                    double step = double.TryParse(Tokens(line.Arguments), NumberStyles.Float, CultureInfo.InvariantCulture, out double s) ? s : 1;
                    Utilities.SetSimulatorVariableValue(variable, (Number(VariableValue(variable)) + ((line.Mode == SequenceLineMode.IncrementVar) ? step : -step)).ToString(CultureInfo.InvariantCulture));
                    return null;
                case SequenceLineMode.IfVarEquals:
                case SequenceLineMode.IfVarGreaterThan:
                case SequenceLineMode.IfVarLessThan:
                    // A variable that does not exist reads as an empty string, which is compared
                    // as text.
                    int comparison = Compare(VariableValue(variable), Tokens(line.Arguments));
                    return (line.Mode == SequenceLineMode.IfVarEquals) ? (comparison == 0) : (line.Mode == SequenceLineMode.IfVarGreaterThan) ? (comparison > 0) : (comparison < 0);
                default:
                    // Every other mode is treated as a response wait, and WaitForResponse matches
                    // any mode it does not name as RegEx.
                    return WaitForResponse(line, stop);
            }
        }

        /// <summary>
        /// Waits up to Timeout ms (no limit when empty or 0) for a received message that matches
        /// Command. A RegEx match stores its groups in the variables Arguments names, in order.
        /// </summary>
        private bool WaitForResponse(SequenceLine line, CancellationToken stop)
        {
            // A Timeout that is missing, not a number, zero or negative means no limit
            // (Timeout.Infinite, which is -1).
            int timeout = (int.TryParse(line.Timeout, out int t) && (t > 0)) ? t : Timeout.Infinite;
            // Math.Max keeps the -1 of the unlimited case from moving the deadline into the past.
            // In that case the deadline is never read.
            var deadline = DateTime.Now.AddMilliseconds(Math.Max(timeout, 0));
            PatternMatchMode mode = (line.Mode == SequenceLineMode.Wait_ResponseExact) ? PatternMatchMode.Exact
                : (line.Mode == SequenceLineMode.Wait_ResponseContains) ? PatternMatchMode.Contains
                : (line.Mode == SequenceLineMode.Wait_ResponseStartsWith) ? PatternMatchMode.StartsWith
                : PatternMatchMode.RegEx;
            while (!stop.IsCancellationRequested)
            {
                // Each pass waits only for the time left, so messages that do not match do not
                // extend the total. Example: with a 1000 ms timeout and a mismatch at 300 ms, the
                // next pass waits about 700 ms. Once the deadline has passed, the wait is 0 and
                // only a message already queued can be taken.
                int wait = (timeout == Timeout.Infinite) ? Timeout.Infinite : (int)Math.Max(0, (deadline - DateTime.Now).TotalMilliseconds);
                string received;
                try
                {
                    // TryTake returns false on timeout and throws when stop is cancelled. Both
                    // count as a failed wait.
                    if (!mReceived.TryTake(out received, wait, stop))
                    {
                        return false;
                    }
                }
                catch (OperationCanceledException)
                {
                    return false;
                }
                // A message that does not match has already been taken, so it is lost to later
                // waits in this run.
                if (MessageHandler.PatternMatches(mode, line.Command, received, BracketDataType, line.RegexVariableNamesAsList))
                {
                    return true;
                }
            }
            // Reached only when Stop was requested before another message was taken.
            return false;
        }

        private static string VariableValue(string name)
        {
            var variables = Utilities.SimulatorVariablesReference;
            // Names are compared exactly, case included, and the first match wins. With no list or
            // no such name, the result is an empty string.
            return variables?.FirstOrDefault(v => v.Name == name)?.Value ?? "";
        }

        private static double Number(string text)
        {
            // Text that is not a number in invariant culture counts as 0.
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0;
        }

        /// <summary>
        /// By number when both are numbers, else by text.
        /// </summary>
        private static int Compare(string value, string other)
        {
            // Both values must parse, or the comparison falls back to ordinal text. Example: 10
            // against 9 gives 1. But 10 against 9a compares the character 1 with 9, so 10 counts
            // as less.
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double a) && double.TryParse(other, NumberStyles.Float, CultureInfo.InvariantCulture, out double b))
            {
                return a.CompareTo(b);
            }
            return string.CompareOrdinal(value, other);
        }
    }
}
