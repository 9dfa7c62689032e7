/*
 * Checks MessageHandler's auto-response matching, token replacement and script hooks, and
 * FilterHandler's marking, using handlers built by NewHandler and text fed through Respond. Tests
 * that touch the static simulator variable list hold VariablesLock.Instance and install a fresh
 * list first, so values set elsewhere don't leak in. The hook test uses one handler twice: first
 * with no compiled script, where each hook passes its data on, then with the Script class
 * assigned.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Common_DataTypes;
using FilterHandlerSystem;
using MessageHandlerSystem;
using Xunit;
using static CommunicationsHandlerSystem.CommunicationsHandler;

namespace Tests.Handlers
{
    public class MessageHandlerTests
    {
        private static MessageHandler NewHandler(params AutoResponseLine[] lines)
        {
            var handler = new MessageHandler(BracketDataType.Decimal);
            foreach (var line in lines) handler.AutoResponseLines.Add(line);
            return handler;
        }

        private static string Respond(MessageHandler handler, string received, SendBoxConverter converter = SendBoxConverter.Ascii)
        {
            // Each call passes a new, empty MessagePacket and decimal bracket escapes, so <13> in
            // a response becomes byte 13; a null result means no line answered, and it stays null.
            byte[] response = handler.CheckForAutoResponse(Utilities.StringToByteArray(received), new MessagePacket(), BracketDataType.Decimal, converter);
            return (response == null) ? null : Utilities.ByteArrayToString(response);
        }

        [Fact]
        public void AutoResponsesAnswerByPatternModeAndSetVariables()
        {
            lock (VariablesLock.Instance)
            {
                Utilities.SimulatorVariablesReference = new SyncList<AutoResponseStaticVariable>();
                var handler = NewHandler(
                    new AutoResponseLine() { Mode = PatternMatchMode.Exact, ReceivedMessagePattern = "PING", ResponseMessage = "PONG" },
                    new AutoResponseLine() { Mode = PatternMatchMode.StartsWith, ReceivedMessagePattern = "GET", ResponseMessage = "VALUE<13>", StaticVariables = "%Gets%=1" },
                    new AutoResponseLine() { Mode = PatternMatchMode.RegEx, ReceivedMessagePattern = @"T=(\d+),H=(\d+)", RegexVariableNames = "%Temp%,%Hum%", ResponseMessage = "ACK %Temp%/%Hum%" },
                    new AutoResponseLine() { Mode = PatternMatchMode.Contains, ReceivedMessagePattern = "ERR", ResponseMessage = "RESET" },
                    new AutoResponseLine() { Mode = PatternMatchMode.NoMatchResponse, ResponseMessage = "?" });

                Assert.Equal("PONG", Respond(handler, "PING"));
                // PING2 fails the Exact line and matches no other pattern, so the NoMatchResponse
                // line answers with ?.
                Assert.Equal("?", Respond(handler, "PING2"));
                // GET X starts with GET, so <13> becomes a carriage return, and the line's
                // StaticVariables %Gets%=1 stores a variable named Gets without the percent signs.
                Assert.Equal("VALUE\r", Respond(handler, "GET X"));
                Assert.Equal("1", Utilities.SimulatorVariablesReference.Single(v => v.Name == "Gets").Value);
                // The two regex groups fill %Temp% and %Hum% in the order named, 21 then 40,
                // before the response is built.
                Assert.Equal("ACK 21/40", Respond(handler, "T=21,H=40"));
                Assert.Equal("RESET", Respond(handler, "AN ERROR"));
                // A handler holding only the PING line has no NoMatchResponse line, so unmatched
                // input yields null.
                Assert.Null(Respond(NewHandler(handler.AutoResponseLines.Take(1).ToArray()), "NOISE"));
                // With the Hex converter the response text 41 42 becomes the bytes 0x41 and 0x42,
                // which read back as AB.
                Assert.Equal("AB", Respond(NewHandler(new AutoResponseLine() { Mode = PatternMatchMode.Exact, ReceivedMessagePattern = "X", ResponseMessage = "41 42" }), "X", SendBoxConverter.Hex));
            }
        }

        [Fact]
        public void TokensBecomeVariableValuesAndBracketsBecomeBytes()
        {
            lock (VariablesLock.Instance)
            {
                Utilities.SimulatorVariablesReference = new SyncList<AutoResponseStaticVariable>();
                Helpers.SetSimulatorVariableValue("Id", "7");
                var handler = NewHandler();

                Assert.Equal("ID7\r\n", handler.ReplaceAllTokensInString("ID%Id%<13><10>", BracketDataType.Decimal));
                // The same escape written in hex, <0D>, also gives byte 13, because the bracket
                // type passed with the call governs here, not the one given to the constructor.
                Assert.Equal("ID7\r", handler.ReplaceAllTokensInString("ID%Id%<0D>", BracketDataType.Hex));
            }
        }

        // What a user's compiled script offers; each hook marks what it was given.
        public class Script
        {
            public StartStopNotification? Pressed;
            public MessagePacket MessageReceived(MessagePacket packet) { packet.TreatAsPureAscii = true; return packet; }
            /// <summary>
            /// The class has no base type, so the handler reaches these hooks by name; this one
            /// returns a single byte so its result can't be mistaken for an auto-response.
            /// </summary>
            public byte[] PreAutoResponseHandler(MessagePacket packet) => new byte[] { 1 };
            public byte[] PostAutoResponseHandler(byte[] data) => data.Concat(new byte[] { 2 }).ToArray();
            public byte[] SendBoxConverter(string text) => new byte[] { (byte)text.Length };
            public byte[] SendingBytesManipulationScript(byte[] data) => data.Reverse().ToArray();
            public void UserPressedStartStopToolbarButton(StartStopNotification notification) { Pressed = notification; }
        }

        [Fact]
        public void ScriptHooksRunTheScriptOrPassTheDataOn()
        {
            var handler = NewHandler(new AutoResponseLine() { Mode = PatternMatchMode.Exact, ReceivedMessagePattern = "A", ResponseMessage = "B" });
            var packet = new MessagePacket() { Data = new byte[] { 5, 6 } };

            // With no script each hook hands its input back or uses built-in behaviour: text
            // converts as ASCII, and the toolbar call does nothing.
            Assert.False(handler.MessageReceivedScript(packet).TreatAsPureAscii);
            Assert.Equal("B", Respond(handler, "A"));
            Assert.Equal(new byte[] { 5 }, handler.PostAutoResponseHandlerViaScript(new byte[] { 5 }));
            Assert.Equal(new byte[] { 65, 66 }, handler.SendBoxConverterViaScript("AB"));
            Assert.Equal(new byte[] { 5, 6 }, handler.SendingBytesManipulationScript(new byte[] { 5, 6 }));
            handler.UserPressedStartStopToolbarButtonViaScript(StartStopNotification.Stop);

            var script = new Script();
            handler.CompiledScript = script;

            Assert.True(handler.MessageReceivedScript(packet).TreatAsPureAscii);
            // Once a script is set, its PreAutoResponseHandler result {1} is returned instead of
            // the A line's B, and the post hook's extra byte 2 is not added here.
            Assert.Equal(new byte[] { 1 }, handler.CheckForAutoResponse(new byte[] { 65 }, packet, BracketDataType.Decimal, SendBoxConverter.Ascii));
            Assert.Equal(new byte[] { 5, 2 }, handler.PostAutoResponseHandlerViaScript(new byte[] { 5 }));
            Assert.Equal(new byte[] { 2 }, handler.SendBoxConverterViaScript("AB"));
            Assert.Equal(new byte[] { 6, 5 }, handler.SendingBytesManipulationScript(new byte[] { 5, 6 }));
            Assert.Equal(new byte[] { 6, 5 }, handler.SendingBytesManipulationScript(packet).Data);
            handler.UserPressedStartStopToolbarButtonViaScript(StartStopNotification.Stop);
            Assert.Equal(StartStopNotification.Stop, script.Pressed);
        }

        /// <summary>
        /// Rule 1 turns off the Local/Device1 side, so it checks only Remote and Device2; rule 2
        /// checks only Local and Device1; rule 3 would match DATA but is disabled. Blacklist marks
        /// a message that matches a rule, and Whitelist marks one that matches none. For example,
        /// DATA from Remote matches only the disabled rule, so Whitelist marks it.
        /// </summary>
        [Theory]
        [InlineData(FilterSystemMode.Blacklist, MessageSource.Remote, "NOISE 1", true)]
        [InlineData(FilterSystemMode.Blacklist, MessageSource.Device2, "DATA", false)]
        [InlineData(FilterSystemMode.Blacklist, MessageSource.Local, "NOISE 1", false)]
        [InlineData(FilterSystemMode.Blacklist, MessageSource.Device1, "PING", true)]
        [InlineData(FilterSystemMode.Whitelist, MessageSource.Remote, "NOISE 1", false)]
        [InlineData(FilterSystemMode.Whitelist, MessageSource.Remote, "DATA", true)]
        [InlineData(FilterSystemMode.Whitelist, MessageSource.Local, "PING", false)]
        [InlineData(FilterSystemMode.Whitelist, MessageSource.Local, "HELLO", true)]
        public void FiltersMarkMessagesByModeAndSide(FilterSystemMode mode, MessageSource source, string text, bool filtered)
        {
            var rules = new FilterRuleLines()
            {
                new FilterRuleLine() { Mode = PatternMatchMode.StartsWith, MatchPattern = "NOISE", ApplyToLocalOrDevice1 = false },
                new FilterRuleLine() { Mode = PatternMatchMode.RegEx, MatchPattern = "^P.NG$", ApplyToRemoteOrDevice2 = false },
                new FilterRuleLine() { Mode = PatternMatchMode.Contains, MatchPattern = "A", Disable = true }
            };
            var filter = new FilterHandler(mode, rules, NewHandler());

            Assert.Equal(filtered, filter.Filter(new MessagePacket() { Data = Utilities.StringToByteArray(text) }, BracketDataType.Decimal, source, true).MarkAsFiltered);
            // With the last argument false, nothing is marked, whatever the mode, side or text.
            Assert.False(filter.Filter(new MessagePacket() { Data = Utilities.StringToByteArray(text) }, BracketDataType.Decimal, source, false).MarkAsFiltered);
        }
    }
}
