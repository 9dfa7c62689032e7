/*
 * Runs a SequenceHandler end to end against a device simulated inside the test, and compiles user
 * scripts through ScriptingHelpers. The sequence test answers each sent PING by feeding a reply
 * straight back into the handler. It collects sends and output-window text in queues and waits for
 * RunningChanged to report false before checking them. The script tests compile source into a new
 * temp path each time, then call the default script's hooks or read the compiler's error list.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Common;
using Common_DataTypes;
using MessageHandlerSystem;
using ScriptingHandlerSystem;
using SequenceHandlerSystem;
using Xunit;
using static CommunicationsHandlerSystem.CommunicationsHandler;

namespace Tests.Handlers
{
    [Collection("WinForms")]
    public class SequenceAndScriptTests
    {
        private static SequenceLine Line(SequenceLineMode mode, string command, string arguments = "", string ifPass = "", string ifFail = "", string timeout = "")
        {
            return new SequenceLine() { Mode = mode, Command = command, Arguments = arguments, IfPassGoto = ifPass, IfFailGoto = ifFail, Timeout = timeout };
        }

        [Fact]
        public void SequenceSendsWaitsBranchesAndCountsInAVariable()
        {
            lock (VariablesLock.Instance)
            {
                Utilities.SimulatorVariablesReference = new SyncList<AutoResponseStaticVariable>();
                var sequence = new Sequence() { Name = "Poll" };
                foreach (var line in new[]
                {
                    Line(SequenceLineMode.SetVar, "Count", "0"),
                    Line(SequenceLineMode.Send, "PING"),
                    Line(SequenceLineMode.Wait_ResponseRegExMatch, @"PONG (\d+)", "%Reply%", ifFail: "6", timeout: "2000"),
                    Line(SequenceLineMode.IncrementVar, "%Count%"),
                    Line(SequenceLineMode.IfVarLessThan, "Count", "2", ifPass: "2"),
                    Line(SequenceLineMode.Send, "QUIT"),
                    Line(SequenceLineMode.Wait_ResponseExact, "BYE", ifFail: "9", timeout: "100"),
                    Line(SequenceLineMode.WriteToMsgWindow, "bye"),
                    Line(SequenceLineMode.WriteToMsgWindow, "done %Count% %Reply%")
                })
                {
                    sequence.SequenceLines.Add(line);
                }
                var handler = new SequenceHandler() { MessageHandler = new MessageHandler(BracketDataType.Decimal), CommunicationSimulatorSettings = new CommunicationSimulatorSettings() };
                handler.Sequences = new Sequences() { sequence };
                var sent = new ConcurrentQueue<string>();
                var written = new ConcurrentQueue<string>();
                var finished = new ManualResetEventSlim();
                int pongs = 0;
                handler.SendMessageEvent += (data, terminators) =>
                {
                    sent.Enqueue(Utilities.ByteArrayToString(data));
                    if (Utilities.ByteArrayToString(data) == "PING")
                        handler.ReceivedMessage(new MessagePacket() { Data = Utilities.StringToByteArray("PONG " + (++pongs * 7)) }, BracketDataType.Decimal, MessageSource.Remote);
                };
                Action<string> write = text => written.Enqueue(text);
                Utilities.WriteToOutputWindowEvent += write;
                handler.RunningChanged += running => { if (!running) finished.Set(); };

                handler.Play();

                Assert.True(finished.Wait(10000));
                // WriteToOutputWindowEvent is static, so the handler is removed after the run,
                // keeping other tests' writes out of this queue.
                Utilities.WriteToOutputWindowEvent -= write;
                Assert.Equal(new[] { "PING", "PING", "QUIT" }, sent);
                Assert.Equal(new[] { "done 2 14" }, written);
            }
        }

        private static CompilerResults Compile(string source)
        {
            // A new GUID-named folder under the temp path for each call keeps compiler output from
            // different tests apart.
            return ScriptingHelpers.CompileScript(source, false, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void DefaultScriptCompilesAndItsHooksRun()
        {
            CompilerResults results = Compile(new CommunicationSimulatorSettings().ScriptingCode.ScriptCode);

            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>().Select(e => e.Line + ": " + e.ErrorText)));
            // The compiled class is looked up by its bare name SimulatorScripting, with no
            // namespace.
            object script = results.CompiledAssembly.CreateInstance("SimulatorScripting");
            var handler = new MessageHandler(BracketDataType.Decimal) { CompiledScript = script };
            var packet = new MessagePacket() { Data = new byte[] { 65, 66 } };
            Assert.Same(packet, handler.MessageReceivedScript(packet));
            Assert.Equal(new byte[] { 65, 66 }, handler.SendBoxConverterViaScript("AB"));
            Assert.Equal(new byte[] { 1 }, handler.SendingBytesManipulationScript(new byte[] { 1 }));
            // MessageWindowConverter is not reached through MessageHandler here, so it is called
            // by reflection; its text joins the ASCII text, the dash-separated hex and the byte
            // count.
            Assert.Equal("AB / 41-42 / Length:2", script.GetType().GetMethod("MessageWindowConverter").Invoke(script, new object[] { packet.Data }));
            Assert.Null(script.GetType().GetMethod("PacketReceived").Invoke(script, new object[] { new DataPacket() }));
        }

        [Fact]
        public void ScriptErrorsGiveTheirLineAndText()
        {
            CompilerResults results = Compile("class SimulatorScripting\n{\n    int Broken() { return \"text\"; }\n}\n");

            CompilerError error = results.Errors.Cast<CompilerError>().Single(e => !e.IsWarning);
            Assert.Equal(3, error.Line);
            Assert.Equal("CS0029", error.ErrorNumber);
            Assert.Contains("string", error.ErrorText);
        }
    }
}
