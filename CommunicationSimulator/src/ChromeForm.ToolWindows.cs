/*
 * Builds the form's dockable tool windows and wires their events: device command button presses,
 * property grid value changes, and editing and mouse events on the CAN receive grid. The CAN
 * receive and statistics windows share mCanBus and read its collections, so mCanBus must be set
 * before either is constructed. Connect and disconnect events from Utilities are passed to the UI
 * thread with Invoke.
 */
using System.Xml.Serialization;
using System.Windows.Forms;
using Newtonsoft.Json;
using SequenceHandlerSystem;
using MessageHandlerSystem;
using CommunicationsHandlerSystem;
using CanCommunication;
using System.Drawing.Design;

namespace CommunicationSimulator
{
    public partial class ChromeForm : Form
    {
        private void Utilities_SimulatorDisconnectEvent(object sender)
        {
            // Invoke blocks the raising thread until CloseAllCommunications has finished on the UI
            // thread.
            Invoke(new MethodInvoker(() => CloseAllCommunications()));
        }

        private void Utilities_SimulatorConnectEvent(object sender)
        {
            Invoke(new MethodInvoker(()=>SetupAndOpenCommunications(true)));
        }

        private void ConstructDeviceCommandsToolWindow()
        {
            mDeviceCommandsToolDockableWindow = new DeviceCommandsToolDockableWindow();
            mDeviceCommandsToolDockableWindow.ButtonPressed += mDeviceCommandsToolDockableWindow_ButtonPressed;
        }

        private void ConstructLocalVarWindow()
        {
            mLocalVariableToolDockableWindow = new LocalVariableToolDockableWindow();
        }

        private void ConstructPropertyWindow()
        {
            mPropertyDockableWindow = new PropertyDockableWindow();
            mSimulatorSettingsPropertyGrid = mPropertyDockableWindow.Properties;
            // Edits made in this grid reach propertyGrid1_PropertyValueChanged.
            mSimulatorSettingsPropertyGrid.PropertyValueChanged += propertyGrid1_PropertyValueChanged;
        }

        private void ConstructCanReceiveDockableWindow()
        {
            mCanReceiveDockableWindow = new CanReceiveDockableWindow();
            mCanReceiveDockableWindow.DataGridView.EditingControlShowing += dataGridView_CanBus_EditingControlShowing;
            mCanReceiveDockableWindow.DataGridView.MouseDown += CanReceive_DataGridView_MouseDown;
            // The window gets the same bus instance as the statistics window.
            mCanReceiveDockableWindow.CanBus = mCanBus;
            // The grid binds directly to mCanBus.CanMessages, so its rows come from that
            // collection.
            mCanReceiveDockableWindow.DataGridView.DataSource = mCanBus.CanMessages;
        }

        private void ConstructCanStatisticsDockableWindow()
        {
            mCanStatisticsDockableWindow = new CanStatisticsDockableWindow();
            mCanStatisticsDockableWindow.CanBus = mCanBus;
            // Statistics rows come from mCanBus.CanBusStatistics.
            mCanStatisticsDockableWindow.DataGridView.DataSource = mCanBus.CanBusStatistics;
        }

        /// <summary>
        /// Raised each time a cell enters edit mode. The cast assumes the editing control is a text
        /// box, and throws if another kind of editor is shown.
        /// </summary>
        private void dataGridView_CanBus_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // The grid reuses its editing text box, so the handler is attached once.
            ((TextBoxBase)mCanReceiveDockableWindow.DataGridView.EditingControl).MouseUp -= CanReceiveEditingTextBox_MouseUp;
            ((TextBoxBase)mCanReceiveDockableWindow.DataGridView.EditingControl).MouseUp += CanReceiveEditingTextBox_MouseUp;
            // Mono gives a text box a ContextMenu of its own, shown on the right button's press
            // instead of the strip that the mouse-up attaches.
            mCanReceiveDockableWindow.DataGridView.EditingControl.ContextMenu = null;
        }
    }
}
