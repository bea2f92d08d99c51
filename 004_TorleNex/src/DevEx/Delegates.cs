using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Grid;
using TorleNex.Grid;
using Qualara.GUI.QuickSearchGrid;
using JetBrains.Annotations;

namespace TorleNex.DevEx
{
    /// <summary>
    /// Called for each cell so that custom drawing can be done with the supplied Graphics.
    /// </summary>
    public delegate void CellCustomPaintHandler([NotNull] ICellPaintEventArgs paintArgs);

    public delegate void CellStyleHandler([NotNull] ICellStyleEventArgs nodeStyle);

    /// <summary>
    /// Runs for visible cells while scrolling, so handlers should stay cheap.
    /// </summary>
    public delegate void CellWidgetHandler([NotNull] ICellWidgetEventArgs widget);

    /// <summary>
    /// Custom sorting handler, called by the QuickSearchGrid only for the columns
    /// that use the CustomSortHandler widget. The handler returns a success flag and the comparison result.
    /// </summary>
    /// <param name="gridItem1">Item #1 from grid source list</param>
    /// <param name="gridItem2">Item #2 from grid source list</param>
    /// <param name="fieldName">Field name as specified in column settings</param>
    public delegate int? GridSortHandler([NotNull] object gridItem1, [NotNull] object gridItem2, [NotNull] string fieldName);

    /// <summary>
    /// Receives a grid source item and returns a bool decision for that row.
    /// </summary>
    public delegate bool RowPinHandler([NotNull] object gridItem);
}
