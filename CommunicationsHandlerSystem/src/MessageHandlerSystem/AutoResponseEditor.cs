/*
 * Shows the auto-response lines in a grid bound to the list set through AutoResponseLines, so grid
 * edits change that same list. Each change reported by the base window's DataChanged is passed on
 * as AutoResponseUpdated, carrying the whole list. MessageHandler.ConstructEditor hands in its own
 * list and forwards this event.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Common;
using CommunicationSimulator;

namespace MessageHandlerSystem
{
    /// <summary>
    /// Edits the auto-response lines in place and reports every change.
    /// </summary>
    public class AutoResponseEditor : GridDockableWindow
    {
        public event AutoResponseLinesUpdatedEventArgs AutoResponseUpdated;

        public AutoResponseEditor() : base("Auto Responses")
        {
            // Inserted first, so the Match column sits left of the text columns added after it.
            Grid.Columns.Insert(0, new DataGridViewComboBoxColumn() { HeaderText = "Match", DataPropertyName = "Mode", DataSource = Enum.GetValues(typeof(PatternMatchMode)), ValueType = typeof(PatternMatchMode), Width = 110 });
            AddTextColumn("Received Message", "ReceivedMessagePattern", 200);
            AddTextColumn("Regex Variables", "RegexVariableNames", 110);
            AddTextColumn("Set Variables", "StaticVariables", 120);
            // A text column, so the delay is kept as text; CheckForAutoResponse waits only when it
            // parses as a positive integer.
            AddTextColumn("Delay ms", "ResponseDelayMs", 60);
            // The response column takes whatever width is left over.
            AddTextColumn("Response", "ResponseMessage", 250).AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            ClientSize = new System.Drawing.Size(900, 250);
            // The listener gets the current list itself, not a copy.
            DataChanged += (s, e) => AutoResponseUpdated?.Invoke(this, AutoResponseLines);
        }

        private DataGridViewColumn AddTextColumn(string headerText, string dataPropertyName, int width)
        {
            var column = new DataGridViewTextBoxColumn() { HeaderText = headerText, DataPropertyName = dataPropertyName, Width = width };
            Grid.Columns.Add(column);
            return column;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public AutoResponseLines AutoResponseLines
        {
            get { return (AutoResponseLines)List; }
            set { List = value; }
        }
    }
}
