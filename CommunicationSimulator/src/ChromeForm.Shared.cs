/*
 * Holds the state the other parts of the main window share: the settings, the variable lists, the
 * communications, message, filter, sequence and CAN handlers, the compiled script, the timers and
 * every dockable window, all as fields. The helpers here restart the heartbeat timer from the
 * current settings, show or hide the four CAN windows as a group, change tool strip visibility
 * through the form's thread helper, and move the window onto a chosen screen. The AI agent window
 * is created by ConstructAiAgent, and BindAiConversation and ShowAiAgent both use that instance,
 * so they need it to have run first.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using AIAgent;
using CanCommunication;
using Common;
using Common_DataTypes;
using CommunicationsHandlerSystem;
using FilterHandlerSystem;
using MessageHandlerSystem;
using ScriptingHandlerSystem;
using SequenceHandlerSystem;
using WeifenLuo.WinFormsUI.Docking;
using Timer = System.Timers.Timer;

namespace CommunicationSimulator
{
    /// <summary>
    /// The members the other parts of the main window share.
    /// </summary>
    public partial class ChromeForm : Form
    {
        /// <summary>
        /// A compiled script: the instance of its class (null when the script has errors) and
        /// the compiler's results.
        /// </summary>
        public class CompilerResult
        {
            public CompilerResult(object compiledAssembly, CompilerResults compilerResults)
            {
                CompiledAssembly = compiledAssembly;
                CompilerResults = compilerResults;
            }

            public object CompiledAssembly { get; }

            public CompilerResults CompilerResults { get; }
        }

        private CommunicationSimulatorSettings mSimulatorSettings;
        private BindingList<AutoResponseStaticVariable> mIntiVariables;
        private SyncList<AutoResponseStaticVariable> mGlobalVariables;
        private CommunicationsHandler mCommunicationsHandler1;
        private CommunicationsHandler mCommunicationsHandler2;
        private CommunicationsHandler mCommunicationsHandlerVariablesynchroniser;
        private MessageHandler mMessageHandler;
        private FilterHandler mFilterHandlerSystem;
        private SequenceHandler mSequenceHandler;
        private CanBus mCanBus;
        private object mCompiledScript;
        private CompilerResults mCompilerResults;
        private SharpPcap.ICaptureDevice mPcapDevice;
        private PropertyGrid mSimulatorSettingsPropertyGrid;
        private Dictionary<string, string> mDisplayNameToPropertyTable;
        private DockPane mMainDockPane;
        private IntPtr mMainWindowHandle;
        private readonly object locker = new object();
        private bool busy;
        private bool mSettingsDirty;
        private bool mCurrentlyRepeating;
        private bool mLastStartOfCommunicationWasDevice1;
        private int canDrainScheduled;
        private int canCapabilityRequest;
        private int transmitFreqFilterCounter;
        private int fileBufferPointer;
        private int currentFileDumpCount;
        private StreamWriter logFile;
        private FileStream fs;

        private Multimedia.Timer mRepeatTimer;
        private Multimedia.Timer mCANTransmit_RepeatTimer;
        /// <summary>
        /// Timer here is System.Timers.Timer through the alias, so its Elapsed handlers run on a
        /// thread-pool thread, not the UI thread.
        /// </summary>
        private Timer mCAN_GUI_RepeatTimer;
        private Timer mCAN_DATA_RepeatTimer;
        private Timer mHeartbeatMessageTimer;

        private CommunicationsDockableWindow mCommunicationsDockableWindow;
        private PropertyDockableWindow mPropertyDockableWindow;
        private MessageTracerDockableWindow mMessageTracerDockableWindow;
        private DeviceCommandsToolDockableWindow mDeviceCommandsToolDockableWindow;
        private DeviceCommandsEditorDockableWindow mDeviceCommandEditorDockableWindow;
        private InitVariablesDockableWindow mInitVariablesDockableWindow;
        private LocalVariableToolDockableWindow mLocalVariableToolDockableWindow;
        private EditFiltersDockableWindow mEditFiltersDockableWindow;
        private ScriptingSystemEditorDockableWindow mScriptingSystemEditorDockableWindow;
        private SequenceBuilderDockableWindow mSequenceBuilderDockableWindow;
        private CanReceiveDockableWindow mCanReceiveDockableWindow;
        private CanTransmitDockableWindow mCanTransmitDockableWindow;
        private CanWatchDockableWindow mCanWatchDockableWindow;
        private CanStatisticsDockableWindow mCanStatisticsDockableWindow;
        private WebHttpClient.WebHttpClientDockableWindow mWebHttpClientDockableWindow;
        private NetStatHelperSystem.NetStatDockableWindow mNetStatDockableWindow;
        private AiAgentWindow mAiAgentWindow;

        /// <summary>
        /// The folder of the running program.
        /// </summary>
        private string ExecutableDirectory => Path.GetDirectoryName(Application.ExecutablePath);

        /// <summary>
        /// Whether the machine runs on battery. Mono has no power status; there it counts as AC
        /// power.
        /// </summary>
        private static bool OnBatteryPower
        {
            get
            {
                try
                {
                    // Only Offline counts as battery; Online and Unknown both give false.
                    return SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Offline;
                }
                catch (NotImplementedException)
                {
                    // Only NotImplementedException is caught; any other exception from the power
                    // query still propagates to the caller.
                    return false;
                }
            }
        }

        /// <summary>
        /// The send box's menu, which removes the text from its history.
        /// </summary>
        internal ContextMenuStrip SendTextContextMenu => contextMenuStrip_SendText;

        /// <summary>
        /// Starts the heartbeat's wait again: a heartbeat goes out after the repeat time without
        /// a send, while heartbeats are enabled.
        /// </summary>
        private void ResetHeartbeatTimer()
        {
            // The timer is created once and its Elapsed handler is attached only here, so repeated
            // resets never add a second handler.
            if (mHeartbeatMessageTimer == null)
            {
                mHeartbeatMessageTimer = new Timer();
                mHeartbeatMessageTimer.Elapsed += MHeartbeatMessageTimer_Elapsed;
            }
            // Stopping first makes the countdown begin again from zero: with a repeat time of 5000
            // ms, a send 3 seconds after the last reset pushes the next heartbeat to 8 seconds.
            mHeartbeatMessageTimer.Stop();
            // When heartbeats are off or the repeat time is zero or negative, the timer stays
            // stopped; this also keeps Interval from being given a value that is not above zero,
            // which System.Timers.Timer rejects.
            if (mSimulatorSettings.Heartbeat_Enabled && (mSimulatorSettings.Heartbeat_Message_Repeat_Time > 0))
            {
                mHeartbeatMessageTimer.Interval = mSimulatorSettings.Heartbeat_Message_Repeat_Time;
                mHeartbeatMessageTimer.Start();
            }
        }

        private void OpenAllCanWindows()
        {
            // Receive and Watch open as document tabs, while Transmit and Statistics dock at the
            // bottom and right edges of the same panel.
            mCanReceiveDockableWindow.Show(dockPanel1, DockState.Document);
            mCanWatchDockableWindow.Show(dockPanel1, DockState.Document);
            mCanTransmitDockableWindow.Show(dockPanel1, DockState.DockBottom);
            mCanStatisticsDockableWindow.Show(dockPanel1, DockState.DockRight);
        }

        private void HideAllCanWindows()
        {
            // The fields keep their windows, so a later OpenAllCanWindows shows these same
            // instances again.
            mCanReceiveDockableWindow.Hide();
            mCanWatchDockableWindow.Hide();
            mCanTransmitDockableWindow.Hide();
            mCanStatisticsDockableWindow.Hide();
        }

        private void MakeToolStripItemVisible(ToolStripItem item, bool visible)
        {
            // The change goes through ThreadHelpers.OnOwnerThread with this form rather than being
            // applied directly on the caller's thread.
            Common_Win_UI.ThreadHelpers.OnOwnerThread(this, () => item.Visible = visible);
        }

        /// <summary>
        /// Fills the working area of the screen the item names with this window.
        /// </summary>
        private void TempScreenMenuItem_Click(object sender, EventArgs e)
        {
            // The window leaves the maximized or minimized state first, so the bounds set next are
            // the ones it shows with.
            WindowState = FormWindowState.Normal;
            // The clicked item's Tag holds an index into Screen.AllScreens; for example, a Tag of
            // 1 selects the second screen. A Tag that is not a boxed int makes the cast throw.
            Bounds = Screen.AllScreens[(int)((ToolStripItem)sender).Tag].WorkingArea;
        }

        private void ConstructAiAgent()
        {
            mAiAgentWindow = new AiAgentWindow();
        }

        private void BindAiConversation()
        {
            // Keys are never in the simulator file; a remembered one is taken from the store.
            if (mSimulatorSettings.AI_RememberKey && string.IsNullOrEmpty(mSimulatorSettings.AI_ApiKey))
            {
                // The store is only asked when remembering is on and no key is set yet, so a key
                // already entered is kept.
                mSimulatorSettings.AI_ApiKey = AiKeyStore.Recall(mSimulatorSettings.AI_Provider);
            }
            mAiAgentWindow.BindConversation(mSimulatorSettings);
        }

        private void ShowAiAgent()
        {
            // A null DockPanel means the window has never been shown in a panel; later calls leave
            // it where it is, even if it has since been moved.
            if (mAiAgentWindow.DockPanel == null)
            {
                mAiAgentWindow.Show(dockPanel1, DockState.DockRightAutoHide);
            }
        }
    }
}
