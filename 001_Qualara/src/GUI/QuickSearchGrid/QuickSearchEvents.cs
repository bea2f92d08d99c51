using System;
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
