/*
 * Shows the bus statistics in a dockable window: a read-only three-column grid bound to
 * CanBus.CanBusStatistics, a Reset button and a refresh timer. The timer runs only while the
 * window is visible, so a hidden window does no redraws. Reset clears the counters on the bus and
 * redraws the grid at once instead of waiting for the next tick.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace CanCommunication
{
    /// <summary>
    /// The bus statistics that the CAN device keeps. The rows do not report their own changes,
    /// so the grid is redrawn every second while the window is shown.
    /// </summary>
    public class CanStatisticsDockableWindow : DockContent
    {
        private readonly DataGridView dataGridView_CanBusStatistics = new DataGridView();
        /// <summary>
        /// The System.Windows.Forms timer raises Tick on the UI thread, so the handler can redraw
        /// the grid directly. The 1000 ms interval gives one refresh per second.
        /// </summary>
        private readonly Timer refreshTimer = new Timer() { Interval = 1000 };
        private CanBus canBus;

        public CanStatisticsDockableWindow()
        {
            Text = "CAN Statistics";
            ClientSize = new Size(300, 280);

            var toolStrip = new ToolStrip() { GripStyle = ToolStripGripStyle.Hidden };
            var toolStripButton_Reset = new ToolStripButton("Reset");
            // With no bus attached the reset is skipped, but the grid still redraws.
            toolStripButton_Reset.Click += (s, e) => { canBus?.CanBusStatistics.ResetStatistics(); DataGridView.Refresh(); };
            toolStrip.Items.Add(toolStripButton_Reset);

            dataGridView_CanBusStatistics.Name = "dataGridView_CanBusStatistics";
            dataGridView_CanBusStatistics.Dock = DockStyle.Fill;
            dataGridView_CanBusStatistics.AutoGenerateColumns = false;
            dataGridView_CanBusStatistics.AllowUserToAddRows = false;
            dataGridView_CanBusStatistics.AllowUserToDeleteRows = false;
            dataGridView_CanBusStatistics.ReadOnly = true;
            dataGridView_CanBusStatistics.RowHeadersVisible = false;
            // The DataPropertyName values Name, Value and Unit must match the statistics rows'
            // properties, or those cells stay empty.
            dataGridView_CanBusStatistics.Columns.Add(new DataGridViewTextBoxColumn() { Name = "NAME", HeaderText = "Statistic", DataPropertyName = "Name", Width = 110 });
            dataGridView_CanBusStatistics.Columns.Add(new DataGridViewTextBoxColumn() { Name = "VALUE", HeaderText = "Value", DataPropertyName = "Value", Width = 100 });
            dataGridView_CanBusStatistics.Columns.Add(new DataGridViewTextBoxColumn() { Name = "UNIT", HeaderText = "Unit", DataPropertyName = "Unit", Width = 60 });

            refreshTimer.Tick += (s, e) => DataGridView.Refresh();
            // The timer follows the window's visibility, so it starts when the window is shown and
            // stops when it is hidden, including the hide done on close.
            VisibleChanged += (s, e) => refreshTimer.Enabled = Visible;

            Controls.Add(dataGridView_CanBusStatistics);
            Controls.Add(toolStrip);
            FormClosing += (s, e) => { e.Cancel = true; Hide(); };
        }

        public DataGridView DataGridView
        {
            get { return dataGridView_CanBusStatistics; }
        }

        /// <summary>
        /// A new bus, as after "new file", brings its own statistics, so the grid is bound again.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CanBus CanBus
        {
            get { return canBus; }
            set
            {
                // Setting null leaves the old data source in place, so the grid goes on showing
                // the previous bus's statistics.
                canBus = value;
                if (canBus != null)
                {
                    DataGridView.DataSource = canBus.CanBusStatistics;
                }
            }
        }
    }
}
