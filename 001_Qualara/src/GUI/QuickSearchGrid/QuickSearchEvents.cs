using System;
using System.Drawing;
using System.Windows.Forms;

namespace Qualara.GUI.QuickSearchGrid
{
    /// <summary>
    /// Whether filter terms are joined with 'and' or with 'or'.
    /// </summary>
    public enum FilterOperator
    {
        And,
        Or
    }

    /// <summary>
    /// A field that values are read from by its property name.
    /// </summary>
    public interface IPropertyInfo
    {
        string PropertyName { get; }
        Type DataType { get; }
    }

    /// <summary>
    /// The search mode and quick filter of a grid after they changed.
    /// </summary>
    public class QuickSearchEvent : EventArgs
    {
        public QuickSearchEvent(bool advancedMode, QuickFilter quickFilter)
        {
            AdvancedMode = advancedMode;
            QuickFilter = quickFilter;
        }

        public bool AdvancedMode { get; }
        public QuickFilter QuickFilter { get; }
    }

    /// <summary>
    /// A link cell clicked: its field, its row and the item the row shows.
    /// </summary>
    public class CellLinkClickedEvent : EventArgs
    {
        public CellLinkClickedEvent(FieldInfo field, DataGridViewRow row, object item)
        {
            Field = field;
            Row = row;
            Item = item;
        }

        public FieldInfo Field { get; }
        public DataGridViewRow Row { get; }
        public object Item { get; }
    }

    /// <summary>
    /// A grid view drawn through a back buffer, so that it does not flicker.
    /// </summary>
    public class DoubleBufferedDataGridView : DataGridView
    {
        public DoubleBufferedDataGridView()
        {
            DoubleBuffered = true;
        }

        /// <summary>
        /// A text or link cell that does not wrap draws its text on one line, clipped to the cell (Mono
        /// draws it only where a whole line fits the cell less 4 px: none in a 15 px row at 8.25 pt); a
        /// link in its link colour, underlined as its link behaviour asks.
        /// </summary>
        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            base.OnCellPainting(e);
            if (e.Handled || e.RowIndex < 0 || e.ColumnIndex < 0 || !(this[e.ColumnIndex, e.RowIndex] is DataGridViewTextBoxCell || this[e.ColumnIndex, e.RowIndex] is DataGridViewLinkCell) || e.CellStyle.WrapMode == DataGridViewTriState.True)
                return;
            var link = this[e.ColumnIndex, e.RowIndex] as DataGridViewLinkCell;
            e.Paint(e.ClipBounds, e.PaintParts & ~DataGridViewPaintParts.ContentForeground);
            int align = (int)e.CellStyle.Alignment;
            TextFormatFlags flags = TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix
                | ((align & 0x222) != 0 ? TextFormatFlags.HorizontalCenter : (align & 0x444) != 0 ? TextFormatFlags.Right : TextFormatFlags.Left);
            bool selected = (e.State & DataGridViewElementStates.Selected) != 0;
            bool underline = link != null && link.LinkBehavior != LinkBehavior.NeverUnderline && link.LinkBehavior != LinkBehavior.HoverUnderline;
            using (var linkFont = underline ? new Font(e.CellStyle.Font, FontStyle.Underline) : null)
                TextRenderer.DrawText(e.Graphics, e.FormattedValue as string, linkFont ?? e.CellStyle.Font, Rectangle.Inflate(e.CellBounds, -2, 0),
                    link != null ? (link.LinkVisited ? link.VisitedLinkColor : link.LinkColor) : selected ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor, flags);
            e.Handled = true;
        }
    }

    /// <summary>
    /// A group box that groups its controls without drawing a frame or caption.
    /// </summary>
    public class InvisibleGroupBox : GroupBox
    {
        protected override void OnPaint(PaintEventArgs e)
        {
        }
    }
}
