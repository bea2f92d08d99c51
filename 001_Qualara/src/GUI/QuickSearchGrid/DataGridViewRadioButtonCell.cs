/*
 * Draws a text box cell as a radio button, with its formatted value as the label, and keeps a
 * checked flag of its own rather than using the cell value. Left mouse down and up set a pressed
 * flag that changes the glyph state. A left click checks the cell, and any click then raises Click
 * for the owning grid. Subclasses can fill the label area by overriding PaintBackground, which
 * runs before the glyph and text are drawn.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Qualara.GUI.QuickSearchGrid {
    public class DataGridViewRadioButtonCell : DataGridViewTextBoxCell {
        /// <summary>
        /// Layout values in pixels: H_OFFSET is the gap before the glyph, SPACER the gap between
        /// glyph and label, and V_SPACER the top and bottom inset of the label area.
        /// </summary>
        public const int H_OFFSET = 3;
        public const int SPACER = 4;
        public const int V_SPACER = 1;

        private bool mouseDown;
        private bool isChecked;

        /// <summary>
        /// No editing control is ever created for this cell.
        /// </summary>
        public override Type EditType {
            get { return null; }
        }
        public event EventHandler CheckedChanged;
        public event MouseEventHandler Click;

        public bool Checked {
            get { return isChecked; }
            // Setting the current value does nothing, so CheckedChanged fires only on a real
            // change. The repaint is requested only once the cell belongs to a grid.
            set {
                if(value == isChecked) {
                    return;
                }
                isChecked = value;
                if(this.OwningColumn != null && this.OwningColumn.DataGridView != null) {
                    this.OwningColumn.DataGridView.InvalidateCell(this);
                }
                this.OnCheckedChanged(new EventArgs());
            }
        }

        public DataGridViewRadioButtonCell() {
            Checked = false;
            mouseDown = false;
        }

        protected override void Paint(Graphics g, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts) {
            // Passing an empty formatted value lets the base cell paint background, border and
            // selection without its own text, which would otherwise overlap the label drawn next.
            base.Paint(g, clipBounds, cellBounds, rowIndex, elementState, value, String.Empty, errorText, cellStyle, advancedBorderStyle, paintParts);
            PaintRadioButton(g, cellBounds, formattedValue, cellStyle);
        }

        protected virtual void PaintBackground(Graphics g, Rectangle cellBounds, Rectangle colorBounds, object formattedValue) {}

        protected virtual void PaintRadioButton(Graphics g, Rectangle cellBounds, object formattedValue, DataGridViewCellStyle cellStyle) {
            RadioButtonState state = this.GetRadioButtonState();
            Size glyphSize = RadioButtonRenderer.GetGlyphSize(g, state);
            string text = formattedValue == null ? String.Empty : formattedValue.ToString();
            // With a 13-pixel glyph and a 100-pixel-wide cell, the label area starts 20 pixels in
            // and is 100-3-4-13-1 = 79 pixels wide. The Math.Max clamps keep narrow cells at zero.
            Rectangle textBounds = new Rectangle(
                cellBounds.Left + H_OFFSET + SPACER + glyphSize.Width,
                cellBounds.Top + V_SPACER,
                Math.Max(0, cellBounds.Width - H_OFFSET - SPACER - glyphSize.Width - 1),
                Math.Max(0, cellBounds.Height - 2 * V_SPACER));

            // Skipped when the label area has collapsed, so overrides never receive an empty
            // rectangle.
            if(textBounds.Width > 0 && textBounds.Height > 0) {
                PaintBackground(g, cellBounds, textBounds, formattedValue);
            }

            // Compute the text height.
            Size textSize = TextRenderer.MeasureText(text, cellStyle.Font);

            RadioButtonRenderer.DrawRadioButton(g, 
                new Point(
                    cellBounds.Left + H_OFFSET, 
                    cellBounds.Top + (cellBounds.Height - glyphSize.Height) / 2
                ), 
                new Rectangle(
                    textBounds.Left, 
                    textBounds.Top + (cellBounds.Height - textSize.Height) / 2, 
                    textSize.Width + H_OFFSET,
                    textSize.Height
                ),
                text, cellStyle.Font, 
                this.Selected, state);
        }

        protected virtual RadioButtonState GetRadioButtonState() {
            if(this.Checked) {
                if(!mouseDown) {
                    return RadioButtonState.CheckedNormal;
                }
                return RadioButtonState.CheckedPressed;
            } else {
                if(!mouseDown) {
                    return RadioButtonState.UncheckedNormal;
                }
                return RadioButtonState.UncheckedPressed;
            }
        }

        protected override void OnMouseDown(DataGridViewCellMouseEventArgs e) {
            if(MouseButtons.Left.Equals(e.Button)) {
                mouseDown = true;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(DataGridViewCellMouseEventArgs e) {
            if(MouseButtons.Left.Equals(e.Button)) {
                mouseDown = false;
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// A left click only ever checks the cell; unchecking is left to whoever handles Click.
        /// Click is raised for every button, so right clicks reach it too.
        /// </summary>
        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e) {
            if(MouseButtons.Left.Equals(e.Button)) {
                Checked = true;
            }
            base.OnMouseClick(e);

            this.InvokeClick(e);
        }

        protected virtual void OnCheckedChanged(EventArgs e) {
            EventHandler handler = CheckedChanged;
            if(handler != null) {
                handler(this, e);
            }
        }

        public void InvokeClick(DataGridViewCellMouseEventArgs e) {
            MouseEventHandler handler = Click;
            if (handler != null) {
                handler(this, e);
            }
        }
    }
}
