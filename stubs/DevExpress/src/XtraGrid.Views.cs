// Stand-in for the DevExpress WinForms suite (DevExpress.XtraGrid.Views.Grid, .BandedGrid, .ViewInfo,
// .Drawing): the grid view's options, appearances, events, hit tests and view infos, read from the
// DataGridView that shows the view.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Drawing;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraEditors
{
    public enum ScrollBarPresence { Unknown, Visible, Hidden }
}

namespace DevExpress.Utils.Drawing
{
    /// <summary>Draws an element: here, the default painting that the element's args hold.</summary>
    public class ObjectPainter
    {
        /// <summary>
        /// DrawObject does no drawing of its own here: it only runs the args' DefaultPaint, and
        /// does nothing when the args or that delegate are null, whereas a DevExpress painter draws
        /// the element itself.
        /// </summary>
        public virtual void DrawObject(ObjectInfoArgs e) => e?.DefaultPaint?.Invoke();
    }

    public class SortedShapeObjectPainter : ObjectPainter { }

    public class DrawElementInfo
    {
        public DrawElementInfo(ObjectPainter painter, ObjectInfoArgs info) { ElementPainter = painter; ElementInfo = info; }
        public ObjectPainter ElementPainter { get; }
        public ObjectInfoArgs ElementInfo { get; }
        public bool Visible { get; set; } = true;
    }

    public class DrawElementInfoCollection : Collection<DrawElementInfo> { }
}

namespace DevExpress.XtraGrid.Drawing
{
    public enum GridColumnInfoType { Column, Indicator, EmptyColumn, BehindColumn }

    /// <summary>A column header as drawn.</summary>
    public class GridColumnInfoArgs : ObjectInfoArgs
    {
        public GridColumnInfoArgs(GridColumn column) { Column = column; Type = column == null ? GridColumnInfoType.Indicator : GridColumnInfoType.Column; }
        public GridColumn Column { get; }
        public GridColumnInfoType Type { get; set; }
        public string Caption { get; set; }
        public DrawElementInfoCollection InnerElements { get; } = new DrawElementInfoCollection();
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    /// <summary>A row indicator (row header) as drawn.</summary>
    public class IndicatorObjectInfoArgs : ObjectInfoArgs
    {
        public int RowHandle { get; set; }
        public bool IsRowIndicator { get; set; } = true;
        public string DisplayText { get; set; }
        public int ImageIndex { get; set; } = -1;
        public object ImageCollection { get; set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public enum GridHitTest { None, Row, RowCell, RowIndicator, Column, ColumnEdge, ColumnPanel, EmptyRow, VScrollBar, HScrollBar }

    /// <summary>What is at a point of the grid.</summary>
    public class GridHitInfo
    {
        public Point HitPoint { get; internal set; }
        public GridHitTest HitTest { get; internal set; }
        public int RowHandle { get; internal set; } = GridControl.InvalidRowHandle;
        public GridColumn Column { get; internal set; }
        public bool InRow => HitTest == GridHitTest.Row || HitTest == GridHitTest.RowCell || HitTest == GridHitTest.RowIndicator;
        public bool InRowCell => HitTest == GridHitTest.RowCell;
    }

    public class GridRowInfo
    {
        public int RowHandle { get; internal set; }
        public int VisibleIndex { get; internal set; }
        public Rectangle Bounds { get; internal set; }
    }

    /// <summary>The shown rows and column headers, read from the DataGridView.</summary>
    public class GridViewInfo
    {
        public GridViewInfo(GridView view) { View = view; }
        public GridView View { get; }
        public List<GridRowInfo> RowsInfo { get; } = new List<GridRowInfo>();
        public List<GridColumnInfoArgs> ColumnsInfo { get; } = new List<GridColumnInfoArgs>();
        public ScrollBarPresence VScrollBarPresence { get; internal set; }
        public ScrollBarPresence HScrollBarPresence { get; internal set; }
        public int ColumnRowHeight { get; internal set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle { None, CellFocus, RowFocus, RowFullFocus }
    public enum RowVisibleState { Hidden, Visible, Partially }

    public class GridOptionsView : ColumnViewOptionsView
    {
        /// <summary>
        /// ApplyOptions never reads ShowGroupPanel or ShowAutoFilterRow in this stub, so no group
        /// panel and no auto filter row ever appear, unlike DevExpress, where the group panel shows
        /// by default.
        /// </summary>
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
        public bool ShowColumnHeaders { get; set; } = true;
        public bool ColumnAutoWidth { get; set; } = true;
        public DefaultBoolean ShowHorizontalLines { get; set; }
        public DefaultBoolean ShowVerticalLines { get; set; }
        public bool ShowAutoFilterRow { get; set; }
        public bool EnableAppearanceEvenRow { get; set; }
        public bool EnableAppearanceOddRow { get; set; }
        internal event EventHandler Changed;
        internal void Apply() => Changed?.Invoke(this, EventArgs.Empty);
    }

    public class GridOptionsCustomization
    {
        public bool AllowColumnMoving { get; set; } = true;
        public bool AllowColumnResizing { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
        public bool AllowGroup { get; set; } = true;
        public bool AllowQuickHideColumns { get; set; } = true;
        public bool AllowSort { get; set; } = true;
    }

    public class GridOptionsMenu
    {
        public bool EnableColumnMenu { get; set; } = true;
        public bool EnableFooterMenu { get; set; } = true;
    }

    public class GridOptionsHint
    {
        public bool ShowCellHints { get; set; } = true;
    }

    public class GridViewAppearances
    {
        public AppearanceObject FocusedRow { get; } = new AppearanceObject();
        public AppearanceObject SelectedRow { get; } = new AppearanceObject();
        public AppearanceObject EvenRow { get; } = new AppearanceObject();
        public AppearanceObject OddRow { get; } = new AppearanceObject();
        public AppearanceObject Row { get; } = new AppearanceObject();
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
        public AppearanceObject Empty { get; } = new AppearanceObject();
    }

    public class RowCellStyleEventArgs : EventArgs
    {
        public RowCellStyleEventArgs(int rowHandle, GridColumn column, object cellValue, AppearanceObject appearance) { RowHandle = rowHandle; Column = column; CellValue = cellValue; Appearance = appearance; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object CellValue { get; }
        public AppearanceObject Appearance { get; }
    }
    public delegate void RowCellStyleEventHandler(object sender, RowCellStyleEventArgs e);

    public class RowStyleEventArgs : EventArgs
    {
        public RowStyleEventArgs(int rowHandle, AppearanceObject appearance) { RowHandle = rowHandle; Appearance = appearance; }
        public int RowHandle { get; }
        public AppearanceObject Appearance { get; }
    }
    public delegate void RowStyleEventHandler(object sender, RowStyleEventArgs e);

    public class CustomRowCellEditEventArgs : EventArgs
    {
        public CustomRowCellEditEventArgs(int rowHandle, GridColumn column, RepositoryItem item, object cellValue) { RowHandle = rowHandle; Column = column; RepositoryItem = item; CellValue = cellValue; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object CellValue { get; }
        public RepositoryItem RepositoryItem { get; set; }
    }
    public delegate void CustomRowCellEditEventHandler(object sender, CustomRowCellEditEventArgs e);

    public class RowCellClickEventArgs : MouseEventArgs
    {
        public RowCellClickEventArgs(MouseEventArgs e, int rowHandle, GridColumn column, object cellValue) : base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
        { RowHandle = rowHandle; Column = column; CellValue = cellValue; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object CellValue { get; }
        public bool Handled { get; set; }
    }
    public delegate void RowCellClickEventHandler(object sender, RowCellClickEventArgs e);

    public class ColumnHeaderCustomDrawEventArgs : CustomDrawEventArgs
    {
        internal ColumnHeaderCustomDrawEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance, Action defaultDraw, GridColumn column, GridColumnInfoArgs info)
            : base(cache, bounds, appearance, defaultDraw) { Column = column; Info = info; }
        public GridColumn Column { get; }
        public GridColumnInfoArgs Info { get; }
        public ObjectPainter Painter { get; } = new ObjectPainter();
    }
    public delegate void ColumnHeaderCustomDrawEventHandler(object sender, ColumnHeaderCustomDrawEventArgs e);

    public class RowIndicatorCustomDrawEventArgs : CustomDrawEventArgs
    {
        internal RowIndicatorCustomDrawEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance, Action defaultDraw, int rowHandle, IndicatorObjectInfoArgs info)
            : base(cache, bounds, appearance, defaultDraw) { RowHandle = rowHandle; Info = info; }
        public int RowHandle { get; }
        public IndicatorObjectInfoArgs Info { get; }
        public ObjectPainter Painter { get; } = new ObjectPainter();
    }
    public delegate void RowIndicatorCustomDrawEventHandler(object sender, RowIndicatorCustomDrawEventArgs e);

    /// <summary>The grid view: rows and columns with their options, appearances and events.</summary>
    public class GridView : ColumnView
    {
        private DrawFocusRectStyle focusRectStyle = DrawFocusRectStyle.CellFocus;

        public GridView() { OptionsView.Changed += (s, e) => ApplyOptions(); }
        public GridView(GridControl grid) : this() { GridControl = grid; }

        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
        public GridOptionsMenu OptionsMenu { get; } = new GridOptionsMenu();
        public GridOptionsHint OptionsHint { get; } = new GridOptionsHint();
        public GridViewAppearances Appearance { get; } = new GridViewAppearances();
        public ScrollVisibility HorzScrollVisibility { get; set; } = ScrollVisibility.Auto;
        public ScrollVisibility VertScrollVisibility { get; set; } = ScrollVisibility.Auto;
        public int ColumnPanelRowHeight { get; set; } = -1;
        public int RowHeight { get; set; } = -1;
        public int IndicatorWidth { get; set; } = -1;
        /// <summary>
        /// FocusRectStyle is only stored in this stub and nothing draws by it, whereas DevExpress
        /// draws the focus rectangle for the cell or the row according to this style.
        /// </summary>
        public DrawFocusRectStyle FocusRectStyle { get => focusRectStyle; set => focusRectStyle = value; }
        public IList<GridColumn> VisibleColumns => Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();

        public event RowCellStyleEventHandler RowCellStyle;
        public event RowStyleEventHandler RowStyle;
        public event CustomRowCellEditEventHandler CustomRowCellEdit;
        public event RowCellClickEventHandler RowCellClick;
        public event ColumnHeaderCustomDrawEventHandler CustomDrawColumnHeader;
        public event RowIndicatorCustomDrawEventHandler CustomDrawRowIndicator;
        public event ColumnEventHandler ColumnWidthChanged;
        public event EventHandler TopRowChanged;

        protected override bool AllowSort => OptionsCustomization.AllowSort;

        protected override void ApplyOptions()
        {
            base.ApplyOptions();
            var g = Grid;
            if (g == null) return;
            g.RowHeadersVisible = OptionsView.ShowIndicator;
            if (IndicatorWidth > 0) g.RowHeadersWidth = Math.Max(4, IndicatorWidth);
            g.ColumnHeadersVisible = OptionsView.ShowColumnHeaders;
            if (ColumnPanelRowHeight > 4) { g.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing; g.ColumnHeadersHeight = ColumnPanelRowHeight; }
            if (RowHeight > 4) g.RowTemplate.Height = RowHeight;
            g.AllowUserToOrderColumns = OptionsCustomization.AllowColumnMoving;
            g.AllowUserToResizeColumns = OptionsCustomization.AllowColumnResizing;
            g.AutoSizeColumnsMode = OptionsView.ColumnAutoWidth ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            bool horz = OptionsView.ShowHorizontalLines != DefaultBoolean.False, vert = OptionsView.ShowVerticalLines != DefaultBoolean.False;
            g.CellBorderStyle = horz && vert ? DataGridViewCellBorderStyle.Single
                : horz ? DataGridViewCellBorderStyle.SingleHorizontal
                : vert ? DataGridViewCellBorderStyle.SingleVertical : DataGridViewCellBorderStyle.None;
            g.ScrollBars = HorzScrollVisibility == ScrollVisibility.Never
                ? (VertScrollVisibility == ScrollVisibility.Never ? ScrollBars.None : ScrollBars.Vertical)
                : (VertScrollVisibility == ScrollVisibility.Never ? ScrollBars.Horizontal : ScrollBars.Both);
            // The selection mode is always set to full rows here, whatever other options say, so
            // cell-by-cell selection is never available in this stub.
            g.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            if (Appearance.SelectedRow.Options.UseBackColor) g.DefaultCellStyle.SelectionBackColor = Appearance.SelectedRow.BackColor;
            if (Appearance.SelectedRow.Options.UseForeColor) g.DefaultCellStyle.SelectionForeColor = Appearance.SelectedRow.ForeColor;
            if (OptionsView.EnableAppearanceOddRow && Appearance.OddRow.Options.UseBackColor) g.AlternatingRowsDefaultCellStyle.BackColor = Appearance.OddRow.BackColor;
        }

        protected override RepositoryItem GetCellEdit(int rowHandle, GridColumn column)
        {
            var item = base.GetCellEdit(rowHandle, column);
            if (CustomRowCellEdit == null) return item;
            var e = new CustomRowCellEditEventArgs(rowHandle, column, item, GetRowCellValue(rowHandle, column));
            CustomRowCellEdit(this, e);
            return e.RepositoryItem;
        }

        /// <summary>Colors a cell: the row's appearance from RowStyle, then the cell's from RowCellStyle.</summary>
        protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            base.OnCellFormatting(e);
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            var column = Grid.Columns[e.ColumnIndex].Tag as GridColumn;
            var appearance = new AppearanceObject();
            if (OptionsView.EnableAppearanceEvenRow && e.RowIndex % 2 == 0) appearance.Assign(Appearance.EvenRow);
            if (OptionsView.EnableAppearanceOddRow && e.RowIndex % 2 == 1) appearance.Assign(Appearance.OddRow);
            if (column != null && (column.AppearanceCell.Options.UseBackColor || column.AppearanceCell.Options.UseForeColor || column.AppearanceCell.Options.UseFont)) appearance.Assign(column.AppearanceCell);
            RowStyle?.Invoke(this, new RowStyleEventArgs(e.RowIndex, appearance));
            RowCellStyle?.Invoke(this, new RowCellStyleEventArgs(e.RowIndex, column, GetRowCellValue(e.RowIndex, column), appearance));
            if (appearance.Options.UseBackColor && !appearance.BackColor.IsEmpty) e.CellStyle.BackColor = appearance.BackColor;
            if (appearance.Options.UseForeColor && !appearance.ForeColor.IsEmpty) e.CellStyle.ForeColor = appearance.ForeColor;
            if (appearance.Options.UseFont) e.CellStyle.Font = appearance.Font;
        }

        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0) { base.OnCellPainting(e); return; }
            var cache = new GraphicsCache(e.Graphics);
            Action paint = () => e.Paint(e.ClipBounds, DataGridViewPaintParts.All);
            var appearance = new AppearanceObject();
            appearance.Assign(Appearance.HeaderPanel);
            if (e.RowIndex == -1 && CustomDrawColumnHeader != null)
            {
                var column = e.ColumnIndex >= 0 ? Grid.Columns[e.ColumnIndex].Tag as GridColumn : null;
                var info = new GridColumnInfoArgs(column) { Bounds = e.CellBounds, Cache = cache, Caption = column?.GetCaption(), DefaultPaint = paint };
                if (column != null && column.SortOrder != Data.ColumnSortOrder.None)
                    info.InnerElements.Add(new DrawElementInfo(new SortedShapeObjectPainter(), new ObjectInfoArgs { Bounds = new Rectangle(e.CellBounds.Right - 16, e.CellBounds.Top, 12, e.CellBounds.Height) }));
                var args = new ColumnHeaderCustomDrawEventArgs(cache, e.CellBounds, appearance, paint, column, info);
                CustomDrawColumnHeader(this, args);
                e.Handled = args.Handled;
            }
            else if (e.ColumnIndex == -1 && e.RowIndex >= 0 && CustomDrawRowIndicator != null)
            {
                var info = new IndicatorObjectInfoArgs { RowHandle = e.RowIndex, Bounds = e.CellBounds, Cache = cache, DefaultPaint = paint, IsRowIndicator = true,
                    ImageIndex = e.RowIndex == FocusedRowHandle ? 0 : -1, DisplayText = "" };
                var args = new RowIndicatorCustomDrawEventArgs(cache, e.CellBounds, appearance, paint, e.RowIndex, info);
                CustomDrawRowIndicator(this, args);
                e.Handled = args.Handled;
            }
        }

        protected override void OnColumnWidthChanged(GridColumn column) => ColumnWidthChanged?.Invoke(this, new ColumnEventArgs(column));

        /// <summary>A click on a data cell raises RowCellClick, with the point in the grid.</summary>
        protected override void OnCellMouseClick(DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || RowCellClick == null) return;
            var column = Grid.Columns[e.ColumnIndex].Tag as GridColumn;
            var cell = Grid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
            var args = new MouseEventArgs(e.Button, e.Clicks, cell.X + e.X, cell.Y + e.Y, e.Delta);
            RowCellClick(this, new RowCellClickEventArgs(args, e.RowIndex, column, GetRowCellValue(e.RowIndex, column)));
        }

        /// <summary>What is at a point of the grid control.</summary>
        public GridHitInfo CalcHitInfo(Point pt)
        {
            var result = new GridHitInfo { HitPoint = pt };
            var g = Grid;
            if (g == null) return result;
            var hit = g.HitTest(pt.X, pt.Y);
            switch (hit.Type)
            {
                case DataGridViewHitTestType.Cell:
                    // Row handles are plain DataGridView row indices in this stub, so there are no
                    // group rows or negative handles as DevExpress has, and a row's handle always
                    // equals its visible index.
                    result.HitTest = GridHitTest.RowCell; result.RowHandle = hit.RowIndex; result.Column = g.Columns[hit.ColumnIndex].Tag as GridColumn; break;
                case DataGridViewHitTestType.RowHeader:
                    result.HitTest = GridHitTest.RowIndicator; result.RowHandle = hit.RowIndex; break;
                case DataGridViewHitTestType.ColumnHeader:
                    result.HitTest = GridHitTest.Column; result.Column = g.Columns[hit.ColumnIndex].Tag as GridColumn; break;
                case DataGridViewHitTestType.TopLeftHeader:
                    result.HitTest = GridHitTest.ColumnPanel; break;
                case DataGridViewHitTestType.VerticalScrollBar:
                    result.HitTest = GridHitTest.VScrollBar; break;
                case DataGridViewHitTestType.HorizontalScrollBar:
                    result.HitTest = GridHitTest.HScrollBar; break;
                // This stub never reports Row or ColumnEdge, while DevExpress reports ColumnEdge
                // near a header's resize edge. Any point inside the control that matches no case
                // above, such as the space below the last row, comes back as EmptyRow.
                default:
                    result.HitTest = g.ClientRectangle.Contains(pt) ? GridHitTest.EmptyRow : GridHitTest.None; break;
            }
            return result;
        }

        public GridHitInfo CalcHitInfo(int x, int y) => CalcHitInfo(new Point(x, y));

        /// <summary>The rows and headers on screen now.</summary>
        public object GetViewInfo()
        {
            var info = new GridViewInfo(this);
            var g = Grid;
            if (g == null) return info;
            if (g.RowHeadersVisible)
                info.ColumnsInfo.Add(new GridColumnInfoArgs(null) { Type = GridColumnInfoType.Indicator, Bounds = new Rectangle(0, 0, g.RowHeadersWidth, g.ColumnHeadersHeight) });
            foreach (DataGridViewColumn gc in g.Columns)
            {
                if (!gc.Displayed) continue;
                var r = g.GetColumnDisplayRectangle(gc.Index, false);
                info.ColumnsInfo.Add(new GridColumnInfoArgs(gc.Tag as GridColumn) { Bounds = new Rectangle(r.X, 0, r.Width, g.ColumnHeadersHeight), Caption = gc.HeaderText });
            }
            int first = g.FirstDisplayedScrollingRowIndex, count = g.DisplayedRowCount(true);
            for (int i = Math.Max(0, first); first >= 0 && i < first + count && i < g.RowCount; i++)
                info.RowsInfo.Add(new GridRowInfo { RowHandle = i, VisibleIndex = i, Bounds = g.GetRowDisplayRectangle(i, false) });
            var vs = g.Controls.OfType<System.Windows.Forms.VScrollBar>().FirstOrDefault();
            var hs = g.Controls.OfType<System.Windows.Forms.HScrollBar>().FirstOrDefault();
            info.VScrollBarPresence = vs != null && vs.Visible ? ScrollBarPresence.Visible : ScrollBarPresence.Hidden;
            info.HScrollBarPresence = hs != null && hs.Visible ? ScrollBarPresence.Visible : ScrollBarPresence.Hidden;
            info.ColumnRowHeight = g.ColumnHeadersHeight;
            return info;
        }

        public int TopRowIndex
        {
            get => Grid == null || Grid.FirstDisplayedScrollingRowIndex < 0 ? 0 : Grid.FirstDisplayedScrollingRowIndex;
            set
            {
                if (Grid == null || Grid.RowCount == 0) return;
                try { Grid.FirstDisplayedScrollingRowIndex = Math.Max(0, Math.Min(Grid.RowCount - 1, value)); }
                catch (InvalidOperationException) { }
                // This stub raises TopRowChanged on every assignment, even when the top row stays
                // the same or the scroll attempt threw and was swallowed, whereas DevExpress
                // raises it only when the top row actually changes.
                TopRowChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void MakeRowVisible(int rowHandle) => MakeRowVisible(rowHandle, false);

        /// <summary>
        /// The invalidate argument is ignored in this stub, and the row is scrolled to the top
        /// rather than just brought into view. For example, making row 50 visible in a grid that
        /// shows rows 0 to 20 puts row 50 first on screen.
        /// </summary>
        public void MakeRowVisible(int rowHandle, bool invalidate)
        {
            if (Grid == null || !IsDataRow(rowHandle)) return;
            if (IsRowVisible(rowHandle) == RowVisibleState.Visible) return;
            TopRowIndex = rowHandle;
        }

        public RowVisibleState IsRowVisible(int rowHandle)
        {
            var g = Grid;
            if (g == null || !IsDataRow(rowHandle) || rowHandle >= g.RowCount || !g.Rows[rowHandle].Displayed) return RowVisibleState.Hidden;
            var r = g.GetRowDisplayRectangle(rowHandle, false);
            return r.Height >= g.Rows[rowHandle].Height ? RowVisibleState.Visible : RowVisibleState.Partially;
        }

        public void BestFitColumns()
        {
            BeginUpdate();
            foreach (var c in VisibleColumns) BestFitColumn(c);
            EndUpdate();
        }

        /// <summary>
        /// visibleRows is ignored in this stub, and every row (up to the first 1000) is measured,
        /// whereas in DevExpress true limits the fit to the rows on screen.
        /// </summary>
        public void BestFitColumns(bool visibleRows) => BestFitColumns();

        /// <summary>The width that shows the caption and the text of every row of a column.</summary>
        public int CalcColumnBestWidth(GridColumn column)
        {
            var font = Grid?.Font ?? Control.DefaultFont;
            int width = TextRenderer.MeasureText(column.GetCaption(), font).Width + 20;
            for (int h = 0; h < RowCount && h < 1000; h++)
                width = Math.Max(width, TextRenderer.MeasureText(GetRowCellDisplayText(h, column) ?? "", font).Width + 8);
            return width;
        }

        internal override void BestFitColumn(GridColumn column) => column.Width = CalcColumnBestWidth(column);

        /// <summary>Copies the selected rows as tab-separated text, with the captions first if the options ask for them.</summary>
        public void CopyToClipboard()
        {
            var columns = VisibleColumns;
            var sb = new StringBuilder();
            if (OptionsBehavior.CopyToClipboardWithColumnHeaders) sb.AppendLine(string.Join("\t", columns.Select(c => c.GetCaption())));
            foreach (var h in GetSelectedRows()) sb.AppendLine(string.Join("\t", columns.Select(c => GetRowCellDisplayText(h, c))));
            if (sb.Length > 0) Clipboard.SetText(sb.ToString());
        }

        /// <summary>
        /// This stub repaints the whole grid control rather than only the given column's header, as
        /// DevExpress does.
        /// </summary>
        public void InvalidateColumnHeader(GridColumn column) => Grid?.Invalidate();
        public void InvalidateRow(int rowHandle) => RefreshRow(rowHandle);
    }
}

