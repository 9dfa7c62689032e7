namespace CanCommunication
{
    partial class CanTransmitDockableWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer? components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CanTransmitDockableWindow));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButton_Delete = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_MoveUp = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_MoveDown = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton_Duplicate = new System.Windows.Forms.ToolStripButton();
            this.toolStripSplitButton_MessageIDFormat = new System.Windows.Forms.ToolStripSplitButton();
            this.hexToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.decToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dataGridView_CanBusTransmit = new System.Windows.Forms.DataGridView();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_CanBusTransmit)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripMargin = new System.Windows.Forms.Padding(0);
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButton_Delete,
            this.toolStripButton_MoveUp,
            this.toolStripButton_MoveDown,
            this.toolStripButton_Duplicate,
            this.toolStripSplitButton_MessageIDFormat});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(0);
            this.toolStrip1.Size = new System.Drawing.Size(1065, 25);
            this.toolStrip1.Stretch = true;
            this.toolStrip1.TabIndex = 47;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButton_Delete
            // 
            this.toolStripButton_Delete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_Delete.Image = CANBusHandlerSystem.Properties.Resources.deleteFlat_16;
            this.toolStripButton_Delete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_Delete.Name = "toolStripButton_Delete";
            this.toolStripButton_Delete.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton_Delete.Text = "toolStripButton1";
            this.toolStripButton_Delete.Click += new System.EventHandler(this.toolStripButton_Delete_Click);
            // 
            // toolStripButton_MoveUp
            // 
            this.toolStripButton_MoveUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_MoveUp.Image = CANBusHandlerSystem.Properties.Resources.upFlat_16;
            this.toolStripButton_MoveUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_MoveUp.Name = "toolStripButton_MoveUp";
            this.toolStripButton_MoveUp.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton_MoveUp.Text = "toolStripButton2";
            this.toolStripButton_MoveUp.Click += new System.EventHandler(this.toolStripButton_MoveUp_Click);
            // 
            // toolStripButton_MoveDown
            // 
            this.toolStripButton_MoveDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_MoveDown.Image = CANBusHandlerSystem.Properties.Resources.downFlat_16;
            this.toolStripButton_MoveDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_MoveDown.Name = "toolStripButton_MoveDown";
            this.toolStripButton_MoveDown.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton_MoveDown.Text = "toolStripButton3";
            this.toolStripButton_MoveDown.Click += new System.EventHandler(this.toolStripButton_MoveDown_Click);
            // 
            // toolStripButton_Duplicate
            // 
            this.toolStripButton_Duplicate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton_Duplicate.Image = CANBusHandlerSystem.Properties.Resources.copyFlat_16;
            this.toolStripButton_Duplicate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton_Duplicate.Name = "toolStripButton_Duplicate";
            this.toolStripButton_Duplicate.Size = new System.Drawing.Size(23, 22);
            this.toolStripButton_Duplicate.Text = "toolStripButton4";
            this.toolStripButton_Duplicate.Click += new System.EventHandler(this.toolStripButton_Duplicate_Click);
            // 
            // toolStripSplitButton_MessageIDFormat
            // 
            this.toolStripSplitButton_MessageIDFormat.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripSplitButton_MessageIDFormat.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.hexToolStripMenuItem,
            this.decToolStripMenuItem});
            this.toolStripSplitButton_MessageIDFormat.Image = ((System.Drawing.Image)(resources.GetObject("toolStripSplitButton_MessageIDFormat.Image")));
            this.toolStripSplitButton_MessageIDFormat.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripSplitButton_MessageIDFormat.Name = "toolStripSplitButton_MessageIDFormat";
            this.toolStripSplitButton_MessageIDFormat.Size = new System.Drawing.Size(155, 22);
            this.toolStripSplitButton_MessageIDFormat.Text = "Message ID Format (Hex)";
            this.toolStripSplitButton_MessageIDFormat.Visible = false;
            // 
            // hexToolStripMenuItem
            // 
            this.hexToolStripMenuItem.Name = "hexToolStripMenuItem";
            this.hexToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.hexToolStripMenuItem.Text = "Hex";
            this.hexToolStripMenuItem.Click += new System.EventHandler(this.hexToolStripMenuItem_Click);
            // 
            // decToolStripMenuItem
            // 
            this.decToolStripMenuItem.Name = "decToolStripMenuItem";
            this.decToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.decToolStripMenuItem.Text = "Dec";
            this.decToolStripMenuItem.Click += new System.EventHandler(this.decToolStripMenuItem_Click);
            // 
            // dataGridView_CanBusTransmit
            // 
            this.dataGridView_CanBusTransmit.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView_CanBusTransmit.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGridView_CanBusTransmit.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView_CanBusTransmit.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dataGridView_CanBusTransmit.Location = new System.Drawing.Point(0, 23);
            this.dataGridView_CanBusTransmit.Name = "dataGridView_CanBusTransmit";
            this.dataGridView_CanBusTransmit.Size = new System.Drawing.Size(1065, 394);
            this.dataGridView_CanBusTransmit.TabIndex = 134;
            this.dataGridView_CanBusTransmit.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView_CanBusTransmit_CellEnter);
            this.dataGridView_CanBusTransmit.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dataGridView_CanBusTransmit_CellFormatting);
            this.dataGridView_CanBusTransmit.CurrentCellDirtyStateChanged += new System.EventHandler(this.dataGridView_CanBusTransmit_CurrentCellDirtyStateChanged);
            this.dataGridView_CanBusTransmit.DefaultValuesNeeded += new System.Windows.Forms.DataGridViewRowEventHandler(this.dataGridView_CanBusTransmit_DefaultValuesNeeded);
            this.dataGridView_CanBusTransmit.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dataGridView_CanBusTransmit_MouseDown);
            this.dataGridView_CanBusTransmit.MouseLeave += new System.EventHandler(this.dataGridView_CanBusTransmit_MouseLeave);
            this.dataGridView_CanBusTransmit.MouseUp += new System.Windows.Forms.MouseEventHandler(this.dataGridView_CanBusTransmit_MouseUp);
            // 
            // CanTransmitDockableWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1065, 417);
            this.Controls.Add(this.dataGridView_CanBusTransmit);
            this.Controls.Add(this.toolStrip1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CanTransmitDockableWindow";
            this.Text = "CAN Transmit";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CanTransmitDockableWindow_FormClosing);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_CanBusTransmit)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.DataGridView dataGridView_CanBusTransmit;
        private System.Windows.Forms.ToolStripButton toolStripButton_Delete;
        private System.Windows.Forms.ToolStripButton toolStripButton_MoveUp;
        private System.Windows.Forms.ToolStripButton toolStripButton_MoveDown;
        private System.Windows.Forms.ToolStripButton toolStripButton_Duplicate;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButton_MessageIDFormat;
        private System.Windows.Forms.ToolStripMenuItem hexToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem decToolStripMenuItem;
    }
}
