using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Common;
using WeifenLuo.WinFormsUI.Docking;

namespace MessageHandlerSystem
{
    /// <summary>
    /// Edits the auto-response lines in place and reports every change.
    /// </summary>
    public class AutoResponseEditor : DockContent
    {
        private readonly DataGridView dataGridView_AutoResponses = new DataGridView();
        private AutoResponseLines mAutoResponseLines;

        public event AutoResponseLinesUpdatedEventArgs AutoResponseUpdated;

        public AutoResponseEditor()
        {
            Text = "Auto Responses";
            ClientSize = new Size(900, 250);
            dataGridView_AutoResponses.Dock = DockStyle.Fill;
            dataGridView_AutoResponses.AutoGenerateColumns = false;
            dataGridView_AutoResponses.Columns.Add(new DataGridViewComboBoxColumn() { HeaderText = "Match", DataPropertyName = "Mode", DataSource = Enum.GetValues(typeof(PatternMatchMode)), ValueType = typeof(PatternMatchMode), Width = 110 });
            AddTextColumn("Received Message", "ReceivedMessagePattern", 200);
            AddTextColumn("Regex Variables", "RegexVariableNames", 110);
            AddTextColumn("Set Variables", "StaticVariables", 120);
            AddTextColumn("Delay ms", "ResponseDelayMs", 60);
            AddTextColumn("Response", "ResponseMessage", 250).AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            // Choices in the combo reach the line at once.
            dataGridView_AutoResponses.CurrentCellDirtyStateChanged += (s, e) => { if (dataGridView_AutoResponses.CurrentCell is DataGridViewComboBoxCell) dataGridView_AutoResponses.CommitEdit(DataGridViewDataErrorContexts.Commit); };
            Controls.Add(dataGridView_AutoResponses);
            FormClosing += (s, e) => { e.Cancel = true; Hide(); };
        }

        private DataGridViewColumn AddTextColumn(string headerText, string dataPropertyName, int width)
        {
            var column = new DataGridViewTextBoxColumn() { HeaderText = headerText, DataPropertyName = dataPropertyName, Width = width };
            dataGridView_AutoResponses.Columns.Add(column);
            return column;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public AutoResponseLines AutoResponseLines
        {
            get { return mAutoResponseLines; }
            set
            {
                if (mAutoResponseLines != null)
                {
                    mAutoResponseLines.ListChanged -= AutoResponseLines_ListChanged;
                }
                mAutoResponseLines = value;
                mAutoResponseLines.ListChanged += AutoResponseLines_ListChanged;
                dataGridView_AutoResponses.DataSource = mAutoResponseLines;
            }
        }

        private void AutoResponseLines_ListChanged(object sender, ListChangedEventArgs e)
        {
            AutoResponseUpdated?.Invoke(this, mAutoResponseLines);
        }
    }
}
