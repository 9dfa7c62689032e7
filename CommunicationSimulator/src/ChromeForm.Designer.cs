namespace CommunicationSimulator
{
    partial class ChromeForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton_NewFile = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_Open = new System.Windows.Forms.ToolStripButton();
            this.toolStripSplitButton_Save = new System.Windows.Forms.ToolStripSplitButton();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripButtonOpenConnect = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonCloseDisconnect = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_AutoRespond = new CommunicationSimulator.BindableToolStripButton();
            this.toolStripButtonEditAutoResponses = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_Heartbeat = new CommunicationSimulator.BindableToolStripButton();
            this.toolStripButton_AutoResponseScript = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_WindowTextScriptEditor = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_PlayEventToScript = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_Advanced = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_DeviceCommands = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_EditDeviceCommands = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_ShowVariableWindow = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_InitVariableWindow = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_Sequences = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_MessageTracer = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_OpenDesktop = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_SaveDesktop = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_CreateShortCut = new System.Windows.Forms.ToolStripButton();
            this.toolStripSplitButton_Grid = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripButton_DataInBuffer = new System.Windows.Forms.ToolStripButton();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel_IpAddresses = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel_TimeDiff = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel_PowerStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel_VersionNumber = new System.Windows.Forms.ToolStripStatusLabel();
            this.dockPanel1 = new WeifenLuo.WinFormsUI.Docking.DockPanel();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.contextMenuStrip_SendText = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.removeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.contextMenuStrip_SendText.SuspendLayout();
            this.SuspendLayout();
            //
            // toolStrip1
            //
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            // Items wrap onto a second row instead of going into the overflow menu. Both split
            // buttons come first: Mono opens a split button's drop-down only on the first row.
            this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton_NewFile,
            this.toolStripButton_Open,
            this.toolStripSplitButton_Save,
            new System.Windows.Forms.ToolStripSeparator(),
            this.toolStripButton_OpenDesktop,
            this.toolStripButton_SaveDesktop,
            this.toolStripButton_CreateShortCut,
            this.toolStripSplitButton_Grid,
            new System.Windows.Forms.ToolStripSeparator(),
            this.toolStripButtonOpenConnect,
            this.toolStripButtonCloseDisconnect,
            new System.Windows.Forms.ToolStripSeparator(),
            this.toolStripButton_AutoRespond,
            this.toolStripButtonEditAutoResponses,
            this.toolStripButton_Heartbeat,
            new System.Windows.Forms.ToolStripSeparator(),
            this.toolStripButton_AutoResponseScript,
            this.toolStripButton_WindowTextScriptEditor,
            this.toolStripButton_PlayEventToScript,
            new System.Windows.Forms.ToolStripSeparator(),
            this.toolStripButton_Advanced,
            this.toolStripButton_DeviceCommands,
            this.toolStripButton_EditDeviceCommands,
            this.toolStripButton_ShowVariableWindow,
            this.toolStripButton_InitVariableWindow,
            this.toolStripButton_Sequences,
            this.toolStripButton_MessageTracer,
            this.toolStripButton_DataInBuffer});
            this.toolStrip1.Name = "toolStrip1";
            this.toolStripButton_NewFile.Name = "toolStripButton_NewFile";
            this.toolStripButton_NewFile.Text = "New";
            this.toolStripButton_NewFile.ToolTipText = "New simulator";
            this.toolStripButton_NewFile.Click += new System.EventHandler(this.toolStripButton_NewFile_Click);
            this.toolStripButton_Open.Name = "toolStripButton_Open";
            this.toolStripButton_Open.Text = "Open";
            this.toolStripButton_Open.ToolTipText = "Open a simulator file";
            this.toolStripButton_Open.Click += new System.EventHandler(this.toolStripButton_Open_Click);
            this.toolStripSplitButton_Save.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.saveAsToolStripMenuItem });
            this.toolStripSplitButton_Save.Name = "toolStripSplitButton_Save";
            this.toolStripSplitButton_Save.Text = "Save";
            this.toolStripSplitButton_Save.ToolTipText = "Save the simulator file";
            this.toolStripSplitButton_Save.ButtonClick += new System.EventHandler(this.toolStripButton_Save_Click);
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            // toolStripButton_Save_Click tells Save As from Save by this text.
            this.saveAsToolStripMenuItem.Text = "Save As...";
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.toolStripButton_Save_Click);
            this.toolStripButtonOpenConnect.Name = "toolStripButtonOpenConnect";
            this.toolStripButtonOpenConnect.Text = "Connect";
            this.toolStripButtonOpenConnect.Click += new System.EventHandler(this.toolStripButtonOpenConnect_Click);
            this.toolStripButtonCloseDisconnect.Enabled = false;
            this.toolStripButtonCloseDisconnect.Name = "toolStripButtonCloseDisconnect";
            this.toolStripButtonCloseDisconnect.Text = "Disconnect";
            this.toolStripButtonCloseDisconnect.Click += new System.EventHandler(this.toolStripButtonCloseDisconnect_Click);
            this.toolStripButton_AutoRespond.CheckOnClick = true;
            this.toolStripButton_AutoRespond.Name = "toolStripButton_AutoRespond";
            this.toolStripButton_AutoRespond.Text = "Auto Respond";
            this.toolStripButton_AutoRespond.Click += new System.EventHandler(this.toolStripButton_AutoRespond_Click);
            this.toolStripButton_AutoRespond.CheckedChanged += new System.EventHandler(this.toolStripButtonEnableAutoResponse_CheckedChanged);
            this.toolStripButtonEditAutoResponses.Name = "toolStripButtonEditAutoResponses";
            this.toolStripButtonEditAutoResponses.Text = "Auto Responses";
            this.toolStripButtonEditAutoResponses.ToolTipText = "Show or hide the auto response table";
            this.toolStripButtonEditAutoResponses.Click += new System.EventHandler(this.toolStripButtonEditAutoResponses_Click);
            this.toolStripButton_Heartbeat.CheckOnClick = true;
            this.toolStripButton_Heartbeat.Name = "toolStripButton_Heartbeat";
            this.toolStripButton_Heartbeat.Text = "Heartbeat";
            this.toolStripButton_AutoResponseScript.Name = "toolStripButton_AutoResponseScript";
            this.toolStripButton_AutoResponseScript.Text = "Script";
            this.toolStripButton_AutoResponseScript.ToolTipText = "Show the script editor";
            this.toolStripButton_AutoResponseScript.Click += new System.EventHandler(this.toolStripButton_AutoResponseScript_Click);
            this.toolStripButton_WindowTextScriptEditor.Name = "toolStripButton_WindowTextScriptEditor";
            this.toolStripButton_WindowTextScriptEditor.Text = "Script Dialog";
            this.toolStripButton_WindowTextScriptEditor.ToolTipText = "Edit the script in a dialog";
            this.toolStripButton_WindowTextScriptEditor.Click += new System.EventHandler(this.toolStripButton_WindowTextScriptEditor_Click);
            this.toolStripButton_PlayEventToScript.CheckOnClick = true;
            this.toolStripButton_PlayEventToScript.Name = "toolStripButton_PlayEventToScript";
            this.toolStripButton_PlayEventToScript.Text = "Play";
            this.toolStripButton_PlayEventToScript.ToolTipText = "Tell the script start or stop";
            this.toolStripButton_PlayEventToScript.Click += new System.EventHandler(this.toolStripButton_PlayEventToScript_Click);
            this.toolStripButton_Advanced.Name = "toolStripButton_Advanced";
            this.toolStripButton_Advanced.Text = "Properties";
            this.toolStripButton_Advanced.Click += new System.EventHandler(this.toolStripButton_Advanced_Click);
            this.toolStripButton_DeviceCommands.Name = "toolStripButton_DeviceCommands";
            this.toolStripButton_DeviceCommands.Text = "Commands";
            this.toolStripButton_DeviceCommands.ToolTipText = "Show or hide the device command buttons";
            this.toolStripButton_DeviceCommands.Click += new System.EventHandler(this.toolStripButton_DeviceCommands_Click);
            this.toolStripButton_EditDeviceCommands.Name = "toolStripButton_EditDeviceCommands";
            this.toolStripButton_EditDeviceCommands.Text = "Edit Commands";
            this.toolStripButton_EditDeviceCommands.Click += new System.EventHandler(this.toolStripButton_EditDeviceCommands_Click);
            this.toolStripButton_ShowVariableWindow.Name = "toolStripButton_ShowVariableWindow";
            this.toolStripButton_ShowVariableWindow.Text = "Variables";
            this.toolStripButton_ShowVariableWindow.Click += new System.EventHandler(this.toolStripButton_ShowVariableWindow_Click);
            this.toolStripButton_InitVariableWindow.Name = "toolStripButton_InitVariableWindow";
            this.toolStripButton_InitVariableWindow.Text = "Initial Variables";
            this.toolStripButton_InitVariableWindow.Click += new System.EventHandler(this.toolStripButton_InitVariableWindow_Click);
            this.toolStripButton_Sequences.Name = "toolStripButton_Sequences";
            this.toolStripButton_Sequences.Text = "Sequences";
            this.toolStripButton_Sequences.Click += new System.EventHandler(this.toolStripButton_Sequences_Click);
            this.toolStripButton_MessageTracer.Name = "toolStripButton_MessageTracer";
            this.toolStripButton_MessageTracer.Text = "Message Tracer";
            this.toolStripButton_MessageTracer.Click += new System.EventHandler(this.toolStripButton_MessageTracer_Click);
            this.toolStripButton_OpenDesktop.Name = "toolStripButton_OpenDesktop";
            this.toolStripButton_OpenDesktop.Text = "Open Desktop";
            this.toolStripButton_OpenDesktop.Click += new System.EventHandler(this.toolStripButton_OpenDesktop_Click);
            this.toolStripButton_SaveDesktop.Name = "toolStripButton_SaveDesktop";
            this.toolStripButton_SaveDesktop.Text = "Save Desktop";
            this.toolStripButton_SaveDesktop.Click += new System.EventHandler(this.toolStripButton_SaveDesktop_Click);
            this.toolStripButton_CreateShortCut.Name = "toolStripButton_CreateShortCut";
            this.toolStripButton_CreateShortCut.Text = "Shortcut";
            this.toolStripButton_CreateShortCut.ToolTipText = "Save a batch file that starts this simulator as it is now";
            this.toolStripButton_CreateShortCut.Click += new System.EventHandler(this.toolStripButton_CreateShortCut_Click);
            this.toolStripSplitButton_Grid.Name = "toolStripSplitButton_Grid";
            this.toolStripSplitButton_Grid.Text = "Tile";
            this.toolStripSplitButton_Grid.ButtonClick += new System.EventHandler(this.toolStripSplitButton_Grid_ButtonClick);
            this.toolStripSplitButton_Grid.DropDownOpening += new System.EventHandler(this.toolStripSplitButton_Grid_DropDownOpening);
            this.toolStripButton_DataInBuffer.Name = "toolStripButton_DataInBuffer";
            this.toolStripButton_DataInBuffer.Text = "DATA IN BUFFER";
            this.toolStripButton_DataInBuffer.Visible = false;
            this.toolStripButton_DataInBuffer.Click += new System.EventHandler(this.toolStripButton_DataInBuffer_Click);
            //
            // statusStrip1
            //
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel_IpAddresses,
            this.toolStripStatusLabel_TimeDiff,
            this.toolStripStatusLabel_PowerStatus,
            this.toolStripStatusLabel_VersionNumber});
            this.statusStrip1.Name = "statusStrip1";
            this.toolStripStatusLabel_IpAddresses.Name = "toolStripStatusLabel_IpAddresses";
            this.toolStripStatusLabel_IpAddresses.Spring = true;
            this.toolStripStatusLabel_IpAddresses.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.toolStripStatusLabel_TimeDiff.Name = "toolStripStatusLabel_TimeDiff";
            this.toolStripStatusLabel_TimeDiff.Text = "0min(s) 0sec(s) 0mil(s)";
            this.toolStripStatusLabel_PowerStatus.Name = "toolStripStatusLabel_PowerStatus";
            this.toolStripStatusLabel_VersionNumber.Name = "toolStripStatusLabel_VersionNumber";
            //
            // dockPanel1
            //
            this.dockPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dockPanel1.DocumentStyle = WeifenLuo.WinFormsUI.Docking.DocumentStyle.DockingWindow;
            this.dockPanel1.Name = "dockPanel1";
            this.dockPanel1.Theme = new DockPanelTheme.PlainTheme();
            //
            // contextMenuStrip_SendText
            //
            this.contextMenuStrip_SendText.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.removeToolStripMenuItem });
            this.removeToolStripMenuItem.Name = "removeToolStripMenuItem";
            this.removeToolStripMenuItem.Text = "Remove from list";
            this.removeToolStripMenuItem.Click += new System.EventHandler(this.removeToolStripMenuItem_Click);
            //
            // ChromeForm
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Controls.Add(this.dockPanel1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "ChromeForm";
            this.Text = "Communication Simulator";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.contextMenuStrip_SendText.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
            // The saved bounds are applied after the font auto-scaling, which would scale them again.
            this.Location = Properties.Settings.Default.MainForm_Location;
            this.Size = Properties.Settings.Default.MainForm_Size;
        }

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButton_NewFile;
        private System.Windows.Forms.ToolStripButton toolStripButton_Open;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButton_Save;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButtonOpenConnect;
        private System.Windows.Forms.ToolStripButton toolStripButtonCloseDisconnect;
        private CommunicationSimulator.BindableToolStripButton toolStripButton_AutoRespond;
        private System.Windows.Forms.ToolStripButton toolStripButtonEditAutoResponses;
        private CommunicationSimulator.BindableToolStripButton toolStripButton_Heartbeat;
        private System.Windows.Forms.ToolStripButton toolStripButton_AutoResponseScript;
        private System.Windows.Forms.ToolStripButton toolStripButton_WindowTextScriptEditor;
        private System.Windows.Forms.ToolStripButton toolStripButton_PlayEventToScript;
        private System.Windows.Forms.ToolStripButton toolStripButton_Advanced;
        private System.Windows.Forms.ToolStripButton toolStripButton_DeviceCommands;
        private System.Windows.Forms.ToolStripButton toolStripButton_EditDeviceCommands;
        private System.Windows.Forms.ToolStripButton toolStripButton_ShowVariableWindow;
        private System.Windows.Forms.ToolStripButton toolStripButton_InitVariableWindow;
        private System.Windows.Forms.ToolStripButton toolStripButton_Sequences;
        private System.Windows.Forms.ToolStripButton toolStripButton_MessageTracer;
        private System.Windows.Forms.ToolStripButton toolStripButton_OpenDesktop;
        private System.Windows.Forms.ToolStripButton toolStripButton_SaveDesktop;
        private System.Windows.Forms.ToolStripButton toolStripButton_CreateShortCut;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButton_Grid;
        private System.Windows.Forms.ToolStripButton toolStripButton_DataInBuffer;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_IpAddresses;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_TimeDiff;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_PowerStatus;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel_VersionNumber;
        private WeifenLuo.WinFormsUI.Docking.DockPanel dockPanel1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip_SendText;
        private System.Windows.Forms.ToolStripMenuItem removeToolStripMenuItem;
    }
}
