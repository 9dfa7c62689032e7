/*
 * Shows a small fixed-size modal dialog with a prompt, a text box and OK and Cancel buttons, and
 * hands the typed line back through the ref parameter.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Common_Win_UI
{
    public static class Dialogs
    {
        /// <summary>
        /// Asks for one line of text. On OK value holds what was typed; on Cancel it is unchanged.
        /// </summary>
        public static DialogResult InputBox(string title, string prompt, ref string value)
        {
            using (var form = new Form() { Text = title, ClientSize = new Size(360, 90), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
            {
                var label = new Label() { Text = prompt, Location = new Point(9, 9), AutoSize = true };
                // The box starts with the caller's current value, so OK with no edit returns it as
                // it was.
                var text = new TextBox() { Text = value, Location = new Point(12, 28), Width = 336 };
                var ok = new Button() { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(192, 58) };
                var cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, 58) };
                form.Controls.AddRange(new Control[] { label, text, ok, cancel });
                // Enter presses OK and Escape presses Cancel, each closing the form with its
                // button's DialogResult.
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                DialogResult result = form.ShowDialog();
                // Any other result, including closing the window, leaves value as it came in.
                if (result == DialogResult.OK)
                {
                    value = text.Text;
                }
                return result;
            }
        }
    }
}
