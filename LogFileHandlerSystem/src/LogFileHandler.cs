using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace LogFileHandlerSystem
{
    public class LogFileHandler
    {
        #region variables
        FileStream fs;                                          // File log stream
        StreamWriter mStreamWriter;                             // Stream writer for logging to file
        private string mLogFileFolder;                          // Logfolder
        private string mLogFilePath;                            // LogFilePath
        private string mLogFileNameBase;                        // Logfilenamebase
        private int mCurrentFileLineCount;                      // Number of lines in the actual log file

        RichTextBox mRichTextBox;                               // Textbox object for displaying log messafes in real time    

        private Timer mFileWriteTimer = new Timer();            // Timer for file logging
        private Queue<LogMessage> mFileQueue = new Queue<LogMessage>();     // Queueu for file logging
        private int mLogfileWriteDelayMs = 1000;                    // Timer delay in ms
        private int mMaxNumberOfLinePerFile = 1000;                 // Max number of line before split

        private Timer mRichTextBoxTimer = new Timer();          // Timer for RichTextBox loggin
        private Queue<LogMessage> mRichTextBoxQueue = new Queue<LogMessage>(); // Queueu for RichTextBox logging
        private int mRichTextBoxWriteDelayMs = 300;            // Timer delay in ms

        private int mMaxNumberOfLinesRichTextBox = 1000;        // Max number of lines shown in the RichTextBox
        #endregion


        #region Logging methods    

        private class LogMessage
        {
            public DateTime TimeStamp;
            public string Text;
        }
        #endregion

        #region Public methods

        /// <param name="LogFileFolder">Absolute path to where the logfile is stored e.g. C:\LogFiles\</param>
        /// <param name="LogFileNameBase">Name of the logfile e.g. CommLog_ModbusTCP</param>
        /// <param name="RichTextBox">RichTextBox where the messages should be posted</param>
        /// <returns>Path of the created logfile</returns>
        public string InitLogging(string LogFileFolder, string LogFileNameBase, RichTextBox RichTextBox)
        {
            // The folder is joined to the file name by plain concatenation, so it must end with a
            // path separator or the two run together.
            mLogFileFolder = LogFileFolder;
            mLogFileNameBase = LogFileNameBase;
            mRichTextBox = RichTextBox;

            InitNewLogFile();
            StartFileLogging();

            return mLogFilePath;
        }

        private void InitNewLogFile()
        {
            // Rotated files are told apart by their start time, to the second, and by a number
            // when more than one starts within the same second.
            string timeStr = DateTime.Now.ToString("ddMMyy_HHmmss");

            mLogFilePath = mLogFileFolder + mLogFileNameBase + "_LogFile_" + timeStr + ".log";
            for (int i = 2; File.Exists(mLogFilePath); i++)
            {
                mLogFilePath = mLogFileFolder + mLogFileNameBase + "_LogFile_" + timeStr + "_" + i + ".log";
            }

            // Create the file if it does not exist
            Directory.CreateDirectory(Path.GetDirectoryName(mLogFilePath));
            if (!File.Exists(mLogFilePath))
            {
                fs = File.Create(mLogFilePath);
            }

            // Flush and close the old writer before replacing it so its buffered lines reach the
            // previous file and that file is released.
            if (mStreamWriter != null)
            {
                mStreamWriter.Flush();
                mStreamWriter.Close();
            }
            mStreamWriter = new StreamWriter(fs);
            mCurrentFileLineCount = 0;
        }

        public void StartFileLogging()
        {
            mFileWriteTimer.Tick += new EventHandler(mFileWriteTimer_Tick);
            mFileWriteTimer.Interval = mLogfileWriteDelayMs;
            mFileWriteTimer.Start();
        }

        public void StartTextBoxLogging()
        {
            // Windows Forms timers tick on the UI thread, which is what lets the tick handler
            // touch the RichTextBox directly.
            mRichTextBoxTimer.Tick += new EventHandler(mRichTextBoxTimer_Tick);
            mRichTextBoxTimer.Interval = mRichTextBoxWriteDelayMs;
            mRichTextBoxTimer.Start();
        }

        private void mRichTextBoxTimer_Tick(object sender, EventArgs e)
        {

            while (mRichTextBoxQueue.Count > 0)
            {
                LogMessage logMessage = mRichTextBoxQueue.Dequeue();

                // Once the box holds more than the limit, further messages are still dequeued but
                // dropped rather than shown.
                if (mRichTextBox.Lines.Length <= mMaxNumberOfLinesRichTextBox)
                {
                    mRichTextBox.AppendText(logMessage.Text + "\n");
                }
            }
        }

        public void StopFileLogging()
        {
            mFileWriteTimer.Stop();
        }


        private void mFileWriteTimer_Tick(object sender, EventArgs e)
        {

            // Drains everything queued since the last tick in one pass, in enqueue order.
            while (mFileQueue.Count > 0)
            {
                LogMessage logMessage = mFileQueue.Dequeue();

                // The count runs from 0 through 1000 before a rotation, so with a limit of 1000
                // each file takes 1001 lines.
                if (mCurrentFileLineCount <= mMaxNumberOfLinePerFile)
                {
                    mStreamWriter.WriteLine(logMessage.Text);
                }
                else
                {
                    InitNewLogFile();

                    mStreamWriter.WriteLine(logMessage.Text);
                }
                // Counts the line just written, so after a rotation the new file starts at 1.
                mCurrentFileLineCount++;

            }
            // One flush per tick, so the file on disk trails the queue by about one interval (1000
            // ms).
            mStreamWriter.Flush();
        }

        public void AppendLine(string text)
        {
            LogMessage logMessage = new LogMessage
            {
                Text = text,
                TimeStamp = DateTime.Now
            };

            // The same object goes into both queues, and each timer drains only its own.
            mFileQueue.Enqueue(logMessage);

            mRichTextBoxQueue.Enqueue(logMessage);
        }

        public void AppendLine(string text, DateTime TimeStamp)
        {
            LogMessage logMessage = new LogMessage
            {
                Text = text,
                TimeStamp = TimeStamp
            };

            mFileQueue.Enqueue(logMessage);

            mRichTextBoxQueue.Enqueue(logMessage);
        }

        public void OpenLogFolderInExplorer()
        {
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(mLogFileFolder);
            // The target is a folder, not a program, and .NET does not use the shell by default;
            // shell execution is what opens it in the file browser.
            startInfo.UseShellExecute = true;
            System.Diagnostics.Process.Start(startInfo);
        }


        #endregion
    }
}
