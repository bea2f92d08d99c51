/*
 * Contract for a grid of plot cells that is itself an IPlotCell, so it paints and takes mouse
 * input like any single cell. Cells are placed by row and column with per-row and per-column
 * LayoutOptions. The grid raises events for header drags, inversion clicks, mouse movement, clicks
 * and sticky selection, and it also exposes zoom, view state, axis shadows, axis titles and
 * screenshot rendering.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using TorleNex.GraphicsDX;
using JetBrains.Annotations;


namespace TorleNex.MatrixChart
{
    public interface IMultiPlot : IPlotCell
    {
        IEnumerable<EmbeddedCell> Cells { get; }

        void SetColumnOptions(int columnIndex, LayoutOptions options);

        void SetOptions(IList<LayoutOptions> rowOptions, IList<LayoutOptions> columnOptions);

        /// <summary>
        /// The nullable return lets a column or row index report no options.
        /// </summary>
        LayoutOptions? GetColumnOptions(int columnIndex);

        void SetRowOptions(int rowIndex, LayoutOptions options);

        LayoutOptions? GetRowOptions(int rowIndex);

        void SetCell(int row, int column, IPlotCell cell);

        /// <summary>
        /// GetCell, GetRow and GetColumn are annotated CanBeNull, so callers must handle a null
        /// result.
        /// </summary>
        [CanBeNull] IPlotCell GetCell(int row, int column);

        [CanBeNull] IList<IPlotCell> GetRow(int rowIndex);

        [CanBeNull] IList<IPlotCell> GetColumn(int columnIndex);

        bool AllowHeaderDrag { get; set; }

        event EventHandler<HeaderDragDropEventArgs> HeaderDragDrop;

        event EventHandler<HeaderInversionEventArgs> HeaderInversionClick;

        /// <summary>
        /// Supplies every cell as a two-dimensional array together with the row and column option
        /// lists in one call.
        /// </summary>
        void SetCells(IPlotCell[,] cells, IList<LayoutOptions> rowOptions, IList<LayoutOptions> columnOptions);

        /// <summary>
        /// Sets axis shadow values.<br/>
        /// First list/array parameter are indexed by rows.<br/>
        /// Second list/array parameter are indexed by columns.<br/>
        /// Null value, empty list or empty list item means "no shadows value specified"!<br/>
        /// Shadow values are plotted as small blips next to real values on axes.<br/>
        /// Useful for statistical values on markets, when the ranges are not the same.
        /// </summary>
        void SetAxisShadows(
            IList<IList<double>> newXAxisShadows = null,
            IList<IList<double>> newYAxisShadows = null);

        bool ShowAxisShadows { get; set; }

        void Clear();

        /// <summary>
        /// Zoom is a double-valued scale that can be set directly or through ZoomToFit.
        /// </summary>
        double Zoom { get; set; }

        void ZoomToFit();

        /// <summary>
        /// PixUnderMouse and CellUnderMouse report the pointer and the cell beneath it, and
        /// CellUnderMouseChanged signals a change of that cell.
        /// </summary>
        Point PixUnderMouse { get; }

        EmbeddedCell CellUnderMouse { get; }

        event EventHandler<CellMouseMoveEventArgs> CellMouseMove;

        event EventHandler<PlotCellEventArgs> CellUnderMouseChanged;

        bool SpinnerVisible { get; set; }

        RenderHighlightHandler RenderHighlightHandler { get; set; }

        RenderCellOverlayHandler RenderCellOverlayHandler { get; set; }

        /// <summary>
        /// ClickToStick, CellStickySelected and StickySelectedCell work together for a cell that
        /// stays selected after a click.
        /// </summary>
        bool ClickToStick { get; set; }

        bool ShowInversionIcons { get; set; }

        event EventHandler<CellStickySelectedEventArgs> CellStickySelected;

        EmbeddedCell StickySelectedCell { get; }

        string OverlayLabelText { get; set; }

        event EventHandler<CellMouseClickEventArgs> CellMouseClick;

        event EventHandler<CellMouseClickEventArgs> CellDoubleClick;

        void Refresh();

        void RepaintCells();

        /// <summary>
        /// Screenshots render either into a caller's GraphicsDX rectangle or into a new Bitmap of
        /// the given size.
        /// </summary>
        void RenderScreenshot(GraphicsDX.GraphicsDX g, Rectangle screenRect);

        Bitmap RenderScreenshotToBitmap(int width, int height);

        /// <summary>
        /// Annotated CanBeNull, so the plot can exist without a host control.
        /// </summary>
        [CanBeNull] Control AttachedControl { get; }

        Color DisabledColor { get; set; }

        bool GrayOut { get; set; }

        /// <summary>
        /// GetViewState and SetViewState let a caller capture the view and restore it later.
        /// </summary>
        IMultiPlotViewState GetViewState();

        void SetViewState(IMultiPlotViewState state);

        double WidthNormalization { get; set; }

        string XAxisTitle { get; }

        string YAxisTitle { get; }

        /// <summary>
        /// The axis titles are read-only properties that SetAxisTitles changes together.
        /// </summary>
        void SetAxisTitles(string xAxisTitle, string yAxisTitle);
    }
}
