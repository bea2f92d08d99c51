using System;
using Qualara.GUI.QuickSearchGrid;

namespace TorleNex.Common
{
    /// <summary>
    /// A click on a link cell of a grid or tree: the cell's field, its row's item and the row's index.
    /// </summary>
    public class CellLinkClickedEventArgs : EventArgs
    {
        public FieldInfo Field { get; }

        public object RowItem { get; }

        public int RowIndex { get; }

        public CellLinkClickedEventArgs(FieldInfo field, object rowItem, int rowIndex)
        {
            Field = field;
            RowItem = rowItem;
            RowIndex = rowIndex;
        }
    }
}
