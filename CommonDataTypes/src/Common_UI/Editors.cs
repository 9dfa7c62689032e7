/*
 * Property grid editors. MemoEditorUI opens a modal multi-line text box. ListDropDownEditorUI
 * drops a list below the property, which its subclasses fill through GetItems each time it opens:
 * serial port names, discovered CAN adapters or local IPv4 addresses. Both ask the provider for
 * the grid's IWindowsFormsEditorService. Without it the memo falls back to a plain modal dialog,
 * while the list hands back the value unchanged. Each returns the old value when the user cancels
 * or picks nothing, so the grid sees no change.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using CanCommunication;
using Common;

namespace Common_UI.Common_UI
{
    /// <summary>
    /// Edits a text in a multi-line box.
    /// </summary>
    public class MemoEditorUI : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The dialog takes the property's display name as its title; with no context the title
            // is empty.
            using (var form = new Form() { Text = context?.PropertyDescriptor?.DisplayName, ClientSize = new Size(500, 300), StartPosition = FormStartPosition.CenterParent, ShowInTaskbar = false })
            {
                // A value that is not a string opens as empty text.
                var text = new TextBox() { Multiline = true, AcceptsReturn = true, AcceptsTab = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = value as string ?? "" };
                var buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
                var cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var ok = new Button() { Text = "OK", DialogResult = DialogResult.OK };
                // With right-to-left flow the first control added sits at the right edge, so
                // Cancel ends up to the right of OK.
                buttons.Controls.AddRange(new Control[] { cancel, ok });
                form.Controls.AddRange(new Control[] { text, buttons });
                form.CancelButton = cancel;
                var editorService = (IWindowsFormsEditorService)provider?.GetService(typeof(IWindowsFormsEditorService));
                // Through the editor service the dialog is parented to the grid; without one it is
                // shown on its own.
                DialogResult result = (editorService != null) ? editorService.ShowDialog(form) : form.ShowDialog();
                // Any result but OK, including closing the window, hands back the original value.
                return (result == DialogResult.OK) ? text.Text : value;
            }
        }
    }

    /// <summary>
    /// Picks a value from a list that drops down under the property; the list is made when it
    /// opens.
    /// </summary>
    public abstract class ListDropDownEditorUI : UITypeEditor
    {
        /// <summary>
        /// Each item: the value to set and the text to show.
        /// </summary>
        protected abstract (string Value, string Text)[] GetItems();

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var editorService = (IWindowsFormsEditorService)provider?.GetService(typeof(IWindowsFormsEditorService));
            if (editorService == null)
            {
                return value;
            }
            var items = GetItems();
            // The list is one row taller than its items, at 16 pixels a row and at most 12 rows: 3
            // items give 64 pixels, and 20 items give 192 pixels with a scroll bar.
            var list = new ListBox() { BorderStyle = BorderStyle.None, IntegralHeight = false, Height = Math.Min(items.Length + 1, 12) * 16 };
            list.Items.AddRange(items.Select(i => i.Text).ToArray<object>());
            // FindIndex gives -1 when the current value is not among the items, which leaves
            // nothing selected.
            list.SelectedIndex = Array.FindIndex(items, i => i.Value == value as string);
            // DropDownControl blocks until the drop-down closes, and a click closes it, so the
            // clicked item is the one read below.
            list.Click += (s, e) => editorService.CloseDropDown();
            editorService.DropDownControl(list);
            // If the list closes with nothing selected, the value stays as it was.
            return (list.SelectedIndex >= 0) ? items[list.SelectedIndex].Value : value;
        }
    }

    /// <summary>
    /// The serial ports of this machine, COM2 before COM10.
    /// </summary>
    public class ComPortEditorUI : ListDropDownEditorUI
    {
        protected override (string Value, string Text)[] GetItems()
        {
            var ports = SerialPort.GetPortNames();
            // Plain ordinal order would put COM10 before COM2.
            Array.Sort(ports, new NumericComparer());
            return ports.Select(p => (p, p)).ToArray();
        }
    }

    /// <summary>
    /// The CAN adapters found now.
    /// </summary>
    public class CanDeviceSelectorUI : ListDropDownEditorUI
    {
        protected override (string Value, string Text)[] GetItems()
        {
            // The hardware id is what the property stores; the friendly name is only shown beside
            // it.
            return CanDeviceRegistry.Discover().Devices.Select(d => (d.HardwareID, d.HardwareID + " - " + d.FriendlyName)).ToArray();
        }
    }

    /// <summary>
    /// 0.0.0.0, which lets the system choose, and the IPv4 addresses of this machine's adapters.
    /// </summary>
    public class LocalIPEditorUI : ListDropDownEditorUI
    {
        protected override (string Value, string Text)[] GetItems()
        {
            return new[] { "0.0.0.0" }.Concat(NetworkTools.GetLocalIpAddressesAsString(",").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(ip => (ip, ip)).ToArray();
        }
    }
}
