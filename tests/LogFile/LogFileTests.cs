/*
 * Checks LogFileHandler's rollover to a new file and its copy into a RichTextBox, and
 * CommunicationLogger's grouping of responses by request. The file test writes lines, pumps the
 * Windows Forms message loop until a second, non-empty file appears, and then stops logging before
 * reading the files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LogFileHandlerSystem;
using Xunit;

namespace Tests.LogFile
{
    [Collection("WinForms")]
    public class LogFileTests
    {
        [Fact]
        public void QueuedLinesReachTheFileAndTheBoxAndAFullFileIsFollowedByANewOne()
        {
            // Each run logs into its own new folder, and the path is passed with a trailing
            // separator.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            var box = new RichTextBox();
            var handler = new LogFileHandler();
            handler.InitLogging(folder, "Test", box);
            handler.StartTextBoxLogging();

            for (int i = 0; i < 1002; i++)
            {
                handler.AppendLine("line " + i);
            }
            // The handler's timers tick on this thread's message loop.
            var until = DateTime.Now.AddSeconds(10);
            // The newest file is taken to be the one whose name sorts last, and it must hold data
            // before the wait ends.
            while ((Directory.GetFiles(folder).Length < 2 || new FileInfo(Directory.GetFiles(folder).Max()).Length == 0) && DateTime.Now < until)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            handler.StopFileLogging();

            var files = Directory.GetFiles(folder).OrderBy(f => f).ToArray();
            Assert.Equal(2, files.Length);
            // The full file is read here, which works only once the handler has closed it.
            Assert.Equal(1001, File.ReadAllText(files[0]).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length);
            Assert.Equal("line 1001" + Environment.NewLine, ReadOpenFile(files[1]));
            // The box separates lines with \n, while the files use Environment.NewLine.
            Assert.StartsWith("line 0\n", box.Text);
        }

        // The handler keeps its current file open and shared with no one, which Mono enforces
        // within the process, so that file is read by another process.
        private static string ReadOpenFile(string path)
        {
            var cat = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("cat", "\"" + path + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Standard output is read to the end before WaitForExit, so a full pipe can't stall
            // cat while the test waits for it to exit.
            string text = cat.StandardOutput.ReadToEnd();
            cat.WaitForExit();
            return text;
        }

        [Fact]
        public void ResponsesAreGroupedUnderTheRequestWithTheSameBytes()
        {
            var logger = new CommunicationLogger();

            logger.AppendToLog(new byte[] { 1, 2 }, new byte[] { 10 }, 5);
            logger.AppendToLog(new byte[] { 3 }, new byte[] { 30 }, 7);
            logger.AppendToLog(new byte[] { 1, 2 }, new byte[] { 11 }, 6);

            // mMasterRequests is private, so it is read by reflection, and renaming that field
            // breaks this test.
            var requests = (List<MasterRequest>)typeof(CommunicationLogger).GetField("mMasterRequests", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(logger);
            // Requests {1, 2} and {3} give two groups in the order first seen; the second {1, 2}
            // adds its response 11 and its delay 6 to the first group.
            Assert.Equal(2, requests.Count);
            Assert.Equal(new[] { 10, 11 }, requests[0].SlaveResponses.Select(r => (int)r.Response[0]));
            Assert.Equal(new[] { 5, 6 }, requests[0].SlaveResponses.Select(r => r.ResponseDelayMs));
            Assert.Equal(new byte[] { 3 }, requests[1].Request);
        }
    }
}
