/*
 * Loads, migrates and resets simulator settings files, saves and restores the dock layout and
 * last-opened path, and handles the toolbar, keyboard shortcuts and repeat sending for the main
 * form. LoadSimulatorFile first rewrites old files in place, then deserializes them into
 * mSimulatorSettings and reapplies variables, GUI binding, the script event and variable
 * multicast. Layouts are stored as dockPanel1 XML, and GetContentFromPersistString maps each saved
 * type name back to a window the form already holds. Repeat sending runs a periodic timer whose
 * ticks call CommunicationsFormSend under a lock. The shortcut builder turns the current file
 * paths and form bounds into a batch file that starts the executable with matching arguments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using FilterHandlerSystem;
using CommunicationsHandlerSystem;
using Common;
using Common.HelperClasses;
using Common_DataTypes;
using Common_UI;
using MessageHandlerSystem;
using ScriptingHandlerSystem;
using AIAgent;

namespace CommunicationSimulator
{
	public partial class ChromeForm
	{
		/// <summary>
		/// Returns true only when the file exists and loads without error; a missing file or any
		/// failure installs a fresh default CommunicationSimulatorSettings and returns false.
		/// </summary>
		private bool LoadSimulatorFile(string file)
		{
			try
			{
				if (File.Exists(file))
				{
					// The output and tracer windows are cleared only on this branch, so a missing
					// file leaves their old text in place.
					mCommunicationsDockableWindow.OutputWindow.Clear();
					mMessageTracerDockableWindow.CommandAndResponsesHandler.Clear();
					// The migration rewrites the file on disk before the deserializer opens it, so
					// the deserializer reads the renamed values.
					simulatorCheckForFileMigration(file);
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(CommunicationSimulatorSettings));
					using (TextReader textReader = new StreamReader(file))
					{
						mSimulatorSettings = (CommunicationSimulatorSettings)xmlSerializer.Deserialize(textReader);
					}
					// Every load creates a new settings object, so the property-changed handler is
					// attached again to the current one.
					mSimulatorSettings.PropertyChanged += SimulatorSettings_PropertyChanged;
					mMessageHandler.LocalVariables.Clear();
					// mIntiVariables refers to the list inside the settings just loaded, and
					// InitVariables reads it right after local variables are cleared.
					mIntiVariables = mSimulatorSettings.InitVariableValues;
					InitVariables();
					PopulateDisplayNameToPropertyTable();
					if (!string.IsNullOrEmpty(mSimulatorSettings.Notes))
					{
						mCommunicationsDockableWindow.OutputWindow.AppendText("~~~~~~~~~~~~~~~~~~ Simulator Notes ~~~~~~~~~~~~~~~~~~~~~\n" + mSimulatorSettings.Notes + "\n~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~\n\n");
					}
					addDeviceCommandsToSendBox();
					// The stored path later becomes the /s shortcut argument and the default name
					// offered when saving a desktop.
					mCurrentFullPathForSimulator = file;
					SetupGUIBinding();
					HideOrExposePropertyGridSections();
					mSimulatorSettingsPropertyGrid.Refresh();
					// Scripts are notified only after settings, variables and GUI binding are all
					// in place.
					SimulatorFileLoadedCallScriptEvent();
					// Variable synchronisation follows the loaded file: its communications open
					// when VariableMulticast is set and close otherwise.
					if (mSimulatorSettings.VariableMulticast)
					{
						mCommunicationsHandlerVariablesynchroniser.OpenCommunications();
					}
					else
					{
						mCommunicationsHandlerVariablesynchroniser.CloseCommunications();
					}
					// Cleared after every step that touches the settings, so the freshly loaded
					// file starts out unmodified.
					ClearDirtyFlag();
					return true;
				}
				// Missing-file path: defaults are installed without migration,
				// HideOrExposePropertyGridSections is not called, and the multicast state is left
				// as it was.
				mSimulatorSettings = new CommunicationSimulatorSettings();
				mIntiVariables = mSimulatorSettings.InitVariableValues;
				mSimulatorSettings.PropertyChanged += SimulatorSettings_PropertyChanged;
				SetupGUIBinding();
				mSimulatorSettingsPropertyGrid.Refresh();
				mMessageHandler.LocalVariables.Clear();
				SimulatorFileLoadedCallScriptEvent();
				ClearDirtyFlag();
				return false;
			}
			catch (Exception ex)
			{
				// Any failure, including in the migration step or in deserialization, is shown in the
				// message window and falls back to default settings. The dirty flag is left as it was.
				mCommunicationsDockableWindow.AppendTextToLog(GenerateMessageHeader("SYSTEM", DateTime.Now) + "Could not load simulator file: " + file + " - " + ex.Message + Environment.NewLine);
				mSimulatorSettings = new CommunicationSimulatorSettings();
				mIntiVariables = mSimulatorSettings.InitVariableValues;
				mSimulatorSettings.PropertyChanged += SimulatorSettings_PropertyChanged;
				SetupGUIBinding();
				UpdateFormTitle();
				mSimulatorSettingsPropertyGrid.Refresh();
				SimulatorFileLoadedCallScriptEvent();
				return false;
			}
		}

		/// <summary>
		/// Loads the whole file as XML; only when XMLFileVersion is "1.0.0" does it rename
		/// Receive_End_Mode values, so a file with "Count" is saved with "Byte_Count" and "Bytes"
		/// becomes "STX_ETX_Bytes", while other values and the version text stay unchanged. If
		/// either node is absent, SelectSingleNode returns null and the resulting exception is
		/// caught by LoadSimulatorFile.
		/// </summary>
		private void simulatorCheckForFileMigration(string filePath)
		{
			System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
			xmlDocument.LoadXml(System.IO.File.ReadAllText(filePath));
			if (xmlDocument.DocumentElement.SelectSingleNode("/CommunicationSimulatorSettings/XMLFileVersion").InnerText == "1.0.0")
			{
				System.Xml.XmlNode xmlNode = xmlDocument.DocumentElement.SelectSingleNode("/CommunicationSimulatorSettings/Receive_End_Mode");
				string innerText = xmlNode.InnerText;
				if (innerText == "Bytes")
				{
					xmlNode.InnerText = "STX_ETX_Bytes";
				}
				if (innerText == "Count")
				{
					xmlNode.InnerText = "Byte_Count";
				}
			}
			// The file is written back whatever its version; since LoadXml ran without
			// PreserveWhitespace, the rewritten file loses its original indentation.
			System.IO.File.WriteAllText(filePath, xmlDocument.OuterXml);
		}

		/// <summary>
		/// Pushes each initial variable's name and value into the message handler's store, in list
		/// order.
		/// </summary>
		private void InitVariables()
		{
			foreach (AutoResponseStaticVariable iIntiVariable in mIntiVariables)
			{
				MessageHandlerSystem.Helpers.SetSimulatorVariableValue(iIntiVariable.Name, iIntiVariable.Value);
			}
		}

		/// <summary>
		/// Only clears the send box items; Invoke runs the clear on the form's UI thread even when
		/// called from another thread.
		/// </summary>
		private void addDeviceCommandsToSendBox()
		{
			MethodInvoker method = delegate
			{
				mCommunicationsDockableWindow.SendText.Items.Clear();
			};
			Invoke(method);
		}

		/// <summary>
		/// Stores the last simulator path in CommunicationsSimulatorLocalInstance.settings beside
		/// the executable; any exception is swallowed, and an exception before the layout save also
		/// skips that save.
		/// </summary>
		private void SaveProgramState()
		{
			ProgramState programState = new ProgramState();
			programState.LastFileOpenPath = mCurrentFullPathForSimulator;
			try
			{
				XmlSerializer xmlSerializer = new XmlSerializer(programState.GetType());
				TextWriter textWriter = new StreamWriter(Path.GetDirectoryName(Application.ExecutablePath) + "\\CommunicationsSimulatorLocalInstance.settings");
				xmlSerializer.Serialize(textWriter, programState);
				textWriter.Close();
				// The dock layout is saved only after the program state has been written.
				SaveDesktopLayout();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Writes the dock layout as UTF-8 XML into the executable's folder; failures are ignored
		/// so closing and saving are not interrupted.
		/// </summary>
		private void SaveDesktopLayout()
		{
			try
			{
				dockPanel1.SaveAsXml(Path.GetDirectoryName(Application.ExecutablePath) + "\\" + CommunicationsSimulatorDesktopFileName, Encoding.UTF8);
			}
			catch
			{
			}
		}

		/// <summary>
		/// LoadDesktopFile shows a default layout when this file does not exist yet.
		/// </summary>
		private void LoadDesktopLayout()
		{
			LoadDesktopFile(Path.GetDirectoryName(Application.ExecutablePath) + "\\" + CommunicationsSimulatorDesktopFileName);
		}

		/// <summary>
		/// Returns the saved state, or a new default ProgramState when the file is missing; a file
		/// that fails to deserialize throws to the caller.
		/// </summary>
		private ProgramState LoadProgramState()
		{
			if (File.Exists(Path.GetDirectoryName(Application.ExecutablePath) + "\\CommunicationsSimulatorLocalInstance.settings"))
			{
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(ProgramState));
				using (TextReader textReader = new StreamReader(Path.GetDirectoryName(Application.ExecutablePath) + "\\CommunicationsSimulatorLocalInstance.settings"))
				{
					return (ProgramState)xmlSerializer.Deserialize(textReader);
				}
			}
			return new ProgramState();
		}

		/// <summary>
		/// Callback for dockPanel1.LoadFromXml: the persisted string is compared with each window
		/// type's full name, so the layout reuses the existing window instances. An unmatched
		/// string shows two message boxes and returns null.
		/// </summary>
		private WeifenLuo.WinFormsUI.Docking.IDockContent GetContentFromPersistString(string persistString)
		{
			if (persistString == typeof(AiAgentWindow).ToString())
			{
				return mAiAgentWindow;
			}
			if (persistString == typeof(EditFiltersDockableWindow).ToString())
			{
				return mEditFiltersDockableWindow;
			}
			if (persistString == typeof(CommunicationsDockableWindow).ToString())
			{
				return mCommunicationsDockableWindow;
			}
			if (persistString == typeof(PropertyDockableWindow).ToString())
			{
				return mPropertyDockableWindow;
			}
			if (persistString == typeof(DeviceCommandsEditorDockableWindow).ToString())
			{
				return mDeviceCommandEditorDockableWindow;
			}
			if (persistString == typeof(InitVariablesDockableWindow).ToString())
			{
				return mInitVariablesDockableWindow;
			}
			if (persistString == typeof(LocalVariableToolDockableWindow).ToString())
			{
				return mLocalVariableToolDockableWindow;
			}
			if (persistString == typeof(DeviceCommandsToolDockableWindow).ToString())
			{
				return mDeviceCommandsToolDockableWindow;
			}
			if (persistString == typeof(ScriptingSystemEditorDockableWindow).ToString())
			{
				return mScriptingSystemEditorDockableWindow;
			}
			if (persistString == typeof(AutoResponseEditor).ToString())
			{
				// The auto-response editor is reached through the message handler rather than a
				// field of the form.
				return mMessageHandler.AutoResponseEditor;
			}
			if (persistString == typeof(MessageTracerDockableWindow).ToString())
			{
				return mMessageTracerDockableWindow;
			}
			if (persistString == typeof(CanCommunication.CanTransmitDockableWindow).ToString())
			{
				return mCanTransmitDockableWindow;
			}
			if (persistString == typeof(CanCommunication.CanReceiveDockableWindow).ToString())
			{
				return mCanReceiveDockableWindow;
			}
			if (persistString == typeof(CanCommunication.CanWatchDockableWindow).ToString())
			{
				return mCanWatchDockableWindow;
			}
			if (persistString == typeof(CanCommunication.CanStatisticsDockableWindow).ToString())
			{
				return mCanStatisticsDockableWindow;
			}
			if (persistString == typeof(WebHttpClient.WebHttpClientDockableWindow).ToString())
			{
				return mWebHttpClientDockableWindow;
			}
			if (persistString == typeof(NetStatHelperSystem.NetStatDockableWindow).ToString())
			{
				return mNetStatDockableWindow;
			}
			if (persistString == typeof(SequenceHandlerSystem.SequenceBuilderDockableWindow).ToString())
			{
				return mSequenceBuilderDockableWindow;
			}
			System.Windows.Forms.MessageBox.Show(@"Trying to restore posision of a window not handled in function GetContentFromPersistString");
			System.Windows.Forms.MessageBox.Show(persistString);
			return null;
		}

		/// <summary>
		/// Enter sends the current text, and SuppressKeyPress keeps the key from reaching the combo
		/// box.
		/// </summary>
		private void CommunicationsFormSendTextCombobox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
			{
				// Null sender and arguments are passed, so the click handler has to work without
				// them.
				CommunicationsFormSendButton_Click(null, null);
				e.SuppressKeyPress = true;
			}
		}

		/// <summary>
		/// Layout saving, repeat stopping, capture stopping and closing communications all run
		/// before the save prompt, so they have already happened if the user then cancels.
		/// </summary>
		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			SaveDesktopLayout();
			StopRepeat();
			if (mSimulatorSettings.Communication_Type == CommunicationType.LAN_Sniffer ||
				mSimulatorSettings.Communication_Type == CommunicationType.EtherCAT_Sniffer)
			{
				// Packet capture is stopped only for the two sniffer communication types.
				mCommunicationsHandler1.PCAP_StopCapturing(mPcapDevice);
			}
			CloseAllCommunications();
			mCommunicationsHandlerVariablesynchroniser.CloseCommunications();
			if (mSettingsDirty)
			{
				// Yes saves the simulator file and then the main form settings, No saves only the
				// main form settings, and Cancel keeps the form open.
				DialogResult dialogResult = MessageBox.Show("Do you want to save changes?", mAppName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
				if (dialogResult == DialogResult.Cancel)
				{
					e.Cancel = true;
					return;
				}
				if (dialogResult == DialogResult.Yes)
				{
					toolStripButton_Save_Click("", null);
					SaveMainFormSettings();
					e.Cancel = false;
					return;
				}
				if (dialogResult == DialogResult.No)
				{
					SaveMainFormSettings();
					e.Cancel = false;
					return;
				}
			}
			else
			{
				SaveMainFormSettings();
				e.Cancel = false;
			}
		}

		/// <summary>
		/// Toggles between starting and stopping based on mCurrentlyRepeating.
		/// </summary>
		private void CommunicationsFormRepeatButton_Click(object sender, EventArgs e)
		{
			if (!mCurrentlyRepeating)
			{
				StartRepeat();
				return;
			}
			StopRepeat();
		}

		/// <summary>
		/// The delay is in seconds and is clamped to at least 0.001; the period is seconds times
		/// 1000 rounded by Convert.ToInt32, so "0.25" gives 250 ms and "0" becomes "0.001", giving
		/// 1 ms.
		/// </summary>
		private void StartRepeat()
		{
			if (!mCurrentlyRepeating)
			{
				mCommunicationsDockableWindow.RepeatButton.Text = "Stop";
				mCurrentlyRepeating = true;
				mCommunicationsDockableWindow.SendButton.Enabled = false;
				mCommunicationsDockableWindow.RepeatDelayTextbox.Enabled = false;
				// A delay that is not a number takes the stored repeat value, as saving does.
				if (!double.TryParse(mCommunicationsDockableWindow.RepeatDelayTextbox.Text, out _))
				{
					mCommunicationsDockableWindow.RepeatDelayTextbox.Text = mSimulatorSettings.RepeatValue.ToString();
				}
				if (Convert.ToDouble(mCommunicationsDockableWindow.RepeatDelayTextbox.Text) < 0.001)
				{
					mCommunicationsDockableWindow.RepeatDelayTextbox.Text = Convert.ToString(0.001);
				}
				// A new timer is created on each start; SynchronizingObject ties its Tick events
				// to this form.
				mRepeatTimer = new Multimedia.Timer();
				mRepeatTimer.Mode = Multimedia.TimerMode.Periodic;
				mRepeatTimer.Period = Convert.ToInt32(Convert.ToDouble(mCommunicationsDockableWindow.RepeatDelayTextbox.Text) * 1000.0);
				mRepeatTimer.Resolution = 1;
				mRepeatTimer.SynchronizingObject = this;
				mRepeatTimer.Tick += mmRepeatTimer_Tick;
				mRepeatTimer.Start();
			}
		}

		/// <summary>
		/// The UI reset runs through Invoke so this can be called off the UI thread; it also runs
		/// on form closing when no repeat is active, and the timer is stopped only if one was ever
		/// created.
		/// </summary>
		private void StopRepeat()
		{
			Invoke(new MethodInvoker(delegate
			{
				mCommunicationsDockableWindow.RepeatButton.Text = "Repeat";
				mCurrentlyRepeating = false;
				mCommunicationsDockableWindow.SendButton.Enabled = true;
				mCommunicationsDockableWindow.RepeatDelayTextbox.Enabled = true;
			}));
			if (mRepeatTimer != null)
			{
				mRepeatTimer.Stop();
			}
		}

		/// <summary>
		/// TryEnter does not wait: while locker is held by another thread, this tick sends nothing,
		/// so ticks are dropped rather than queued behind a slow send.
		/// </summary>
		private void mmRepeatTimer_Tick(object sender, EventArgs e)
		{
			if (Monitor.TryEnter(locker))
			{
				try
				{
					CommunicationsFormSend(mCommunicationsDockableWindow.SendText.Text);
				}
				finally
				{
					Monitor.Exit(locker);
				}
			}
		}

		/// <summary>
		/// Yes saves before resetting, No discards changes, and Cancel leaves everything as it was.
		/// </summary>
		private void toolStripButton_NewFile_Click(object sender, EventArgs e)
		{
			if (mSettingsDirty)
			{
				DialogResult dialogResult = MessageBox.Show("Do you want to save changes?", mAppName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
				if (dialogResult == DialogResult.Cancel)
				{
					return;
				}
				if (dialogResult == DialogResult.Yes)
				{
					toolStripButton_Save_Click("", null);
				}
			}
			// CAN, network statistics and sequence windows are hidden because the new settings
			// start without their configuration.
			mCanReceiveDockableWindow.Hide();
			mCanStatisticsDockableWindow.Hide();
			mCanTransmitDockableWindow.Hide();
			mCanStatisticsDockableWindow.Hide();
			mCanWatchDockableWindow.Hide();
			mNetStatDockableWindow.Hide();
			mSequenceBuilderDockableWindow.Hide();
			mMessageHandler.LocalVariables.Clear();
			mSimulatorSettings = new CommunicationSimulatorSettings();
			// One new CanBus instance is shared by the communications handler and the settings so
			// both refer to the same bus.
			mCanBus = new CanCommunication.CanBus();
			mCommunicationsHandler1.CANBus = mCanBus;
			mSimulatorSettings.CanBus = mCanBus;
			mIntiVariables = mSimulatorSettings.InitVariableValues;
			mSimulatorSettings.PropertyChanged += SimulatorSettings_PropertyChanged;
			PopulateDisplayNameToPropertyTable();
			// An empty path makes the shortcut builder omit the /s argument.
			mCurrentFullPathForSimulator = "";
			SetupGUIBinding();
			HideOrExposePropertyGridSections();
			ClearDirtyFlag();
			mMessageTracerDockableWindow.CommandAndResponsesHandler.Clear();
			mCommunicationsDockableWindow.OutputWindow.Clear();
			mCommunicationsDockableWindow.Activate();
		}

		private void toolStripButton_DataInBuffer_Click(object sender, EventArgs e)
		{
			// The blinking buffer indicator is stopped and hidden before the buffered bytes are
			// dumped to the log.
			mBlinkBufferButton.Stop();
			toolStripButton_DataInBuffer.Visible = false;
			// With the Hex message window converter the bytes are shown as hex. Otherwise they are decoded with
			// mStandardStringEncoder, and whitespace is optionally shown in brackets.
			byte[] tBytesInBuffer = mCommunicationsHandler1.DumpBuffer();
			string tDumpString = "";
			if (mSimulatorSettings.Message_Window_Converter == MessageWindowConverter.Hex)
			{
				tDumpString = Utilities.ByteArrayToHexString(tBytesInBuffer);
			}
			else
			{
				if (mSimulatorSettings.Show_Whitespace)
				{
					tDumpString = Utilities.ReplaceWhitespaceWithBracketsInString(mStandardStringEncoder.GetString(tBytesInBuffer), mSimulatorSettings.Bracket_DataType);
				}
				else
				{
					tDumpString = mStandardStringEncoder.GetString(tBytesInBuffer);
				}
			}
			mCommunicationsDockableWindow.AppendTextToLog("Buffer Dump :> " + tDumpString + Environment.NewLine);
		}

		/// <summary>
		/// The dialog edits a copy of the stored script text.
		/// </summary>
		private void toolStripButton_WindowTextScriptEditor_Click(object sender, EventArgs e)
		{
			ScriptingSystemEditor tScriptingSystemEditor = new ScriptingSystemEditor();
			tScriptingSystemEditor.ScriptCode = (string)mSimulatorSettings.ScriptingCode.ScriptCode.Clone();
			tScriptingSystemEditor.Text = "Message Window Convert Script";
			tScriptingSystemEditor.AllowDebug = mAllowDebug;
			tScriptingSystemEditor.ShowDialog();
			// On Cancel the stored script and the compiled assembly stay unchanged. On OK the
			// docked editor takes the script too, and it is recompiled and passed to the message
			// handler.
			if (tScriptingSystemEditor.DialogResult == DialogResult.OK)
			{
				mSimulatorSettings.ScriptingCode.ScriptCode = tScriptingSystemEditor.ScriptCode;
				mScriptingSystemEditorDockableWindow.ScriptCode = tScriptingSystemEditor.ScriptCode;
				// The recompiled assembly replaces mCompiledScript and is handed to the message
				// handler, so later messages run the new script.
				CompilerResult compilerResult = CompileScript(mSimulatorSettings.ScriptingCode.ScriptCode, "SimulatorScripting");
				mCompiledScript = compilerResult.CompiledAssembly;
				mMessageHandler.CompiledScript = mCompiledScript;
			}
		}

		/// <summary>
		/// Removes the send box entry that exactly matches the current text, if there is one.
		/// </summary>
		private void removeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (mCommunicationsDockableWindow.SendText.Items.Contains(mCommunicationsDockableWindow.SendText.Text))
			{
				mCommunicationsDockableWindow.SendText.Items.Remove(mCommunicationsDockableWindow.SendText.Text);
			}
		}

		/// <summary>
		/// Toggle pattern shared by the window buttons below: a hidden window is shown in
		/// dockPanel1, and some are then docked to a side; a visible one is hidden.
		/// </summary>
		private void toolStripButton_DeviceCommands_Click(object sender, EventArgs e)
		{
			if (mDeviceCommandsToolDockableWindow.IsHidden)
			{
				mDeviceCommandsToolDockableWindow.Show(dockPanel1);
				mDeviceCommandsToolDockableWindow.DockState = WeifenLuo.WinFormsUI.Docking.DockState.DockLeft;
			}
			else
			{
				mDeviceCommandsToolDockableWindow.Hide();
			}
		}

		private void toolStripButton_Sequences_Click(object sender, EventArgs e)
		{
			if (mSequenceBuilderDockableWindow.IsHidden)
			{
				mSequenceBuilderDockableWindow.Show(dockPanel1);
			}
			else
			{
				mSequenceBuilderDockableWindow.Hide();
			}
		}

		private void toolStripButton_MessageTracer_Click(object sender, EventArgs e)
		{
			if (mMessageTracerDockableWindow.IsHidden)
			{
				mMessageTracerDockableWindow.Show(dockPanel1);
			}
			else
			{
				mMessageTracerDockableWindow.Hide();
			}
		}

		/// <summary>
		/// Only a string Tag is sent; any other Tag is ignored.
		/// </summary>
		private void mDeviceCommandsToolDockableWindow_ButtonPressed(object sender, EventArgs e)
		{
			if ((sender as Button).Tag is string)
			{
				CommunicationsFormSend((sender as Button).Tag as string);
			}
		}

		private void toolStripButton_ShowVariableWindow_Click(object sender, EventArgs e)
		{
			if (mLocalVariableToolDockableWindow.IsHidden)
			{
				mLocalVariableToolDockableWindow.Show(dockPanel1);
				mLocalVariableToolDockableWindow.DockState = WeifenLuo.WinFormsUI.Docking.DockState.DockRight;
			}
			else
			{
				mLocalVariableToolDockableWindow.Hide();
			}
		}

		/// <summary>
		/// The button's Checked state after the click decides whether the script gets Start or
		/// Stop.
		/// </summary>
		private void toolStripButton_PlayEventToScript_Click(object sender, EventArgs e)
		{
			if (((ToolStripButton)sender).Checked)
			{
				mMessageHandler.UserPressedStartStopToolbarButtonViaScript(StartStopNotification.Start);
			}
			else
			{
				mMessageHandler.UserPressedStartStopToolbarButtonViaScript(StartStopNotification.Stop);
			}
		}

		/// <summary>
		/// Lets through control keys, digits and a single '.', so typing '.' into "1.5" is blocked.
		/// </summary>
		private void CommunicationsFormRepeatDelayTextbox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != '.')
			{
				e.Handled = true;
			}
			if (e.KeyChar == '.' && (sender as TextBox).Text.IndexOf('.') > -1)
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Ctrl+Alt+C opens communications, Ctrl+Alt+D closes them and Ctrl+S saves; returning true
		/// consumes the key so no control sees it.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == (Keys.Control | Keys.Alt | Keys.C))
			{
				SetupAndOpenCommunications(true);
				return true;
			}
			if (keyData == (Keys.Control | Keys.Alt | Keys.D))
			{
				CloseAllCommunications();
				return true;
			}
			if (keyData == (Keys.Control | Keys.S))
			{
				toolStripButton_Save_Click("Save", null);
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void toolStripButton_EditDeviceCommands_Click(object sender, EventArgs e)
		{
			if (mDeviceCommandEditorDockableWindow.IsHidden)
			{
				mDeviceCommandEditorDockableWindow.Show(dockPanel1);
				mDeviceCommandEditorDockableWindow.DockState = WeifenLuo.WinFormsUI.Docking.DockState.DockRight;
			}
			else
			{
				mDeviceCommandEditorDockableWindow.Hide();
			}
		}

		private void toolStripButton_InitVariableWindow_Click(object sender, EventArgs e)
		{
			if (mInitVariablesDockableWindow.IsHidden)
			{
				mInitVariablesDockableWindow.Show(dockPanel1);
				mInitVariablesDockableWindow.DockState = WeifenLuo.WinFormsUI.Docking.DockState.DockRight;
			}
			else
			{
				mInitVariablesDockableWindow.Hide();
			}
		}

		/// <summary>
		/// The dialog opens in the Desktops folder beside the executable, creating that folder
		/// first if needed.
		/// </summary>
		private void toolStripButton_OpenDesktop_Click(object sender, EventArgs e)
		{
			openFileDialog1.Filter = "Desktop|*.Desktop";
			openFileDialog1.FileName = "";
			openFileDialog1.Title = "Open Simulator Desktop File";
			string tPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Desktops");
			if (Directory.Exists(tPath) == false)
			{
				Directory.CreateDirectory(tPath);
			}
			openFileDialog1.InitialDirectory = tPath;
			if (openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				string tFile = openFileDialog1.FileName;
				try
				{
					LoadDesktopFile(tFile);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// An existing file replaces the current layout; a missing file gets a default layout with
		/// the communications, script editor and property windows.
		/// </summary>
		private void LoadDesktopFile(string file)
		{
			if (File.Exists(file))
			{
				try
				{
					// Walks from the last index down, since detaching a content takes it out of
					// dockPanel1.Contents and would shift the indices of a forward walk.
					int i = dockPanel1.Contents.Count - 1;
					while (true)
					{
						if (i < 0)
						{
							break;
						}
						dockPanel1.Contents[i].DockHandler.Hide();
						dockPanel1.Contents[i].DockHandler.DockPanel = null;
						i--;
					}
					WeifenLuo.WinFormsUI.Docking.DeserializeDockContent deserializeDockContent = GetContentFromPersistString;
					dockPanel1.LoadFromXml(file, deserializeDockContent);
					// The path is recorded only after a successful load; it becomes the /d
					// shortcut argument.
					mCurrentFullPathForDesktop = file;
				}
				catch (Exception ex)
				{
					// On a load error the communications window is shown again after the script
					// editor so it is brought to the front, and its pane becomes mMainDockPane.
					mCommunicationsDockableWindow.Show(dockPanel1);
					mScriptingSystemEditorDockableWindow.Show(dockPanel1);
					mCommunicationsDockableWindow.Show(dockPanel1);
					mMainDockPane = mCommunicationsDockableWindow.Pane;
					MessageBox.Show(ex.Message, "Error Loading Desktop XML");
				}
			}
			else
			{
				mCommunicationsDockableWindow.Show(dockPanel1);
				mScriptingSystemEditorDockableWindow.Show(dockPanel1);
				mCommunicationsDockableWindow.Show(dockPanel1);
				mMainDockPane = mCommunicationsDockableWindow.Pane;
				mPropertyDockableWindow.Show(dockPanel1);
				mPropertyDockableWindow.DockState = WeifenLuo.WinFormsUI.Docking.DockState.DockRight;
			}
			// The AI agent window is shown after every layout load, whichever branch ran.
			ShowAiAgent();
		}

		/// <summary>
		/// The default file name is taken from the current simulator file, and the dialog opens in
		/// the Desktops folder.
		/// </summary>
		private void toolStripButton_SaveDesktop_Click(object sender, EventArgs e)
		{
			saveFileDialog1.Filter = "Desktop|*.Desktop";
			saveFileDialog1.Title = "Save Simulator Desktop File";
			saveFileDialog1.FileName = Path.GetFileNameWithoutExtension(mCurrentFullPathForSimulator);
			string tPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Desktops");
			if (Directory.Exists(tPath) == false)
			{
				Directory.CreateDirectory(tPath);
			}
			saveFileDialog1.InitialDirectory = tPath;
			if (saveFileDialog1.ShowDialog() == DialogResult.OK && saveFileDialog1.FileName != "")
			{
				dockPanel1.SaveAsXml(saveFileDialog1.FileName, Encoding.UTF8);
				mCurrentFullPathForDesktop = saveFileDialog1.FileName;
			}
		}

		/// <summary>
		/// Writes a one-line batch file; the empty quoted string is the window title for Start, so
		/// the quoted executable path is treated as the program to run.
		/// </summary>
		private void SaveShortcut(string Args)
		{
			saveFileDialog1.Filter = "bat|*.bat";
			saveFileDialog1.Title = "Save Environment Batch File";
			saveFileDialog1.FileName = Path.GetFileNameWithoutExtension(mCurrentFullPathForSimulator);
			string tPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "BatchFiles");
			if (Directory.Exists(tPath) == false)
			{
				Directory.CreateDirectory(tPath);
			}
			saveFileDialog1.InitialDirectory = tPath;
			if (saveFileDialog1.ShowDialog() == DialogResult.OK && saveFileDialog1.FileName != "")
			{
				string toWrite = "Start \"\" \"" + Application.ExecutablePath + "\" " + Args;
				File.WriteAllText(saveFileDialog1.FileName, toWrite);
			}
		}

		/// <summary>
		/// Builds /s and /d only for paths that are set, then always /p with left, top, width,
		/// height and /a:false; a form at 100,50 sized 800 by 600 with no files gives
		/// "/p:100,50,800,600 /a:false".
		/// </summary>
		private void toolStripButton_CreateShortCut_Click(object sender, EventArgs e)
		{
			List<string> tListShortCutCommandLine = new List<string>();
			if (!string.IsNullOrEmpty(mCurrentFullPathForSimulator))
			{
				tListShortCutCommandLine.Add("/s:\"" + mCurrentFullPathForSimulator + "\"");
			}
			if (!string.IsNullOrEmpty(mCurrentFullPathForDesktop))
			{
				tListShortCutCommandLine.Add("/d:\"" + mCurrentFullPathForDesktop + "\"");
			}
			string tPositionArgument = "/p:" + Left.ToString() + "," + Top.ToString() + "," + Width.ToString() + "," + Height.ToString();
			tListShortCutCommandLine.Add(tPositionArgument);
			tListShortCutCommandLine.Add("/a:false");
			string cmdLineToSave = string.Join(" ", tListShortCutCommandLine.ToArray());
			SaveShortcut(cmdLineToSave);
		}

		/// <summary>
		/// Only restarts the delay timer, which defers the property grid update.
		/// </summary>
		private void toolStripButton_LogToFile_CheckedChanged(object sender, EventArgs e)
		{
			mUpdateDataPropertyGridDelay.Start();
		}

		private void toolStripLabel1_Click(object sender, EventArgs e)
		{
			int minInt = int.MinValue;
			int maxInt = int.MaxValue;
			long minLong = long.MinValue;
			long maxLong = long.MaxValue;
			double powerOfTo = Math.Pow(2d, 60d);
		}

		private void toolStripSplitButton_Grid_ButtonClick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The menu is rebuilt on every opening so it matches the screens attached at that moment.
		/// </summary>
		private void toolStripSplitButton_Grid_DropDownOpening(object sender, EventArgs e)
		{
			generateTileGridMenuItems();
		}

		/// <summary>
		/// One item per screen: the label is 1-based and the Tag is the 0-based index, so two
		/// screens give "Tile on Screen 1" with Tag 0 and "Tile on Screen 2" with Tag 1, and the
		/// last item becomes the default.
		/// </summary>
		private void generateTileGridMenuItems()
		{
			int numberOfScreens = Screen.AllScreens.Length;
			toolStripSplitButton_Grid.DropDown.Items.Clear();
			for (int i = 0; i < numberOfScreens; i++)
			{
				ToolStripMenuItem tTempMenuItem = new ToolStripMenuItem("Tile on Screen " + (i + 1));
				tTempMenuItem.Click += TempScreenMenuItem_Click;
				tTempMenuItem.Tag = i;
				toolStripSplitButton_Grid.DropDown.Items.Add(tTempMenuItem);
				if (i == numberOfScreens - 1)
				{
					toolStripSplitButton_Grid.DefaultItem = tTempMenuItem;
				}
			}
		}
	}
}
