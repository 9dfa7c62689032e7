// Replacement for the DataGridViewTextButton control library, which no package registry serves:
// a grid text column whose cells carry a small "..." button at their right edge. Clicking the
// button calls the column's ButtonClickHandler; when the handler sets Handled, the cell takes Text.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DataGridViewTextButton.DataGridViewElements.TextButton
{
    public class TextButtonClickEventArgs : EventArgs
    {
        public string Text { get; set; }

        public bool Handled { get; set; }
    }

    public class DataGridViewTextButtonColumn : DataGridViewColumn
    {
        public DataGridViewTextButtonColumn() : base(new DataGridViewTextButtonCell())
        {
        }

        public EventHandler<TextButtonClickEventArgs> ButtonClickHandler { get; set; }

        public override object Clone()
        {
            var column = (DataGridViewTextButtonColumn)base.Clone();
            column.ButtonClickHandler = ButtonClickHandler;
            return column;
        }
    }

    public class DataGridViewTextButtonCell : DataGridViewTextBoxCell
    {
        private const int ButtonWidth = 18;

        private Rectangle ButtonBounds(Rectangle cellBounds)
        {
            return new Rectangle(cellBounds.Right - ButtonWidth - 1, cellBounds.Top + 1, ButtonWidth, cellBounds.Height - 3);
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            ButtonRenderer.DrawButton(graphics, ButtonBounds(cellBounds), "...", cellStyle.Font, false, System.Windows.Forms.VisualStyles.PushButtonState.Normal);
        }

        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnMouseClick(e);
            // e.X and e.Y are relative to the cell.
            Rectangle cell = new Rectangle(Point.Empty, Size);
            var handler = ((DataGridViewTextButtonColumn)OwningColumn).ButtonClickHandler;
            if ((handler == null) || !ButtonBounds(cell).Contains(e.X, e.Y))
            {
                return;
            }
            var args = new TextButtonClickEventArgs() { Text = Convert.ToString(Value) };
            handler(this, args);
            if (args.Handled)
            {
                Value = args.Text;
            }
        }
    }
}
