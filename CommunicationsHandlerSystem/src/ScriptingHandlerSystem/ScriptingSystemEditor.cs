/*
 * A modal dialog for editing the script: OK and Cancel close it with their DialogResult, and the
 * caller reads ScriptCode afterwards. Check compiles the text with ScriptingHelpers.CompileScript
 * into the temporary folder SimulatorScriptCheck. It then lists each error with its line and
 * number, or shows "No errors.". NewCodeBox is shared with the dockable editor, so both code boxes
 * behave alike.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace ScriptingHandlerSystem
{
    /// <summary>
    /// Edits the user script in a dialog; Check compiles it and lists the errors.
    /// </summary>
    public class ScriptingSystemEditor : Form
    {
        private readonly TextBox textBox_Code = NewCodeBox();
        private readonly TextBox textBox_Errors = new TextBox() { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Bottom, Height = 80 };

        public ScriptingSystemEditor()
        {
            Text = "Script Editor";
            ClientSize = new Size(800, 560);
            StartPosition = FormStartPosition.CenterParent;
            var buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button() { Text = "OK", DialogResult = DialogResult.OK };
            var check = new Button() { Text = "Check" };
            check.Click += (s, e) => Check();
            // With RightToLeft flow, Cancel is at the right edge, OK to its left, and Check
            // leftmost.
            buttons.Controls.AddRange(new Control[] { cancel, ok, check });
            // Esc closes the dialog as Cancel.
            CancelButton = cancel;
            // WinForms docks the controls added last first: the buttons take the bottom edge, the
            // error box sits above them, and the code box fills the rest.
            Controls.Add(textBox_Code);
            Controls.Add(textBox_Errors);
            Controls.Add(buttons);
        }

        internal static TextBox NewCodeBox()
        {
            // AcceptsReturn and AcceptsTab keep Enter and Tab in the code instead of moving focus
            // or pressing a button; with no wrapping, long lines scroll sideways.
            return new TextBox() { Multiline = true, AcceptsReturn = true, AcceptsTab = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9) };
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ScriptCode
        {
            get { return textBox_Code.Text; }
            set { textBox_Code.Text = value; }
        }

        /// <summary>
        /// Compiles with debug information, as the main form will.
        /// </summary>
        public bool AllowDebug { get; set; }

        private void Check()
        {
            // Uses the same AllowDebug setting as the main form's compile, so the check reports
            // what that compile would report.
            CompilerResults results = ScriptingHelpers.CompileScript(ScriptCode, AllowDebug, Path.Combine(Path.GetTempPath(), "SimulatorScriptCheck"));
            textBox_Errors.Text = results.Errors.HasErrors
                ? string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>().Select(error => "Line " + error.Line + ": " + error.ErrorNumber + " " + error.ErrorText))
                : "No errors.";
        }
    }
}
