/*
 * Lets the user edit filter rules in a grid and choose whitelist or blacklist mode, while the
 * filter keeps working with what it had until Apply raises ChangesApplied. Rules set on the window
 * are copied before the grid shows them, so grid edits touch only the window's own list. Apply
 * copies that list again, so edits made after Apply do not alter the rules already handed on.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Common;
using CommunicationSimulator;

namespace FilterHandlerSystem
{
    /// <summary>
    /// Edits a copy of the filter rules and the mode; Apply hands them on.
    /// </summary>
    public class EditFiltersDockableWindow : GridDockableWindow
    {
        private readonly ToolStripComboBox toolStripComboBox_Mode = new ToolStripComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };

        public event FilterRuleLinesUpdatedEventArgs ChangesApplied;

        public EditFiltersDockableWindow() : base("Filters", ("Pattern", "MatchPattern"))
        {
            ClientSize = new System.Drawing.Size(700, 250);
            // Only the two modes can be picked, because the DropDownList style stops typed values;
            // Blacklist is selected at the start.
            toolStripComboBox_Mode.Items.AddRange(new object[] { FilterSystemMode.Whitelist, FilterSystemMode.Blacklist });
            toolStripComboBox_Mode.SelectedItem = FilterSystemMode.Blacklist;
            ToolStrip.Items.AddRange(new ToolStripItem[] { new ToolStripSeparator(), new ToolStripLabel("Mode"), toolStripComboBox_Mode });
            ToolStrip.Items.Add("Apply", null, (s, e) => Apply());

            // Inserted at index 0 so the Match column appears left of the columns already in the
            // grid; the combo cells offer every PatternMatchMode value.
            Grid.Columns.Insert(0, new DataGridViewComboBoxColumn() { HeaderText = "Match", DataPropertyName = "Mode", DataSource = Enum.GetValues(typeof(PatternMatchMode)), ValueType = typeof(PatternMatchMode), Width = 110 });
            // These two flags pick the side a rule applies to: FilterHandler uses a rule only for
            // messages from the side whose flag is set.
            Grid.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "Local / Device 1", DataPropertyName = "ApplyToLocalOrDevice1", Width = 100 });
            Grid.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "Remote / Device 2", DataPropertyName = "ApplyToRemoteOrDevice2", Width = 110 });
            // A checked Disable makes FilterHandler skip the rule, without deleting it.
            Grid.Columns.Add(new DataGridViewCheckBoxColumn() { HeaderText = "Disable", DataPropertyName = "Disable", Width = 60 });
            // An empty list at the start, so the grid and the FilterRuleLines getter have a list
            // before any rules are set.
            List = new FilterRuleLines();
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
            get { return (FilterRuleLines)List; }
            set { List = new FilterRuleLines(value); }
        }

        private void Apply()
        {
            // Commits a cell that is still being edited; without this, the last typed value would
            // be missing from the rules that are sent.
            Grid.EndEdit();
            // The receiver gets its own copy, so later edits in the grid do not change the rules
            // it holds.
            ChangesApplied?.Invoke(this, FilterSystemMode, new FilterRuleLines(FilterRuleLines));
        }
    }
}
