using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Common;
using WeifenLuo.WinFormsUI.Docking;

namespace FilterHandlerSystem
{
    /// <summary>
    /// Edits a copy of the filter rules and the mode; Apply hands them on.
    /// </summary>
    public class EditFiltersDockableWindow : DockContent
    {
        private readonly DataGridView dataGridView_Filters = new DataGridView();
        private readonly ToolStripComboBox toolStripComboBox_Mode = new ToolStripComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
        private FilterRuleLines mFilterRuleLines = new FilterRuleLines();

        public event FilterRuleLinesUpdatedEventArgs ChangesApplied;

        public EditFiltersDockableWindow()
        {
            Text = "Filters";
            ClientSize = new Size(700, 250);

            toolStripComboBox_Mode.Items.AddRange(new object[] { FilterSystemMode.Whitelist, FilterSystemMode.Blacklist });
            toolStripComboBox_Mode.SelectedItem = FilterSystemMode.Blacklist;
            var apply = new ToolStripButton("Apply");
            apply.Click += (s, e) => Apply();
            var toolStrip = new ToolStrip() { GripStyle = ToolStripGripStyle.Hidden };
            toolStrip.Items.AddRange(new ToolStripItem[] { new ToolStripLabel("Mode"), toolStripComboBox_Mode, apply });

            dataGridView_Filters.Dock = DockStyle.Fill;
            dataGridView_Filters.AutoGenerateColumns = false;
            dataGridView_Filters.Columns.Add(new DataGridViewComboBoxColumn() { HeaderText = "Match", DataPropertyName = "Mode", DataSource = Enum.GetValues(typeof(PatternMatchMode)), ValueType = typeof(PatternMatchMode), Width = 110 });
            dataGridView_Filters.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Pattern", DataPropertyName = "MatchPattern", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
            dataGridView_Filters.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "Local / Device 1", DataPropertyName = "ApplyToLocalOrDevice1", Width = 100 });
            dataGridView_Filters.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "Remote / Device 2", DataPropertyName = "ApplyToRemoteOrDevice2", Width = 110 });
            dataGridView_Filters.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "Disable", DataPropertyName = "Disable", Width = 60 });
            dataGridView_Filters.DataSource = mFilterRuleLines;

            Controls.Add(dataGridView_Filters);
            Controls.Add(toolStrip);
            FormClosing += (s, e) => { e.Cancel = true; Hide(); };
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FilterSystemMode FilterSystemMode
        {
            get { return (FilterSystemMode)toolStripComboBox_Mode.SelectedItem; }
            set { toolStripComboBox_Mode.SelectedItem = value; }
        }

        /// <summary>
        /// The rules being edited: a copy of those set, so that nothing changes until Apply.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FilterRuleLines FilterRuleLines
        {
            get { return mFilterRuleLines; }
            set
            {
                mFilterRuleLines = new FilterRuleLines(value);
                dataGridView_Filters.DataSource = mFilterRuleLines;
            }
        }

        private void Apply()
        {
            dataGridView_Filters.EndEdit();
            ChangesApplied?.Invoke(this, FilterSystemMode, new FilterRuleLines(mFilterRuleLines));
        }
    }
}
