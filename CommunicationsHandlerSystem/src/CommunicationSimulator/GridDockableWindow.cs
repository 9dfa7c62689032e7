using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;

namespace CommunicationSimulator
{
    /// <summary>
    /// A tool window holding one grid that edits a list in place, with Add and Delete buttons;
    /// closing only hides it. DataChanged follows every change of the list. Rows are added by the
    /// button rather than by the grid's new row: Mono's grid fails when an item is added to an
    /// empty list bound to a grid that has a new row.
    /// </summary>
    public class GridDockableWindow : DockContent
    {
        protected readonly DataGridView Grid = new DataGridView() { Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = false };
        protected readonly ToolStrip ToolStrip = new ToolStrip() { GripStyle = ToolStripGripStyle.Hidden };
        private IBindingList mList;

        public event EventHandler DataChanged;

        public GridDockableWindow(string title, params (string HeaderText, string DataPropertyName)[] columns)
        {
            Text = title;
            ClientSize = new Size(350, 300);
            ToolStrip.Items.Add("Add", null, (s, e) => mList?.AddNew());
            ToolStrip.Items.Add("Delete", null, (s, e) => { if (Grid.CurrentRow != null) mList.RemoveAt(Grid.CurrentRow.Index); });
            foreach (var column in columns)
            {
                Grid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = column.HeaderText, DataPropertyName = column.DataPropertyName, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
            }
            // Choices in a combo reach the item at once.
            Grid.CurrentCellDirtyStateChanged += (s, e) => { if (Grid.CurrentCell is DataGridViewComboBoxCell) Grid.CommitEdit(DataGridViewDataErrorContexts.Commit); };
            Controls.Add(Grid);
            Controls.Add(ToolStrip);
            FormClosing += (s, e) => { e.Cancel = true; Hide(); };
        }

        protected IBindingList List
        {
            get { return mList; }
            set
            {
                if (mList != null)
                {
                    mList.ListChanged -= List_ListChanged;
                }
                mList = value;
                mList.ListChanged += List_ListChanged;
                Grid.CurrentCell = null;
                Grid.DataSource = mList;
            }
        }

        private void List_ListChanged(object sender, ListChangedEventArgs e)
        {
            OnListChanged();
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnListChanged()
        {
        }
    }
}
