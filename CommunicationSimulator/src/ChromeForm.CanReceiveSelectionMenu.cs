/*
 * Builds a right-click "Watch As" menu for the CAN receive grid from the bytes the user has
 * selected in the cell being edited. On mouse-up, the handler reads the selected text and parses
 * it as hex or decimal, depending on how the current row's message renders its data. The byte
 * count then picks one of five fixed menu layouts, for 8, 4, 2, 1 or any other number of bytes.
 * Most items carry a CanBusDataType in Tag and share the WatchAsDataType click handler. The
 * finished menu is assigned to the editing text box, so what it offers always reflects the
 * selection at the last mouse-up.
 */
using System;
using System.Windows.Forms;
using Common;

namespace CommunicationSimulator
{
    public partial class ChromeForm : Form
    {
        /// <summary>
        /// Runs on every mouse-up in the grid's editing control, for any button, since e.Button is
        /// never checked. Each run parses the current selection and rebuilds the menu from scratch,
        /// so each mouse-up replaces the menu with one built from the selection at that moment.
        /// </summary>
        private void CanReceiveEditingTextBox_MouseUp(object sender, MouseEventArgs e)
        {
            // The grid cell must be in edit mode with a text editing control. EditingControl is
            // what holds the user's current selection. Under Mono, the editing control still gets
            // a right click's mouse-up after its edit has ended.
            if (mCanReceiveDockableWindow.DataGridView.EditingControl == null)
            {
                return;
            }
            // An explicit cast, so it throws InvalidCastException if the editing control is not a
            // TextBoxBase; the null check above only guards against there being no editing control
            // at all.
            var txt = (TextBoxBase)mCanReceiveDockableWindow.DataGridView.EditingControl;
            // The selected substring is the only input to the parse. An empty selection parses to
            // some byte count, and that count alone decides which layout is built.
            var selectedText = txt.SelectedText;
            var selectionStart = txt.SelectionStart;

            // Assumes each grid row is bound to a CanRxMessage. Its DataRenderType says how the
            // cell text is written, and so which parser below applies to the selection.
            CanCommunication.CanRxMessage rxMessage = (CanCommunication.CanRxMessage)mCanReceiveDockableWindow.DataGridView.CurrentRow.DataBoundItem;
            // Stays empty unless one of the two render types below matches. For RawHex text that
            // fails the validity check, or for any other render type, size ends up 0 and the
            // catch-all layout is used.
            byte[] fulldata = new byte[0];
            // Hex text is checked before it is parsed, so invalid text such as a selection cut
            // mid-token leaves fulldata empty instead of being passed to the parser.
            if (rxMessage.DataRenderType == CanCommunication.CanBusDataType.RawHex)
            {
                if (Utilities.HexStringCheckIfValid(selectedText))
                {
                    fulldata = Utilities.HexStringToByteArray(selectedText);
                }
            }
            // Decimal text is parsed with no prior validity check here, so how malformed input is
            // handled depends entirely on DecStringToByteArray.
            if (rxMessage.DataRenderType == CanCommunication.CanBusDataType.RawDec)
            {
                fulldata = Utilities.DecStringToByteArray(selectedText);
            }


            // Only 8, 4, 2 and 1 get typed interpretations, because those are the widths of the
            // 64, 32, 16 and 8 bit types offered. For example, a selection that parses to 3 bytes
            // falls through to the last branch, which offers only the RawBin and Ascii items.
            int size = fulldata.Length;

            // A fresh ContextMenuStrip is created on every mouse-up rather than reused, so no
            // items carry over from an earlier selection.
            var contextMenuStrip1 = new ContextMenuStrip();
            ToolStripMenuItem toolStripMenuItem;

            // Working buffer for the preview text. Each group below points it back at fulldata, or
            // at the space-padded copy for the Ascii items.
            byte[] data = new byte[0] { };
            // 8 bytes fill a 64-bit value, so this layout offers Float64, SInt64 and UInt64, each
            // read in both byte orders.
            if (size == 8)
            {
                // A header item with no Tag and no Click handler, so clicking it does nothing.
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Watch As:" };
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                data = fulldata;
                // The bracketed preview is computed now, while the menu is built, by
                // ConvertBytesToString with the selected bytes, a byte order and the type. The Tag
                // holds only the CanBusDataType that WatchAsDataType will receive through the
                // sender.
                toolStripMenuItem = new ToolStripMenuItem() { Text = "RawHex [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.RawHex) + "]", Tag = CanCommunication.CanBusDataType.RawHex };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "RawDec [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.RawDec) + "]", Tag = CanCommunication.CanBusDataType.RawDec };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                // RawBin shows a fixed label instead of a computed preview of the bits.
                toolStripMenuItem = new ToolStripMenuItem() { Text = "RawBin [1's && 0's]", Tag = CanCommunication.CanBusDataType.RawBin };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                data = fulldata;
                // The MSB and LSB items differ only in the byte order used for their preview text.
                // Both carry the same Tag, Float64, so the Tag alone cannot tell the two apart.
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Float 64 (MSB) [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.Float64) + "]", Tag = CanCommunication.CanBusDataType.Float64 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Float 64 (LSB) [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.LSB, CanCommunication.CanBusDataType.Float64) + "]", Tag = CanCommunication.CanBusDataType.Float64 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                data = fulldata;
                // Signed and unsigned 64-bit readings of the same 8 bytes, each in both orders,
                // follow the same pattern: the preview differs and the Tag is shared.
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Signed Integer 64 (MSB) [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.SInt64) + "]", Tag = CanCommunication.CanBusDataType.SInt64 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Signed Integer 64 (LSB) [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.LSB, CanCommunication.CanBusDataType.SInt64) + "]", Tag = CanCommunication.CanBusDataType.SInt64 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                data = fulldata;
                toolStripMenuItem = new ToolStripMenuItem() { Text = "UnSigned Integer 64 (MSB) [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.UInt64) + "]", Tag = CanCommunication.CanBusDataType.UInt64 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "UnSigned Integer 64 (LSB) [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.LSB, CanCommunication.CanBusDataType.UInt64) + "]", Tag = CanCommunication.CanBusDataType.UInt64 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                // Passing a clone keeps fulldata itself out of the replacement. Zero bytes become
                // 0x20, a space, so padding zeros at either end are removed by the Trim below
                // rather than shown as control characters.
                var newdata = Utilities.ByteArrayReplaceByte((byte[])fulldata.Clone(), 0x00, 0x20);

                data = newdata;
                // Trim strips the leading and trailing spaces, including those that came from 0x00
                // bytes. Zeros in the middle of the data stay as spaces.
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Ascii (MSB) [" + Utilities.ByteArrayToString(data).Trim() + "]", Tag = CanCommunication.CanBusDataType.Ascii };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);

                data = newdata;
                // Array.Reverse works in place on newdata. This is safe only because the MSB
                // item's text has already been built as a string, so reversing the array now
                // changes only the LSB preview.
                Array.Reverse(data);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Ascii (LSB) [" + Utilities.ByteArrayToString(data).Trim() + "]", Tag = CanCommunication.CanBusDataType.Ascii };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
            }
            else if (size == 4)
            {
                // 4 bytes fill a 32-bit value, so this layout mirrors the 8-byte one with Float32,
                // SInt32 and UInt32 in both byte orders.
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Watch As:" };
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                data = fulldata;
                toolStripMenuItem = new ToolStripMenuItem() { Text = "RawHex [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.RawHex) + "]", Tag = CanCommunication.CanBusDataType.RawHex };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "RawDec [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.RawDec) + "]", Tag = CanCommunication.CanBusDataType.RawDec };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "RawBin [1's && 0's]", Tag = CanCommunication.CanBusDataType.RawBin };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                data = fulldata;
                // Same two-order pattern as the 64-bit float: both items carry the Float32 Tag and
                // differ only in their preview text.
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Float 32 (MSB) [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.Float32) + "]", Tag = CanCommunication.CanBusDataType.Float32 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Float 32 (LSB) [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.LSB, CanCommunication.CanBusDataType.Float32) + "]", Tag = CanCommunication.CanBusDataType.Float32 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                data = fulldata;
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Signed Integer 32 (MSB) [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.SInt32) + "]", Tag = CanCommunication.CanBusDataType.SInt32 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Signed Integer 32 (LSB) [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.LSB, CanCommunication.CanBusDataType.SInt32) + "]", Tag = CanCommunication.CanBusDataType.SInt32 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                data = fulldata;
                toolStripMenuItem = new ToolStripMenuItem() { Text = "UnSigned Integer 32 (MSB) [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.UInt32) + "]", Tag = CanCommunication.CanBusDataType.UInt32 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "UnSigned Integer 32 (LSB) [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.LSB, CanCommunication.CanBusDataType.UInt32) + "]", Tag = CanCommunication.CanBusDataType.UInt32 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                // Same space-padded clone as in the 8-byte branch. This copy belongs to this
                // branch only, so its in-place reversal affects nothing else.
                var newdata = Utilities.ByteArrayReplaceByte((byte[])fulldata.Clone(), 0x00, 0x20);

                data = newdata;
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Ascii (MSB) [" + Utilities.ByteArrayToString(data).Trim() + "]", Tag = CanCommunication.CanBusDataType.Ascii };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);

                data = newdata;
                Array.Reverse(data);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Ascii (LSB) [" + Utilities.ByteArrayToString(data).Trim() + "]", Tag = CanCommunication.CanBusDataType.Ascii };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
            }
            else if (size == 2)
            {
                // 2 bytes allow only 16-bit word readings. There is no float option because no
                // 16-bit float type is offered.
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Watch As:" };
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());


                data = fulldata;
                toolStripMenuItem = new ToolStripMenuItem() { Text = "RawHex [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.RawHex) + "]", Tag = CanCommunication.CanBusDataType.RawHex };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "RawDec [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.RawDec) + "]", Tag = CanCommunication.CanBusDataType.RawDec };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "RawBin [1's && 0's]", Tag = CanCommunication.CanBusDataType.RawBin };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                data = fulldata;
                // Signed and unsigned 16-bit previews in both byte orders. For two bytes, the MSB
                // and LSB readings are the same two bytes taken in opposite order.
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Signed Word 16 (MSB) [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.SInt16) + "]", Tag = CanCommunication.CanBusDataType.SInt16 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Signed Word 16 (LSB) [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.LSB, CanCommunication.CanBusDataType.SInt16) + "]", Tag = CanCommunication.CanBusDataType.SInt16 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                data = fulldata;
                toolStripMenuItem = new ToolStripMenuItem() { Text = "UnSigned Word 16 (MSB) [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.UInt16) + "]", Tag = CanCommunication.CanBusDataType.UInt16 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "UnSigned Word 16 (LSB) [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.LSB, CanCommunication.CanBusDataType.UInt16) + "]", Tag = CanCommunication.CanBusDataType.UInt16 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                // The Ascii pair for two bytes. The LSB text is the MSB text with its two
                // characters swapped, after zeros have become spaces and been trimmed.
                var newdata = Utilities.ByteArrayReplaceByte((byte[])fulldata.Clone(), 0x00, 0x20);

                data = newdata;
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Ascii (MSB) [" + Utilities.ByteArrayToString(data).Trim() + "]", Tag = CanCommunication.CanBusDataType.Ascii };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);

                data = newdata;
                Array.Reverse(data);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Ascii (LSB) [" + Utilities.ByteArrayToString(data).Trim() + "]", Tag = CanCommunication.CanBusDataType.Ascii };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);

            }
            else if (size == 1)
            {
                // A single byte adds per-bit watching, offered only when exactly one byte is
                // selected.
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Watch As:" };
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                data = fulldata;
                toolStripMenuItem = new ToolStripMenuItem() { Text = "RawHex [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.RawHex) + "]", Tag = CanCommunication.CanBusDataType.RawHex };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "RawDec [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.RawDec) + "]", Tag = CanCommunication.CanBusDataType.RawDec };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "RawBin [1's && 0's]", Tag = CanCommunication.CanBusDataType.RawBin };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                // A parent item with neither Tag nor Click handler. It only opens the submenu of
                // the eight bits.
                toolStripMenuItem = new ToolStripMenuItem() { Text = "RawBit" };
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                ToolStripMenuItem childToolStripMenuItem;
                // The X marks the bit's position in the byte written most significant bit first,
                // so RawBit 1 is the rightmost, least significant bit and RawBit 8 the leftmost.
                // All eight children carry the same RawBit Tag and differ only by Text.
                childToolStripMenuItem = new ToolStripMenuItem() { Text = "RawBit 1 - [oooo oooX]", Tag = CanCommunication.CanBusDataType.RawBit };
                childToolStripMenuItem.Click += WatchAsDataType;
                toolStripMenuItem.DropDownItems.Add(childToolStripMenuItem);
                childToolStripMenuItem = new ToolStripMenuItem() { Text = "RawBit 2 - [oooo ooXo]", Tag = CanCommunication.CanBusDataType.RawBit };
                childToolStripMenuItem.Click += WatchAsDataType;
                toolStripMenuItem.DropDownItems.Add(childToolStripMenuItem);
                childToolStripMenuItem = new ToolStripMenuItem() { Text = "RawBit 3 - [oooo oXoo]", Tag = CanCommunication.CanBusDataType.RawBit };
                childToolStripMenuItem.Click += WatchAsDataType;
                toolStripMenuItem.DropDownItems.Add(childToolStripMenuItem);
                childToolStripMenuItem = new ToolStripMenuItem() { Text = "RawBit 4 - [oooo Xooo]", Tag = CanCommunication.CanBusDataType.RawBit };
                childToolStripMenuItem.Click += WatchAsDataType;
                toolStripMenuItem.DropDownItems.Add(childToolStripMenuItem);
                childToolStripMenuItem = new ToolStripMenuItem() { Text = "RawBit 5 - [oooX oooo]", Tag = CanCommunication.CanBusDataType.RawBit };
                childToolStripMenuItem.Click += WatchAsDataType;
                toolStripMenuItem.DropDownItems.Add(childToolStripMenuItem);
                childToolStripMenuItem = new ToolStripMenuItem() { Text = "RawBit 6 - [ooXo oooo]", Tag = CanCommunication.CanBusDataType.RawBit };
                childToolStripMenuItem.Click += WatchAsDataType;
                toolStripMenuItem.DropDownItems.Add(childToolStripMenuItem);
                childToolStripMenuItem = new ToolStripMenuItem() { Text = "RawBit 7 - [oXoo oooo]", Tag = CanCommunication.CanBusDataType.RawBit };
                childToolStripMenuItem.Click += WatchAsDataType;
                toolStripMenuItem.DropDownItems.Add(childToolStripMenuItem);
                childToolStripMenuItem = new ToolStripMenuItem() { Text = "RawBit 8 - [Xooo oooo]", Tag = CanCommunication.CanBusDataType.RawBit };
                childToolStripMenuItem.Click += WatchAsDataType;
                toolStripMenuItem.DropDownItems.Add(childToolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                data = fulldata;
                // Byte order has no meaning for one byte, so each 8-bit type gets a single item,
                // with MSB passed only because the converter requires an order argument.
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Signed Byte 8 [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.SInt8) + "]", Tag = CanCommunication.CanBusDataType.SInt8 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "UnSigned Byte 8 [" + ConvertBytesToString(data, CanCommunication.CanBusByteOrder.MSB, CanCommunication.CanBusDataType.UInt8) + "]", Tag = CanCommunication.CanBusDataType.UInt8 };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                var newdata = Utilities.ByteArrayReplaceByte((byte[])fulldata.Clone(), 0x00, 0x20);

                data = newdata;
                // With one byte, reversing the array changes nothing, so the Ascii MSB and LSB
                // items show the same text here.
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Ascii (MSB) [" + Utilities.ByteArrayToString(data).Trim() + "]", Tag = CanCommunication.CanBusDataType.Ascii };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);

                data = newdata;
                Array.Reverse(data);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Ascii (LSB) [" + Utilities.ByteArrayToString(data).Trim() + "]", Tag = CanCommunication.CanBusDataType.Ascii };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
            }
            else
            {
                // Catch-all for every other count: 0 from failed or unsupported parsing, 3, 5, 6,
                // 7, or more than 8 bytes. Only RawBin and the two Ascii readings are offered,
                // since they do not need a fixed width.
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Watch As:" };
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                data = fulldata;
                // RawBin needs no preview, so it stays available for selections of any length,
                // including none.
                toolStripMenuItem = new ToolStripMenuItem() { Text = "RawBin [1's && 0's]", Tag = CanCommunication.CanBusDataType.RawBin };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
                contextMenuStrip1.Items.Add(new ToolStripSeparator());

                // For an empty fulldata the clone is empty, so both Ascii items show empty
                // brackets.
                var newdata = Utilities.ByteArrayReplaceByte((byte[])fulldata.Clone(), 0x00, 0x20);

                data = newdata;
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Ascii (MSB) [" + Utilities.ByteArrayToString(data).Trim() + "]", Tag = CanCommunication.CanBusDataType.Ascii };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);

                data = newdata;
                // Reversing the whole array reverses the character order of the text. For example,
                // bytes reading "AB C" in MSB order read "C BA" in LSB order before trimming.
                Array.Reverse(data);
                toolStripMenuItem = new ToolStripMenuItem() { Text = "Ascii (LSB) [" + Utilities.ByteArrayToString(data).Trim() + "]", Tag = CanCommunication.CanBusDataType.Ascii };
                toolStripMenuItem.Click += WatchAsDataType;
                contextMenuStrip1.Items.Add(toolStripMenuItem);
            }            

            // The menu is attached to the text box rather than shown directly. The new menu
            // replaces whatever menu the text box had from the previous mouse-up.
            txt.ContextMenuStrip = contextMenuStrip1;
        }



    }
}
