/*
 * Edits the sequence handler's sequences: the combo box picks one, and that sequence's
 * SequenceLines is bound to the grid. Toolbar buttons add, rename and delete sequences, and
 * insert, move, copy, paste and delete lines at the grid's current row. Changes to the sequence
 * list or to shown lines reach the handler's OnChangesApplied through Sequences_ListChanged, but
 * only after ShowSequences has hooked those lists. ShowSequences must be called to fill the combo,
 * and it runs again after each sequence is added, renamed or deleted. Play and Stop call the
 * handler, and their enabled state follows its RunningChanged event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Common;
using Common_Win_UI;
using WeifenLuo.WinFormsUI.Docking;

namespace SequenceHandlerSystem
{
    /// <summary>
    /// Edits the sequences and their lines, and plays and stops the selected sequence.
    /// </summary>
    public class SequenceBuilderDockableWindow : DockContent
    {
        private readonly SequenceHandler mSequenceHandler;
        private readonly DataGridView dataGridView_Lines = new DataGridView();
        private readonly ToolStripComboBox toolStripComboBox_Sequence = new ToolStripComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 150 };
        private readonly ToolStripButton toolStripButton_Play;
        private readonly ToolStripButton toolStripButton_Stop;
        /// <summary>
        /// Set by Copy line. Each Paste inserts a new copy of it, so pasted lines never share one
        /// object; it is kept when another sequence is selected.
        /// </summary>
        private SequenceLine mCopiedLine;

        public SequenceBuilderDockableWindow(SequenceHandler sequenceHandler)
        {
            mSequenceHandler = sequenceHandler;
            Text = "Sequence Builder";
            ClientSize = new Size(800, 300);

            var toolStrip = new ToolStrip() { GripStyle = ToolStripGripStyle.Hidden };
            toolStrip.Items.Add(toolStripComboBox_Sequence);
            toolStrip.Items.Add(Button("toolStripButton_NewSeq", "New sequence", NewSequence));
            toolStrip.Items.Add(Button("toolStripButton_RenameSeq", "Rename sequence", RenameSequence));
            toolStrip.Items.Add(Button("toolStripButton_DelSeq", "Delete sequence", DeleteSequence));
            toolStrip.Items.Add(new ToolStripSeparator());
            // Inserts at the current row, pushing that row down; with no current row the index is
            // -1, so the line goes to index 0.
            toolStrip.Items.Add(Button("toolStripButton_InsertNew", "Insert line", () => WithLines((lines, i) => lines.Insert(Math.Max(i, 0), new SequenceLine()))));
            toolStrip.Items.Add(Button("toolStripButton_Up", "Move line up", () => MoveLine(-1)));
            toolStrip.Items.Add(Button("toolStripButton_Down", "Move line down", () => MoveLine(1)));
            // With no current row, the copy made earlier is kept.
            toolStrip.Items.Add(Button("toolStripButton_Copy", "Copy line", () => WithLines((lines, i) => mCopiedLine = (i >= 0) ? new SequenceLine(lines[i]) : mCopiedLine)));
            // Does nothing until a line has been copied; like Insert, it uses index 0 when no row
            // is current.
            toolStrip.Items.Add(Button("toolStripButton_Paste", "Paste line", () => WithLines((lines, i) => { if (mCopiedLine != null) lines.Insert(Math.Max(i, 0), new SequenceLine(mCopiedLine)); })));
            toolStrip.Items.Add(Button("toolStripButton_Delete", "Delete line", () => WithLines((lines, i) => { if (i >= 0) lines.RemoveAt(i); })));
            toolStrip.Items.Add(new ToolStripSeparator());
            // Playing and stopping are left to the handler; the window only updates the buttons
            // when RunningChanged fires.
            toolStripButton_Play = Button("toolStripButton_Play", "Play", () => mSequenceHandler.Play());
            toolStripButton_Stop = Button("toolStripButton_Stop", "Stop", () => mSequenceHandler.Stop());
            // Playing waits for a connection, which enables these.
            toolStripButton_Play.Enabled = toolStripButton_Stop.Enabled = false;
            toolStrip.Items.AddRange(new ToolStripItem[] { toolStripButton_Play, toolStripButton_Stop });
            EditorToolbarIcons.Apply(toolStrip);
            // Every selection, including the ones ShowSequences makes, stores the index in the
            // handler and rebinds the grid.
            toolStripComboBox_Sequence.SelectedIndexChanged += (s, e) =>
            {
                mSequenceHandler.SelectedSeqIndex = toolStripComboBox_Sequence.SelectedIndex;
                ShowLines();
            };
            // The handler may raise this off the window's thread, so the update is posted to the
            // window once it has a handle.
            mSequenceHandler.RunningChanged += running => BeginInvokeIfCreated(() =>
            {
                toolStripButton_Play.Enabled = !running;
                toolStripButton_Stop.Enabled = running;
            });

            dataGridView_Lines.Dock = DockStyle.Fill;
            dataGridView_Lines.AutoGenerateColumns = false;
            dataGridView_Lines.RowHeadersWidth = 50;
            // Combo cells for the line mode; ValueType lets the grid store the enum value itself,
            // not its text.
            dataGridView_Lines.Columns.Add(new DataGridViewComboBoxColumn() { HeaderText = "Mode", DataPropertyName = "Mode", DataSource = Enum.GetValues(typeof(SequenceLineMode)), ValueType = typeof(SequenceLineMode), Width = 170 });
            AddColumn("Command", "Command", "Send / WriteToMsgWindow: the text. Wait_Milliseconds: the time. Wait_Response: the pattern. Var modes: the variable's name.", 200);
            AddColumn("Arguments", "Arguments", "Wait_ResponseRegExMatch: %Names% for the groups. SetVar and IfVar: the value. Increment and Decrement: the step (1).", 150);
            AddColumn("If Pass Goto", "IfPassGoto", "Line to go on with when a wait or an IfVar passes.", 80);
            AddColumn("If Fail Goto", "IfFailGoto", "Line to go on with when a wait or an IfVar fails; a wait that fails without one ends the sequence.", 80);
            AddColumn("Timeout", "Timeout", "Milliseconds a Wait_Response waits; empty waits without limit.", 70);
            // A combo cell is committed as soon as it changes, so a new mode reaches the line at
            // once; text cells commit when the edit ends.
            dataGridView_Lines.CurrentCellDirtyStateChanged += (s, e) => { if (dataGridView_Lines.CurrentCell is DataGridViewComboBoxCell) dataGridView_Lines.CommitEdit(DataGridViewDataErrorContexts.Commit); };
            // Row headers show the line numbers that the gotos name.
            dataGridView_Lines.RowPostPaint += (s, e) => TextRenderer.DrawText(e.Graphics, (e.RowIndex + 1).ToString(), dataGridView_Lines.Font, new Rectangle(e.RowBounds.Left, e.RowBounds.Top, dataGridView_Lines.RowHeadersWidth - 4, e.RowBounds.Height), Color.Black, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);

            Controls.Add(dataGridView_Lines);
            Controls.Add(toolStrip);
            // Hidden instead of closed, so the window and its subscription to RunningChanged
            // survive.
            FormClosing += (s, e) => { e.Cancel = true; Hide(); };
        }

        public ToolStripItem PlayButton => toolStripButton_Play;

        public ToolStripItem StopButton => toolStripButton_Stop;

        private static ToolStripButton Button(string name, string text, Action click)
        {
            // Shown as an image only, with the text kept as the tool tip.
            var button = new ToolStripButton(text) { Name = name, DisplayStyle = ToolStripItemDisplayStyle.Image, ToolTipText = text };
            button.Click += (s, e) => click();
            return button;
        }

        private void AddColumn(string headerText, string dataPropertyName, string toolTipText, int width)
        {
            dataGridView_Lines.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = headerText, DataPropertyName = dataPropertyName, ToolTipText = toolTipText, Width = width });
        }

        private void BeginInvokeIfCreated(Action action)
        {
            if (IsHandleCreated)
            {
                // BeginInvoke needs a window handle; before the handle exists, the action runs
                // directly on the caller's thread.
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        private Sequence SelectedSequence
        {
            get
            {
                int index = toolStripComboBox_Sequence.SelectedIndex;
                // Returns null for -1 (nothing selected) and for an index past the end of the
                // list.
                return ((index >= 0) && (index < mSequenceHandler.Sequences.Count)) ? mSequenceHandler.Sequences[index] : null;
            }
        }

        /// <summary>
        /// Lists the handler's sequences and selects its selected one.
        /// </summary>
        internal void ShowSequences()
        {
            // Unhooking first means repeated calls leave one handler, so a change is not reported
            // several times.
            mSequenceHandler.Sequences.ListChanged -= Sequences_ListChanged;
            mSequenceHandler.Sequences.ListChanged += Sequences_ListChanged;
            // Read before Items.Clear, because clearing resets the selection and
            // SelectedIndexChanged then writes -1 into the handler.
            int selected = mSequenceHandler.SelectedSeqIndex;
            toolStripComboBox_Sequence.Items.Clear();
            toolStripComboBox_Sequence.Items.AddRange(mSequenceHandler.Sequences.Select(s => (object)s.Name).ToArray());
            // Clamps the index: for example, 5 with three sequences gives 2, and -1 gives 0. With
            // no sequences this is Min(0, -1) = -1, so nothing is selected.
            toolStripComboBox_Sequence.SelectedIndex = Math.Min(Math.Max(selected, 0), toolStripComboBox_Sequence.Items.Count - 1);
            // Also called directly, because setting an index the combo already has raises no
            // SelectedIndexChanged.
            ShowLines();
        }

        private void Sequences_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Shared by the sequence list and each shown line list: any add, remove or edit is
            // reported to the handler.
            mSequenceHandler.OnChangesApplied();
        }

        private void ShowLines()
        {
            Sequence sequence = SelectedSequence;
            if (sequence != null)
            {
                // Unhooked first for the same reason as in ShowSequences; a sequence shown earlier
                // stays hooked after another one is selected.
                sequence.SequenceLines.ListChanged -= Sequences_ListChanged;
                sequence.SequenceLines.ListChanged += Sequences_ListChanged;
            }
            // Clearing the current cell ends any edit in the old lines before the grid switches
            // lists.
            dataGridView_Lines.CurrentCell = null;
            dataGridView_Lines.DataSource = sequence?.SequenceLines;
            // With no sequence selected, the grid is empty and cannot be edited.
            dataGridView_Lines.Enabled = sequence != null;
        }

        private void WithLines(Action<SequenceLines, int> action)
        {
            if (SelectedSequence != null)
            {
                // The row index is -1 when no row is current; every action checks for it or maps
                // it to 0.
                action(SelectedSequence.SequenceLines, dataGridView_Lines.CurrentRow?.Index ?? -1);
            }
        }

        private void MoveLine(int by)
        {
            WithLines((lines, i) =>
            {
                // Moves only when both positions are inside the list: with by = -1 on row 0, the
                // target is -1 and nothing happens.
                if ((i >= 0) && (i < lines.Count) && (i + by >= 0) && (i + by < lines.Count))
                {
                    SequenceLine line = lines[i];
                    lines.RemoveAt(i);
                    // Removal shifts the later lines down first: with A, B, C, moving row 0 down
                    // removes A, leaving B, C, then inserts it at 1, giving B, A, C.
                    lines.Insert(i + by, line);
                    // Keeps the moved line current, so pressing again moves it another step.
                    dataGridView_Lines.CurrentCell = dataGridView_Lines[0, i + by];
                }
            });
        }

        private void NewSequence()
        {
            // The default name counts up from the list size: with three sequences it offers
            // "Sequence 4".
            string name = "Sequence " + (mSequenceHandler.Sequences.Count + 1);
            if (Dialogs.InputBox("New Sequence", "Name:", ref name) == DialogResult.OK)
            {
                mSequenceHandler.Sequences.Add(new Sequence() { Name = name });
                // Selects the new sequence, because ShowSequences takes its selection from the
                // handler.
                mSequenceHandler.SelectedSeqIndex = mSequenceHandler.Sequences.Count - 1;
                ShowSequences();
            }
        }

        private void RenameSequence()
        {
            string name = SelectedSequence?.Name;
            if ((name != null) && (Dialogs.InputBox("Rename Sequence", "Name:", ref name) == DialogResult.OK))
            {
                SelectedSequence.Name = name;
                // Reported directly, since renaming only sets a property and does not add or
                // remove anything in the list; ShowSequences then shows the new name in the combo.
                mSequenceHandler.OnChangesApplied();
                ShowSequences();
            }
        }

        private void DeleteSequence()
        {
            if (SelectedSequence != null)
            {
                // The removal is reported through Sequences_ListChanged, and ShowSequences then
                // clamps the selection to a sequence that still exists.
                mSequenceHandler.Sequences.Remove(SelectedSequence);
                ShowSequences();
            }
        }
    }
}
