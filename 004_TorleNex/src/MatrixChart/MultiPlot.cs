/*
 * Lays out a grid of IPlotCell instances on a host control and drives it: row and column headers,
 * borders, hover and sticky highlights, axis shadow bars, panning, animated zoom, header dragging
 * and inversion clicks. Two VirtualAxis objects each hold a virtual pixel line (FullScale,
 * scrolled by Offset). DoLayout scales them by the zoom and Spread gives each header a virtual
 * span; Paint then walks the visible spans and paints each cell in its rectangle. Brushes and pens
 * live in a FixedAssets cache that is rebuilt when a color setter marks assetsDirty. Attach wires
 * up the host events and the animator, and SuspendRefresh defers refreshes while nested state
 * changes run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Qualara;
using Qualara.Collections;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using Qualara.GUI.Animation;
using Qualara.Statistics.Clustering;
using Qualara.Threading;
using JetBrains.Annotations;
using TorleNex.GraphicsDX;
using Point = System.Drawing.Point;

namespace TorleNex.MatrixChart
{
    /// <summary>
    /// The IPlotCell members are inert here: painting goes through Paint, and RepaintBitmapAsync
    /// returns null instead of a task. IEquatable&lt;IAnimatable&gt; compares by reference only, so
    /// the animator treats each MultiPlot as a distinct target.
    /// </summary>
    public class MultiPlot : IMultiPlot, IPlotCell, IDisposable, IAnimatable, IEquatable<IAnimatable>
    {
        /// <summary>
        /// Shared static font. The constructor builds separate regular and bold copies from it, so
        /// when CellHeaderFont disposes the instance fonts this static one is left intact.
        /// </summary>
        public static readonly Font DEFAULT_HEADER_FONT = new Font("Consolas", 10);
        /// <summary>
        /// Tick interval handed to the TimerAnimator created in Attach. ANIMATION_PERIOD_MILLIS is
        /// the total length of a zoom animation, so a default zoom covers about 200 / 25 = 8 ticks.
        /// </summary>
        public const int ANIMATION_INTERVAL_MILLIS = 25;
        public const int ANIMATION_PERIOD_MILLIS = 200;
        public const int FAST_ANIMATION_PERIOD_MILLIS = 100;

        /// <summary>
        /// Despite its name, -1 serves as the "none" index throughout: for header hit tests, the
        /// inversion icon under the mouse, the drag index and the empty visible-header range.
        /// </summary>
        private const int NO_ICON = -1;
        
        /// <summary>
        /// Outer list indexed by row, inner lists by column. Rows may be null or shorter than the
        /// longest row, and every reader in this class checks for that.
        /// </summary>
        private readonly IList<IList<PlotCellInfo>> rows; // in row-first enumeration
        /// <summary>
        /// One list of model values per column header, or null when there are none.
        /// RenderAxisShadows turns each list into a per-pixel histogram drawn next to that header.
        /// </summary>
        private IList<IList<double>> xAxisShadows;
        private IList<IList<double>> yAxisShadows;
        
        /// <summary>
        /// Gap in pixels between neighbouring cells. It is also the thickness of the border lines
        /// that Paint fills into those gaps, and Spread reserves count + 1 of these gaps on each
        /// axis.
        /// </summary>
        private int cellPadding;
        private int rightMargin;
        private int leftMargin;
        /// <summary>
        /// Left and top margins are the header strip thickness plus ShadowMargin.
        /// MeasureCellHeaders and the ShowAxisShadows setter recompute them.
        /// </summary>
        private int bottomMargin;
        private int topMargin;
        private Control parentControl;
        private IAnyScrollBar hScrollBar;
        private IAnyScrollBar vScrollBar;
        private IAnyScrollBar zoomBar;
        private IAnyScrollBar normBar;
        /// <summary>
        /// xAxis carries the columns and yAxis the rows. Both start with a 100-pixel virtual scale
        /// until the first ScreenRect assignment resizes them.
        /// </summary>
        private readonly VirtualAxis xAxis;
        private readonly VirtualAxis yAxis;
        /// <summary>
        /// Largest measured header text plus FONT_MARGIN on each side. Size.Empty is the "measure
        /// again" marker: the next Paint calls MeasureCellHeaders and re-runs the layout.
        /// </summary>
        private Size headerFontSize;
        private Size axisTitleFontSize;
        /// <summary>
        /// Set by the color setters. Paint rebuilds fixedAssets on its next call instead of
        /// reacting at once, so a color change is seen only after something repaints.
        /// </summary>
        private bool assetsDirty;
        private FixedAssets fixedAssets;
        /// <summary>
        /// Point.Empty (0,0) doubles as "no location" for these three fields. A press exactly at
        /// the control's top-left pixel is therefore treated as no press by MouseMove, MouseUp and
        /// GetShiftZoomRectangle.
        /// </summary>
        private Point mouseDownLocation;
        private Point mouseDragLocation;
        private Point mouseOverLocation;
        /// <summary>
        /// Cell currently hovered. Its Row and Column drive the hover outline and the header
        /// highlight in Paint, and its Cell is handed to click and move events.
        /// </summary>
        private EmbeddedCell cellUnderMouse;
        /// <summary>
        /// Header index whose inversion icon is under the mouse, or NO_ICON. RenderHeader draws
        /// that icon highlighted. At most one of the two fields is set at a time.
        /// </summary>
        private int rowInvIconUnderMouse;
        private int colInvIconUnderMouse;
        /// <summary>
        /// Nesting depth of live SuspendRefreshTracker instances. While it is above zero, Refresh
        /// and UpdateBars return without doing anything, and DoLayout skips both.
        /// </summary>
        private int suspendRefreshCount;
        private IAnimator animator;
        /// <summary>
        /// View state pinned by SetViewState. DoLayout restores it before each layout, so size or
        /// content changes keep the pinned view. Any user pan, zoom, drag or scroll bar change sets
        /// it back to null.
        /// </summary>
        private AnimationState stateOverride;
        /// <summary>
        /// Kept so that RenderPlots can still pass a GraphicsDX to the cells when the host is not a
        /// GraphicsDXControl.
        /// </summary>
        private GraphicsDX.GraphicsDX lastGraphics;
        /// <summary>
        /// Runs RefreshPlots REFRESH_DELAY_MILLIS after cell_Updated calls Run, so that a host
        /// Update follows the invalidations queued by cell updates.
        /// </summary>
        private readonly DelayTimer refreshTimer;
        private const int RENDER_DELAY_MILLIS = 100;
        private const int REFRESH_DELAY_MILLIS = 50;

        private bool _verticalLabelsFaceRight;
        /// <summary>
        /// Blend factor in [0, 1] used by Spread. At 0 each header keeps its own weight, and at 1
        /// every header gets the mean weight, which makes all spans equal.
        /// </summary>
        private double _widthNormalization;
        /// <summary>
        /// Recomputed on each Paint from the header font and brush. MouseDown uses it to refuse
        /// header drags and inversion clicks when headers are not drawn.
        /// </summary>
        private bool canRenderHeaders;
        /// <summary>
        /// Per-pixel counters reused by RenderAxisShadows. MAX_BAR_HEIGHT is passed to each one and
        /// matches the 5-pixel ShadowMargin reserved beside the headers for the bars.
        /// </summary>
        private readonly ByteCounter xBars;
        private readonly ByteCounter yBars;
        private const int MAX_BAR_HEIGHT = 5;
        private Rectangle _screenRect;
        private bool _showAxisShadows;
        private Color _borderColor;
        private Font _axisTitleFont;
        private Font _cellHeaderFontSticky;
        private Font _cellHeaderFont;
        private Color _cellHeaderColor;
        private Color _cellHeaderBackColor;
        private Color _cellHeaderBackDragColor;
        private Color _cellHighlightColor;
        private Color _cellStickyHighlightColor;
        private Font _overlayLabelFont;
        /// <summary>
        /// Cached size of the overlay label. It is reset to Empty when the text or font changes and
        /// measured again lazily in Paint.
        /// </summary>
        private Size overlayLabelSize;
        private string _overlayLabelText;
        private Color _overlayLabelColor;
        private Color _axisShadowColor;
        private bool _clickToStick;

        /// <summary>
        /// TaskScheduler.FromCurrentSynchronizationContext throws when the calling thread has no
        /// SynchronizationContext, so the instance has to be constructed on a UI thread.
        /// </summary>
        public MultiPlot()
        {
            assetsDirty = true;
            rows = new List<IList<PlotCellInfo>>();
            xAxisShadows = null;
            yAxisShadows = null;
            cellPadding = 1;
            leftMargin = 0;
            rightMargin = 0;
            topMargin = 0;
            bottomMargin = 0;
            _showAxisShadows = false;
            // Zoom 1 means the virtual scale equals the screen size, which shows the whole grid.
            // Nothing lets the zoom go lower, since SetZoom and AnimateZoom clamp it to 1.
            _zoom = 1;
            _borderColor = Color.Empty;
            parentControl = null;
            hScrollBar = null;
            vScrollBar = null;
            headerFontSize = Size.Empty;
            axisTitleFontSize = Size.Empty;
            // Separate Font instances, which the CellHeaderFont setter and Dispose can dispose
            // without touching DEFAULT_HEADER_FONT.
            _cellHeaderFont = new Font(DEFAULT_HEADER_FONT, FontStyle.Regular);
            _cellHeaderFontSticky = new Font(DEFAULT_HEADER_FONT, FontStyle.Bold);
            _axisTitleFont = new Font("Consolas", 12, FontStyle.Bold);
            CellHeaderColor = Color.DimGray;
            CellHeaderBackColor = Color.FromArgb(128, Color.LightGray);
            CellHeaderBackDragColor = Color.FromArgb(160, Color.LightGray);
            CellHighlightColor = Color.Orange;
            CellStickyHighlightColor = Color.FromArgb(64, Color.Yellow);
            OverlayLabelColor = Color.FromArgb(64, Color.Gray);
            _overlayLabelFont = new Font("Verdana", 32, FontStyle.Bold);
            AxisShadowColor = Color.FromArgb(192, Color.Red);
            overlayLabelSize = Size.Empty;
            mouseDownLocation = Point.Empty;
            mouseDragLocation = Point.Empty;
            mouseOverLocation = Point.Empty;
            suspendRefreshCount = 0;
            _widthNormalization = 0.1;
            AllowHeaderDrag = false;
            _grayOut = false;
            DisabledColor = Color.FromArgb(64, Color.DarkGray);
            _verticalLabelsFaceRight = true;
            doubleClick = false;
            stateOverride = null;
            lastGraphics = null;
            _showInversionIcons = false;
            rowInvIconUnderMouse = colInvIconUnderMouse = NO_ICON;
            xAxis = new VirtualAxis(100);
            yAxis = new VirtualAxis(100);
            // Sized from the initial 100-pixel scale only. RenderAxisShadows calls ClearAndResize
            // with each header's length before counting.
            xBars = new ByteCounter((int) xAxis.FullScale, MAX_BAR_HEIGHT);
            yBars = new ByteCounter((int) yAxis.FullScale, MAX_BAR_HEIGHT);
            StickySelectedCell = EmbeddedCell.EMPTY;
            cellUnderMouse = EmbeddedCell.EMPTY;
            // RefreshPlots goes through UIThread, so the timer callback may run on any thread.
            refreshTimer = new DelayTimer(RefreshPlots, REFRESH_DELAY_MILLIS)
            {
                RunImmediatelyWhenIdle = true
            };
            UiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
        }

        #region IPlotCell members

        public Control AttachedControl => parentControl;
            
        /// <summary>
        /// The IPlotCell contract asks for these flags. This class reports true and ignores
        /// assignments because it never renders itself to a bitmap.
        /// </summary>
        public bool RenderInBackground
        {
            get { return true; }
            set { }
        }

        public bool FallbackToDirectRendering
        {
            get { return true; }
            set { }
        }

        public Task RepaintBitmapAsync(GraphicsDX.GraphicsDX parentGraphics, Rectangle newScreenRect) { return null; }

        public void ClearBitmap() {}

        #endregion

        #region Updated Event
        
        public event EventHandler Updated;
        
        #endregion

        #region BitmapCleared Event
        
        public event EventHandler BitmapCleared;
        
        #endregion

        public TaskScheduler UiTaskScheduler { get; set; }

        #region VerticalLabelsFaceRight Property

        /// <summary>
        /// The setter only refreshes and does not re-lay out, because the flag changes just the
        /// rotation that GetVerticalStringOptions returns and leaves header sizes as they are.
        /// </summary>
        public bool VerticalLabelsFaceRight
        {
            get { return _verticalLabelsFaceRight; }
            set
            {
                if (_verticalLabelsFaceRight == value) return;
                _verticalLabelsFaceRight = value;
                Refresh();
            }
        }

        #endregion

        #region WidthNormalization Property

        public double WidthNormalization
        {
            get { return _widthNormalization; }
            set
            {
                if (Equals(_widthNormalization, value)) return;
                // Clamped to [0, 1] before it reaches Spread. For example, 1.4 is stored as 1 and
                // -0.2 as 0.
                _widthNormalization = Math.Max(0, Math.Min(1, value));
                DoLayout(refresh: true, autoResize: true);
                // Mirrors the value onto the normalization bar as a percentage, e.g. 0.25 becomes
                // 25 when Maximum is 100. Events are suspended so that normBar_ValueChanged does
                // not feed the value back into this setter.
                if (normBar != null)
                {
                    using (normBar.SuspendEvents())
                        normBar.Value = _widthNormalization*normBar.Maximum;
                }
            }
        }

        #endregion

        #region AttachedControl Property

        /// <summary>
        /// Turns the -1 sentinel into a zero margin and passes any other value through.
        /// </summary>
        private int ToDefaultMargin(int value)
        {
            return value == -1 ? 0 : value;
        }

        public SpinnerDX Spinner { get; set; }

        /// <summary>
        /// Attaches once. Calling again with the same host does nothing, and a different host
        /// throws. Assigning ScreenRect here runs the first real layout. The animator that
        /// AnimateZoom relies on is created here, so zooming needs Attach to have run.
        /// </summary>
        public void Attach([NotNull] Control host, bool createSpinner = false)
        {
            if (parentControl != null)
            {
                if (ReferenceEquals(parentControl, host))
                    return;
                throw new ArgumentException("MultiPlot is already attached to " + parentControl);
            }

            parentControl = host;
            var renderParent = parentControl as GraphicsDXControl;
            // Only a GraphicsDXControl host gets the render delegate. Any other host has to call
            // Paint itself.
            if (renderParent != null)
                renderParent.Render = parentControl_Render;

            ScreenRect = host.Bounds;

            host.SizeChanged += host_SizeChanged;

            host.MouseDown += host_MouseDown;
            host.MouseUp += host_MouseUp;
            host.MouseDoubleClick += host_MouseDoubleClick;
            host.MouseMove += host_MouseMove;
            host.MouseLeave += host_MouseLeave;
            host.MouseWheel += host_MouseWheel;

            animator = new TimerAnimator(parentControl)
            {
                TimerIntervalMillis = ANIMATION_INTERVAL_MILLIS
            };

            // A spinner is created only when asked for, when none is set yet, and when the host
            // can render GraphicsDX.
            if (createSpinner && Spinner == null && renderParent != null)
            {
                Spinner = new SpinnerDX(renderParent);
                GuiUtils.ConfigureLargeSpinner(Spinner);
            }
        }

        /// <summary>
        /// Paints the grid over the host's whole bounds, then the spinner, so the spinner stays on
        /// top.
        /// </summary>
        private void parentControl_Render(object sender, GraphicsDX.GraphicsDX g)
        {
            Paint(g, parentControl.Bounds, false);
            Spinner?.Render(g);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Header strip rectangle, inset one pixel from the control edge, with a thickness of the
        /// header font height plus one. Example: start 40, length 59, vertical, header height 14
        /// gives (1, 40, 15, 59).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Rectangle GetHeaderRect(int start, int length, bool isVertical)
        {
            return isVertical
                ? new Rectangle(1, start, headerFontSize.Height + 1, length)
                : new Rectangle(start, 1, length, headerFontSize.Height + 1);
        }

        /// <summary>
        /// Turns a header's virtual span into screen coordinates by subtracting the axis offset.
        /// Example: span offset 250, length 80, axis offset 200 gives header1 50 and header2 129,
        /// so the rectangle is 79 wide. A negative or out-of-range index gives Rectangle.Empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Rectangle GetHeaderRect(int headerIndex, bool isVertical)
        {
            if (headerIndex < 0)
                return Rectangle.Empty;

            CellPosition pos;
            int header1;
            int header2;

            if (!isVertical)
            {
                if (headerIndex >= xAxis.HeaderCoords.Length)
                    return Rectangle.Empty;

                pos = xAxis.HeaderCoords[headerIndex];
                header1 = (int) (pos.Offset - xAxis.Offset);
                header2 = (int) (header1 + pos.Length - 1);
                return GetHeaderRect(header1, header2 - header1, false);
            }

            if (headerIndex >= yAxis.HeaderCoords.Length)
                return Rectangle.Empty;

            pos = yAxis.HeaderCoords[headerIndex];
            header1 = (int)(pos.Offset - yAxis.Offset);
            header2 = (int) (header1 + pos.Length - 1);
            return GetHeaderRect(header1, header2 - header1, true);
        }

        /// <summary>
        /// The left strip is tested first, so the top-left corner counts as a row header. A point
        /// outside both strips, or in a padding gap where GetHeaderIndex gives NO_ICON, returns
        /// EMPTY.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private HeaderHitTestResult HeaderHitTest(Point mouseLocation)
        {
            VirtualAxis axis = null;
            var isVertical = false;
            var workingCoord = NO_ICON;

            if (mouseLocation.X >= 0 && mouseLocation.X <= leftMargin + cellPadding)
            {
                axis = yAxis;
                workingCoord = mouseLocation.Y;
                isVertical = true;
            }
            else if (mouseLocation.X >= 0 && mouseLocation.Y <= topMargin + cellPadding)
            {
                axis = xAxis;
                workingCoord = mouseLocation.X;
                isVertical = false;
            }

            if (axis != null)
            {
                // GetHeaderIndex searches only the headers visible at the last Paint, so hit tests
                // work only after a Paint.
                var headerIndex = axis.GetHeaderIndex(workingCoord);
                if (headerIndex != NO_ICON)
                {
                    var headerRect = GetHeaderRect(headerIndex, isVertical);
                    Rectangle invIconRect;
                    if (ShowInversionIcons)
                    {
                        invIconRect = GetInversionIconRect(headerRect, isVertical);
                        // The icon test compares only the coordinate along the header, because the
                        // perpendicular coordinate is already known to lie inside the header
                        // strip.
                        if (isVertical)
                        {
                            // hit icon?
                            if (workingCoord <invIconRect.Top || workingCoord > invIconRect.Bottom) 
                                // miss icon
                                invIconRect = Rectangle.Empty;
                        }
                        else
                        {
                            // hit icon?
                            if (workingCoord < invIconRect.Left || workingCoord > invIconRect.Right)
                                // miss icon
                                invIconRect = Rectangle.Empty;
                        }
                    }
                    else
                        invIconRect = Rectangle.Empty;

                    return new HeaderHitTestResult(headerRect, invIconRect, axis, isVertical, headerIndex);
                }
            }

            return HeaderHitTestResult.EMPTY;
        }

        #endregion

        #region Render Methods

        public void Paint([NotNull] GraphicsDX.GraphicsDX g, Rectangle screenRect, bool forceOffScreen)
        { Paint(g, screenRect, forceOffScreen, false); }

        /// <summary>
        /// Renders in this order: axis titles, header backgrounds, visible rows with their headers,
        /// borders and cells, then shadows, overlay label, hover and sticky frames, highlight
        /// handler, shift-zoom rectangle, dragged header and gray-out. Frames and overlays come
        /// after all cells so that neighbouring cells cannot paint over them.
        /// </summary>
        public void Paint([NotNull] GraphicsDX.GraphicsDX g, Rectangle screenRect, bool forceOffScreen, bool renderAxisTitles)
        {
            lastGraphics = g;

            var disposeAssets = false;
            // This is checked before the cache rebuild below. When the cached set belonged to
            // another GraphicsDX, or none existed yet, this call draws with a temporary set that
            // is disposed at the end, and the rebuilt cache serves later calls.
            var normalFixedAssets = ReferenceEquals(fixedAssets?.Graphics, g);

            // IsEmpty means the cached ZoomBrush was not created, so the whole set is built again.
            if (assetsDirty || fixedAssets == null || fixedAssets.IsEmpty)
            {
                fixedAssets?.Dispose();
                fixedAssets = new FixedAssets(g, this);
                assetsDirty = false;
            }

            FixedAssets assets;

            if (!normalFixedAssets)
            {
                assets = new FixedAssets(g, this);
                disposeAssets = true;
            }
            else
                assets = fixedAssets;

            // Header text is measured lazily here because measuring needs a GraphicsDX. The
            // follow-up layout runs suspended, so it recomputes spans without calling back into
            // Refresh or UpdateBars in the middle of a paint.
            if (_cellHeaderFont != null && headerFontSize.IsEmpty)
            {
                MeasureCellHeaders(g);
                using (SuspendRefresh())
                    DoLayout(refresh: true, autoResize: true);
            }

            if (_axisTitleFont != null && axisTitleFontSize.IsEmpty)
                MeasureTitle(g);

            // Titles are drawn outside screenRect, above it and to its left. RenderScreenshot
            // reserves that space by shrinking the rectangle and translating the graphics.
            if ((_axisTitleFont != null) & renderAxisTitles)
            {
                if (!string.IsNullOrEmpty(XAxisTitle))
                {
                    var size = g.MeasureString(XAxisTitle, _axisTitleFont);
                    g.DrawString(
                        XAxisTitle, 
                        _axisTitleFont, 
                        assets.CellHeaderBrush,
                        screenRect.Left + (screenRect.Width - size.Width)/2,
                        screenRect.Top - size.Height - 1);
                }
                if (!string.IsNullOrEmpty(YAxisTitle))
                {
                    var size = g.MeasureString(YAxisTitle, _axisTitleFont);
                    // The vertical title is rotated, so its measured height sets the left offset
                    // and its width is used to centre it along the height.
                    var opts = GetVerticalStringOptions();
                    g.DrawString(
                        YAxisTitle,
                        _axisTitleFont,
                        assets.CellHeaderBrush,
                        screenRect.Left - size.Height - 1,
                        screenRect.Top + (screenRect.Height - size.Width)/2,
                        opts);
                }
                
            }

            // Fills are drawn without antialiasing so that the one-pixel borders stay sharp.
            // RenderHeader turns antialiasing on only around text.
            g.Antialiasing = false;
            canRenderHeaders = _cellHeaderFont != null && assets.CellHeaderBrush != null;
            if (canRenderHeaders && assets.CellHeaderBackBrush != null)
            {
                g.FillRectangle(assets.CellHeaderBackBrush, 0, 0, screenRect.Width, topMargin);
                g.FillRectangle(assets.CellHeaderBackBrush, 0, 0, leftMargin, screenRect.Height);
            }

            // When no header lies within the rectangle on either axis, Paint returns here and
            // nothing below is drawn, including the overlay label and the gray-out.
            if (!xAxis.FindCellIndexes(screenRect.Left, screenRect.Right)) return;
            if (!yAxis.FindCellIndexes(screenRect.Top, screenRect.Bottom)) return;

            var overlayRect = Rectangle.Empty;
            var borderRect = Rectangle.Empty;
            // The header highlight stops ShadowMargin pixels short so that it does not cover the
            // shadow bars drawn in that band.
            var shadowMargin = ShadowMargin;

            for (int r = yAxis.ScreenHeaderIndexes.Left; r <= yAxis.ScreenHeaderIndexes.Right; r++)
            {
                var yHeaderCoords = yAxis.HeaderCoords;
                var yHeaderPos = yHeaderCoords[r];
                // Screen top and inclusive bottom of row r. Example: span offset 500, length 120,
                // axis offset 450 gives hdr_top 50 and hdr_bot 169.
                int hdr_top = (int) (yHeaderPos.Offset - yAxis.Offset);
                int hdr_bot = (int) (hdr_top + yHeaderPos.Length - 1);

                RenderHeaderOverlay(g, assets,
                    StickySelectedCell.Row, cellUnderMouse.Row,
                    r, 
                    new RectangleF(0, hdr_top, leftMargin + cellPadding - shadowMargin, yHeaderPos.Length));

                if (assets.BorderBrush != null)
                {
                    // A line of cellPadding thickness is filled in the gap above each visible row.
                    // The closing line below is added only when the grid's last row is the one
                    // being drawn.
                    g.FillRectangle(assets.BorderBrush, 0, hdr_top - cellPadding, screenRect.Width, cellPadding);
                    if (r == yHeaderCoords.Length - 1)
                        g.FillRectangle(assets.BorderBrush, 0, hdr_bot + cellPadding, screenRect.Width, cellPadding);
                }

                // Rows can outnumber the row options, and a row without options gets no header
                // text.
                if (canRenderHeaders && r < yAxis.LayoutOptions.Count)
                {
                    RenderHeader(g, 
                        GetHeaderRect(hdr_top, hdr_bot - hdr_top, true),
                        yAxis.LayoutOptions[r],
                        StickySelectedCell.Row == r,
                        assets,
                        true,
                        rowInvIconUnderMouse == r ? InversionIconMode.Highlighted : InversionIconMode.Normal);
                }

                IList<PlotCellInfo> row = rows[r];
                // Column headers are drawn only while the first visible row is processed, so each
                // column's header is drawn once per Paint.
                bool renderRowHeader = r == yAxis.ScreenHeaderIndexes.Left;

                for (int c = xAxis.ScreenHeaderIndexes.Left; c <= xAxis.ScreenHeaderIndexes.Right; c++)
                {
                    var xHeaderPos = xAxis.HeaderCoords[c];

                    int hdr_left = (int) (xHeaderPos.Offset - xAxis.Offset);
                    int hdr_right = (int) (hdr_left + xHeaderPos.Length - 1);

                    if (renderRowHeader)
                        RenderHeaderOverlay(g, assets,
                            StickySelectedCell.Column, cellUnderMouse.Column,
                            c, 
                            new RectangleF(hdr_left, 0, xHeaderPos.Length, topMargin + cellPadding - shadowMargin));

                    if (assets.BorderBrush != null)
                    {
                        g.FillRectangle(assets.BorderBrush, hdr_left - cellPadding, 0, cellPadding, screenRect.Height);
                        if (c == xAxis.ScreenHeaderIndexes.Length - 1)
                            g.FillRectangle(assets.BorderBrush, hdr_right + cellPadding, 0, cellPadding, screenRect.Height);
                    }

                    if (canRenderHeaders && renderRowHeader)
                    {
                        RenderHeader(g, 
                            GetHeaderRect(hdr_left, hdr_right - hdr_left, false), 
                            xAxis.LayoutOptions[c],
                            StickySelectedCell.Column == c,
                            assets,
                            false,
                            colInvIconUnderMouse == c ? InversionIconMode.Highlighted : InversionIconMode.Normal);
                    }

                    // Rows may be shorter than the column count from layout. A null row, or a
                    // column past the end of a short row, skips its cells.
                    PlotCellInfo cInfo = row == null || c >= row.Count ? null : row[c];
                    if (cInfo == null)
                        continue;

                    // FromLTRB with inclusive ends yields a width of Length - 1. The remaining
                    // pixel and cellPadding together form the gap to the next cell.
                    var rect = Rectangle.FromLTRB(hdr_left, hdr_top, hdr_right, hdr_bot);
                    // The hover frame is skipped in off-screen renders so that screenshots show no
                    // mouse state. Only the rectangle is recorded here, and it is drawn after all
                    // cells.
                    if (!forceOffScreen && 
                        assets.CellHighlightPen != null && 
                        cellUnderMouse.Row == r && 
                        cellUnderMouse.Column == c)
                    {
                        overlayRect = Rectangle.FromLTRB(
                            rect.Left - cellPadding, 
                            rect.Top - cellPadding, 
                            rect.Right + cellPadding, 
                            rect.Bottom + cellPadding);
                    }

                    // The rectangle is stored before painting, because cell_Updated and
                    // RenderPlots invalidate the host using the cell's last ScreenRect.
                    cInfo.Cell.ScreenRect = rect;
                    cInfo.Cell.Paint(g, rect, forceOffScreen);

                    // The sticky frame is recorded the same way and drawn after the loop, together
                    // with its translucent overlay.
                    if (assets.BorderStickyPen != null && 
                        StickySelectedCell.Row == r && 
                        StickySelectedCell.Column == c)
                    {
                        borderRect = Rectangle.FromLTRB(
                            rect.Left - cellPadding,
                            rect.Top - cellPadding,
                            rect.Right + cellPadding,
                            rect.Bottom + cellPadding);
                    }

                    // Called after each non-null cell has painted, with the column first and the
                    // row second in EmbeddedCell, so callers can decorate single cells.
                    RenderCellOverlayHandler?.Invoke(g, new EmbeddedCell(c, r, cInfo.Cell), forceOffScreen);
                }
            }

            if (_showAxisShadows)
            {
                RenderAxisShadows(g, assets, assets.XAxisShadows, xAxis, xAxisShadows, xBars, screenRect.Width, false);
                RenderAxisShadows(g, assets, assets.YAxisShadows, yAxis, yAxisShadows, yBars, screenRect.Height, true);
            }

            // Centred on the ScreenRect property, not the screenRect argument, using integer
            // division. Example: width 800 and label width 300 give x = 250.
            if (!string.IsNullOrEmpty(_overlayLabelText) && assets.OverlayLabelBrush != null)
            {
                if (overlayLabelSize.IsEmpty)
                    overlayLabelSize = Size.Round(g.MeasureString(_overlayLabelText, _overlayLabelFont));
                
                g.DrawString(
                    _overlayLabelText, 
                    _overlayLabelFont, 
                    assets.OverlayLabelBrush,
                    // ReSharper disable PossibleLossOfFraction
                    (ScreenRect.Width - overlayLabelSize.Width)/2, 
                    (ScreenRect.Height - overlayLabelSize.Height)/2);
                    // ReSharper restore PossibleLossOfFraction
            }

            if (!overlayRect.IsEmpty)
                g.DrawRectangle(assets.CellHighlightPen, overlayRect);
            
            if (!borderRect.IsEmpty)
            {
                g.DrawRectangle(assets.BorderStickyPen, borderRect);
                if (assets.StickyOverlayBrush != null)
                    g.FillRectangle(assets.StickyOverlayBrush, borderRect);
            }

            RenderHighlightHandler?.Invoke(g, screenRect, forceOffScreen);

            // Non-empty only while both the press point and the shift-drag point are set, i.e.
            // during a shift-drag zoom selection.
            var shiftRect = GetShiftZoomRectangle();
            if (!shiftRect.IsEmpty)
                g.RenderShiftSelectionRectangle(shiftRect, assets.ZoomBrush);

            // The dragged header is drawn as a ghost at headerDragRect, which MouseMove moves
            // along with the pointer. InversionIconMode.None keeps the icon off the ghost.
            if (AllowHeaderDrag && headerDragType != HeaderDragType.NONE && !headerDragRect.IsEmpty)
            {
                var isVertical = false;
                LayoutOptions? layOpts = null;
                switch (headerDragType)
                {
                    case HeaderDragType.COLUMN:
                        layOpts = xAxis.GetLayoutOptions(headerDragIndex);
                        isVertical = false;
                        break;
                    case HeaderDragType.ROW:
                        layOpts = yAxis.GetLayoutOptions(headerDragIndex);
                        isVertical = true;
                        break;
                }

                g.FillRectangle(assets.CellHeaderBackDragBrush, headerDragRect);
                if (layOpts.HasValue)
                    RenderHeader(g, Rectangle.Truncate(headerDragRect), layOpts.Value, false, assets, isVertical, InversionIconMode.None);
            }

            // Off-screen renders skip the gray-out, so screenshots show the grid as enabled.
            if (!forceOffScreen && _grayOut)
                g.FillRectangle(assets.GrayOutBrush, screenRect);

            if (disposeAssets)
                assets.Dispose();
        }

        /// <summary>
        /// Turns each header's model values into a histogram of bars in the shadow band: each pixel
        /// along the header counts how many values map onto it. The rectangles are prepared once
        /// and reused while the axis Offset and FullScale match the stored ones.
        /// </summary>
        private void RenderAxisShadows(
            GraphicsDX.GraphicsDX g, 
            FixedAssets assets, 
            AxisShadows assetShadows,
            VirtualAxis axis, 
            IList<IList<double>> dots, 
            ByteCounter bars, 
            int screenLength, 
            bool isVertical)
        {
            if (dots == null || dots.Count == 0)
                return;

            if (assetShadows.PreparedRects == null ||
                !Equals(assetShadows.Offset, axis.Offset) || 
                !Equals(assetShadows.FullScale, axis.FullScale))
            {
                assetShadows.PreparedRects?.Dispose();
                var shadows = new List<Rectangle>();

                var visibleIndexes = axis.ScreenHeaderIndexes;
                for (int i = visibleIndexes.Left; i <= visibleIndexes.Right; i++)
                {
                    // There are no shadow values for headers beyond the end of the list.
                    if (i >= dots.Count) break; // out of bounds

                    var slice = dots[i];
                    if (slice == null || slice.Count == 0)
                        continue;

                    PlotCell2D pc;
                    int coordOffset, maxLength;
                    const int spacing = 0;

                    if (isVertical)
                    {
                        // Row shadows use the first PlotCell2D in the row to convert Y values, so
                        // every cell in that row is assumed to share its Y mapping.
                        if (i >= rows.Count) break; // out of bounds
                        
                        var row = rows[i];
                        if (row == null || row.Count == 0)
                            continue;

                        pc = row.Select(c => new {c, pc = c?.Cell as PlotCell2D})
                                .Where(a => a.pc != null)
                                .Select(a => a.pc)
                                .FirstOrDefault();

                        if (pc == null)
                            continue;

                        var rowHeader = GetHeaderRect(i, isVertical);
                        coordOffset = rowHeader.Top;
                        maxLength = rowHeader.Height;
                        int x = rowHeader.Right - spacing - 1;

                        // One counter per pixel of the header's length. The bucket index is the
                        // screen pixel minus the header start.
                        bars.ClearAndResize(maxLength);

                        foreach (double dotModelValue in slice)
                        {
                            // Example: header top 50, height 80. Three values mapping to screen y
                            // 73 each increment bucket 23, which yields a bar 3 pixels wide at y
                            // 73 that grows right from the header's right edge into the shadow
                            // band.
                            int hdr_offset = pc.ModelToScreenY(dotModelValue, coordOffset, maxLength);
                            bars.Increment(hdr_offset - coordOffset);
                        }

                        for (int hdr_offset = 0; hdr_offset < bars.Length; hdr_offset++)
                        {
                            var hdr_height = bars.Buffer[hdr_offset];
                            if (hdr_height == 0) continue;

                            shadows.Add(new Rectangle(x, hdr_offset + coordOffset, hdr_height, 1));
                        }
                    }
                    else
                    {
                        pc = null;
                        // Column shadows use the bottom-most row that has a PlotCell2D in this
                        // column, scanning upward from the last row.
                        for (int r = rows.Count - 1; r >= 0; r--)
                        {
                            var row = rows[r];
                            if (row == null || i >= row.Count)
                                continue;

                            pc = row[i]?.Cell as PlotCell2D;
                            if (pc != null)
                                break;
                        }

                        if (pc == null)
                            continue;

                        var colHeader = GetHeaderRect(i, isVertical);
                        coordOffset = colHeader.Left;
                        maxLength = colHeader.Width;
                        int y = colHeader.Bottom - spacing - 1;

                        bars.ClearAndResize(maxLength);

                        foreach (double dotModelValue in slice)
                        {
                            // Same counting as for rows. Here a bar is one pixel wide and
                            // hdr_height pixels tall, growing down from the header's bottom edge.
                            int hdr_offset = pc.ModelToScreenX(dotModelValue, coordOffset, maxLength);
                            bars.Increment(hdr_offset - coordOffset);
                        }

                        for (int hdr_offset = 0; hdr_offset < bars.Length; hdr_offset++)
                        {
                            var hdr_height = bars.Buffer[hdr_offset];
                            if (hdr_height == 0) continue;

                            shadows.Add(new Rectangle(hdr_offset + coordOffset, y, 1, hdr_height));
                        }
                    }
                    
                }

                // The cache key is stored before the empty case returns. With no bars,
                // PreparedRects stays null, so the next Paint rebuilds again and FillRectangles is
                // not reached.
                assetShadows.Offset = axis.Offset;
                assetShadows.FullScale = axis.FullScale;
                if (shadows.Count == 0)
                {
                    assetShadows.PreparedRects = null;
                    return;
                }

                // The rectangles are converted into a GraphicsDX batch once, and later paints only
                // fill the prepared set.
                assetShadows.PreparedRects = g.PrepareRectangles(shadows.ToArray());
            }

            g.FillRectangles(assets.AxisShadowBrush, assetShadows.PreparedRects);
        }

        /// <summary>
        /// Fills a header's strip with the sticky overlay when it matches the sticky index, and
        /// with the hover highlight when it matches the hovered index. When both match, the fills
        /// stack.
        /// </summary>
        private void RenderHeaderOverlay(
            GraphicsDX.GraphicsDX g, 
            FixedAssets assets,
            int stickyIndex, 
            int mouseIndex, 
            int headerIndex, 
            RectangleF headerRect)
        {
            if (assets.StickyOverlayBrush != null &&
                !StickySelectedCell.IsEmpty &&
                headerIndex == stickyIndex)
            {
                g.FillRectangle(assets.StickyOverlayBrush, headerRect);
            }

            if (!canRenderHeaders || assets.CellHighlightBrush == null || headerIndex != mouseIndex) return;
            g.FillRectangle(assets.CellHighlightBrush, headerRect);
        }

        /// <summary>
        /// Draws a header's name clipped to its rectangle, followed by the optional inversion icon.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RenderHeader(
            GraphicsDX.GraphicsDX g, 
            Rectangle clipRect, 
            LayoutOptions layout,
            bool sticky,
            FixedAssets assets, 
            bool isVertical, 
            InversionIconMode inversionIconMode)
        {
            var s = layout.Name;
            if (!string.IsNullOrEmpty(s))
            {
                using (g.TemporarilyClipTo(clipRect))
                {
                    g.Antialiasing = true;
                    var f = sticky ? _cellHeaderFontSticky : _cellHeaderFont;
                    if (isVertical)
                    {
                        var x = clipRect.X;
                        // The text starts at least headerFontSize.Height + 1 pixels in, which
                        // keeps it clear of the perpendicular header strip that has the same
                        // thickness. A vertical header at y 5 with a 15-pixel strip therefore
                        // starts its text at 16.
                        var y = Math.Max(headerFontSize.Height, clipRect.Y) + 1;
                        var opts = GetVerticalStringOptions();
                        g.DrawString(s, f, assets.CellHeaderBrush, x, y, opts);
                    }
                    else
                    {
                        var x = Math.Max(headerFontSize.Height, clipRect.X) + 1;
                        var y = 1;
                        g.DrawString(s, f, assets.CellHeaderBrush, x, y);
                    }
                    g.Antialiasing = false;
                }
            }

            if (_showInversionIcons && inversionIconMode != InversionIconMode.None)
            {
                var iconRect = GetInversionIconRect(clipRect, isVertical);
                if (!iconRect.IsEmpty)
                    g.RenderInversionIcon(iconRect.Left, iconRect.Top, !isVertical, layout.Inverted, 
                        inversionIconMode == InversionIconMode.Highlighted);
            }
        }

        /// <summary>
        /// Facing right rotates the text by 270 degrees and otherwise by 90. The alignments swap
        /// with the rotation so that the text hugs the same edge of its strip.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private GraphicsDX.GraphicsDX.StringRenderOptions GetVerticalStringOptions()
        {
            if (_verticalLabelsFaceRight)
                return new GraphicsDX.GraphicsDX.StringRenderOptions
                {
                    VerticalAlignment = StringAlignment.Near,
                    HorizontalAlignment = StringAlignment.Far,
                    RotationDegree = 270
                };

            return new GraphicsDX.GraphicsDX.StringRenderOptions
            {
                VerticalAlignment = StringAlignment.Far,
                HorizontalAlignment = StringAlignment.Near,
                RotationDegree = 90
            };
        }

        /// <summary>
        /// The icon is 9 by 9 pixels and sits at the top right of a column header or the bottom
        /// left of a row header. A header shorter than 9 pixels along that edge gets no icon, e.g.
        /// width 8 returns Rectangle.Empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Rectangle GetInversionIconRect(Rectangle headerRect, bool isVertical)
        {
            if (!isVertical)
            {
                // right top
                if (headerRect.Width < 9)
                    return Rectangle.Empty;
                return new Rectangle(headerRect.Right - 9, headerRect.Top, 9, 9);
            }

            // left bottom
            if (headerRect.Height < 9)
                return Rectangle.Empty;
            return new Rectangle(headerRect.Left, headerRect.Bottom - 9, 9, 9);
        }

        /// <summary>
        ///     Render report page to out-of-screen without updating the scrollbars
        /// </summary>
        public void RenderScreenshot(GraphicsDX.GraphicsDX g, Rectangle screenRect)
        {
            RenderScreenshot(g, screenRect, false);
        }

        /// <summary>
        ///     Render report page to out-of-screen without updating the scrollbars
        /// </summary>
        public void RenderScreenshot(GraphicsDX.GraphicsDX g, Rectangle screenRect, bool renderAxisTitles)
        {
            using (SuspendRefresh())
            {
                var prevScreenRect = ScreenRect;
                var prevState = GetAnimationState();
                _zoom = 1;

                var hasHorizontalAxisTitle = renderAxisTitles && !string.IsNullOrEmpty(XAxisTitle); 
                var hasVerticalAxisTitle = renderAxisTitles && !string.IsNullOrEmpty(YAxisTitle);
                // Measured by Paint through MeasureTitle, so it is 0 until the first Paint. A zero
                // value shrinks the rectangle by nothing.
                int titleSize = axisTitleFontSize.Height;
                var prevState1 = stateOverride;

                try
                {
                    // Cleared so that the temporary ScreenRect layout resizes freely rather than
                    // snapping back to a pinned view.
                    stateOverride = null;
                    if ((hasHorizontalAxisTitle | hasVerticalAxisTitle) && screenRect.Width > titleSize && screenRect.Height > titleSize)
                    {
                        // Space for the titles is reserved on the top and left, and the origin
                        // shifts by the same amount, so titles drawn at negative coordinates land
                        // inside the image.
                        ScreenRect = new Rectangle(screenRect.Left, screenRect.Top, screenRect.Width - titleSize, screenRect.Height - titleSize);
                        g.TranslateTransform(titleSize, titleSize);
                    }
                    else
                        ScreenRect = screenRect;
                    
                    Paint(g, ScreenRect, true, hasHorizontalAxisTitle | hasVerticalAxisTitle);
                }
                finally
                {
                    // The pinned state is restored first, then the screen rectangle, whose layout
                    // honours that state, then the saved offsets and zoom.
                    stateOverride = prevState1;
                    ScreenRect = prevScreenRect;
                    SetAnimationState(prevState);
                }
            }

            // Scroll bars and the host are brought up to date on the UI thread once suspension has
            // ended, because the layouts above ran without them.
            parentControl?.UIThread(() =>
            {
                UpdateBars();
                Refresh();
            });
        }

        /// <summary>
        /// Off-screen bitmap render. The host's background color is used when attached, and the
        /// result is converted to a GDI bitmap before the GraphicsDX is disposed.
        /// </summary>
        public Bitmap RenderScreenshotToBitmap(int width, int height)
        {
            using (var bmpGraph = BitmapGraphicsDXGDI.ForPlatform(width, height))
            {
                if (parentControl != null)
                    bmpGraph.BgColor = parentControl.BackColor;

                bmpGraph.BeginDraw(false);
                RenderScreenshot(bmpGraph, new Rectangle(0, 0, bmpGraph.Width, bmpGraph.Height));
                bmpGraph.EndDraw();
                return BitmapGraphicsDXGDI.GdiBitmapOf(bmpGraph);
            }
        }

        #endregion

        #region Attach Methods

        /// <summary>
        /// Zoom range is 1 to 21 with a step of 0.2. A bar can be attached only once, and the
        /// second call throws.
        /// </summary>
        public void AttachZoomBar([NotNull] IAnyScrollBar newZoomBar)
        {
            if (zoomBar != null)
                throw new ArgumentException("The MultiPlot's zoom bar is already attached to " + zoomBar.ParentControl);
            zoomBar = newZoomBar;
            zoomBar.Minimum = 1d;
            zoomBar.Maximum = 21d;
            zoomBar.SmallChange = 0.2d;
            zoomBar.LargeChange = 2d;
            zoomBar.Value = _zoom;
            zoomBar.ValueChanged += zoomBar_ValueChanged;
        }

        /// <summary>
        /// Represents WidthNormalization as a percentage from 0 to 100, e.g. 0.1 shows as 10.
        /// </summary>
        public void AttachNormBar([NotNull] IAnyScrollBar newNormBar)
        {
            if (normBar != null)
                throw new ArgumentException("The MultiPlot's normalization bar is already attached to " + normBar.ParentControl);
            normBar = newNormBar;
            normBar.Minimum = 0d;
            normBar.Maximum = 100d;
            normBar.SmallChange = 1d;
            normBar.LargeChange = 10d;
            normBar.Value = _widthNormalization*normBar.Maximum;
            normBar.ValueChanged += normBar_ValueChanged;
        }

        /// <summary>
        /// A null bar leaves that direction without a bar, and each direction accepts one bar only.
        /// </summary>
        public void AttachScrollBars([CanBeNull] IAnyScrollBar newHScrollBar, IAnyScrollBar newVScrollBar)
        {
            AttachScrollBar(ref hScrollBar, newHScrollBar, xAxis, hScrollBar_ValueChanged);
            AttachScrollBar(ref vScrollBar, newVScrollBar, yAxis, vScrollBar_ValueChanged);
        }

        #region Event Handlers

        /// <summary>
        /// The offset is written directly and only a Refresh follows. Spans are virtual, so
        /// scrolling needs no new Spread. Clearing stateOverride stops the next layout from
        /// snapping back.
        /// </summary>
        private void hScrollBar_ValueChanged(object sender, EventArgs e)
        {
            stateOverride = null;
            xAxis.Offset = (long) hScrollBar.Value;
            Refresh();
        }

        private void vScrollBar_ValueChanged(object sender, EventArgs e)
        {
            stateOverride = null;
            yAxis.Offset = (long) vScrollBar.Value;
            Refresh();
        }

        /// <summary>
        /// Works on a field through ref, so both scroll bars share the checks. Maximum, LargeChange
        /// and Value come from UpdateScrollBar before the handler is hooked, which keeps that first
        /// assignment from firing it.
        /// </summary>
        private void AttachScrollBar(ref IAnyScrollBar scrollBar, IAnyScrollBar newScrollBar, VirtualAxis axis,
            EventHandler valueChanged)
        {
            if (newScrollBar == null)
                return;

            if (scrollBar != null)
                throw new ArgumentException("The MultiPlot's zoom bar is already attached to " + scrollBar.ParentControl);
            scrollBar = newScrollBar;
            scrollBar.Minimum = 0d;
            scrollBar.SmallChange = 1d;
            UpdateScrollBar(scrollBar, axis);
            scrollBar.ValueChanged += valueChanged;
        }

        private void zoomBar_ValueChanged(object sender, EventArgs e)
        {
            stateOverride = null;
            Zoom = zoomBar.Value;
        }

        /// <summary>
        /// Converts the bar's value back to a fraction, e.g. 40 / 100 gives 0.4.
        /// </summary>
        private void normBar_ValueChanged(object sender, EventArgs e)
        {
            stateOverride = null;
            WidthNormalization = normBar.Value/normBar.Maximum;
        }

        /// <summary>
        /// Following host resizes keeps ScreenRect equal to the control bounds, and the setter
        /// re-runs the layout.
        /// </summary>
        private void host_SizeChanged(object sender, EventArgs e)
        {
            var st = sender as Control;

            if (st != null)
            {
                ScreenRect = st.Bounds;
                stateOverride = null;
            }
        }

        #endregion

        #endregion

        #region LogicalMap Properties

        public Rectangle ScreenRect
        {
            get { return _screenRect; }
            set
            {
                // Identical rectangles are ignored, so repeated SizeChanged events with the same
                // bounds cost nothing.
                if (Equals(_screenRect, value)) return;
                _screenRect = value;
                DoLayout(refresh: true, autoResize: true);
            }
        }

        /// <summary>
        /// Flattens the grid into a list of non-null cells with their column and row, skipping null
        /// rows. A new list is built on every read.
        /// </summary>
        public IEnumerable<EmbeddedCell> Cells
        {
            get
            {
                if (rows == null) return null;

                var l = new List<EmbeddedCell>();
                for (int r = 0; r < rows.Count; r++)
                {
                    var row = rows[r];
                    if (row == null)
                        continue;

                    for (int c = 0; c < row.Count; c++)
                    {
                        var col = row[c];
                        if (col.Cell == null)
                            continue;

                        l.Add(new EmbeddedCell(c, r, col.Cell));
                    }
                }

                return l;
            }
        }

        public void SetColumnOptions(int columnIndex, LayoutOptions options)
        {
            xAxis.SetLayoutOptions(columnIndex, options);

            // Resetting the measured header size makes the next Paint re-measure the text, since
            // the new name may be longer.
            headerFontSize = Size.Empty;
            DoLayout(refresh: true, autoResize: true);
        }

        public LayoutOptions? GetColumnOptions(int columnIndex) => xAxis.GetLayoutOptions(columnIndex);

        public void SetRowOptions(int rowIndex, LayoutOptions options)
        {
            yAxis.SetLayoutOptions(rowIndex, options);

            headerFontSize = Size.Empty;
            DoLayout(refresh: true, autoResize: true);
        }

        public LayoutOptions? GetRowOptions(int rowIndex) => yAxis.GetLayoutOptions(rowIndex);

        /// <summary>
        /// Replaces all row and column options, then pushes each header's Inverted flag into the
        /// invertible cells where a row and a column option meet. It stops at the shorter of the
        /// option lists and the grid.
        /// </summary>
        public void SetOptions(IList<LayoutOptions> newRowOptions, IList<LayoutOptions> newColumnOptions)
        {
            yAxis.SetLayoutOptions(newRowOptions);
            xAxis.SetLayoutOptions(newColumnOptions);
            
            for (int r = 0; r < yAxis.LayoutOptions.Count; r++)
            {
                var rowOptions = yAxis.LayoutOptions[r];
                if (r >= rows.Count) break; // nothing to do
                
                var row = rows[r];
                if (row == null)
                    continue;

                for (int c = 0; c < xAxis.LayoutOptions.Count; c++)
                {
                    if (c >= row.Count) break; // nothing to do
                    
                    var colOptions = xAxis.LayoutOptions[c];
                    if (row[c]?.Cell is IInvertiblePlotCell cell)
                        cell.SetInverted(colOptions.Inverted, rowOptions.Inverted);
                }
            }

            headerFontSize = Size.Empty;
            DoLayout(refresh: true, autoResize: true);
        }

        /// <summary>
        /// Grows the grid to reach the given position as needed. Event subscriptions move from the
        /// old cell to the new one, and the new cell shares this plot's UiTaskScheduler.
        /// </summary>
        public void SetCell(int row, int column, IPlotCell cell)
        {
            rows.GrowToIndex(row);
            var r = rows[row];
            r.GrowToIndex(column);
            var prevCell = r[column]?.Cell;
            if (!ReferenceEquals(prevCell, cell))
            {
                if (prevCell != null)
                    prevCell.Updated -= cell_Updated;
                r[column] = new PlotCellInfo(cell);
                if (cell != null)
                {
                    cell.Updated += cell_Updated;
                    cell.UiTaskScheduler = UiTaskScheduler;
                }

            }

            // A full layout runs only when the position lies beyond the current spans. Replacing
            // an existing cell keeps the layout as it is.
            if (row >= yAxis.HeaderCoords.Length || column >= xAxis.HeaderCoords.Length)
                DoLayout(refresh: true, autoResize: true);
        }

        /// <summary>
        /// Runs on the cell's thread. The cell's last rectangle is invalidated on the UI thread,
        /// and the delay timer then drives RefreshPlots, which calls Update.
        /// </summary>
        private void cell_Updated(object sender, EventArgs e)
        {
            var cell = sender as IPlotCell;
            if (cell == null) return;

            parentControl?.UIThread(() => {
                parentControl.Invalidate(cell.ScreenRect);
            });

            refreshTimer?.Run();
        }

        /// <summary>
        /// Replaces the whole grid and its options. Both option lists are read by index for every
        /// row and column of the array, so they need at least as many entries as the array's
        /// dimensions; otherwise the list indexer throws.
        /// </summary>
        public void SetCells(IPlotCell[,] cells, IList<LayoutOptions> newRowOptions, IList<LayoutOptions> newColumnOptions)
        {
            var stickySelectedCellTemp = StickySelectedCell;
            var newStickySelectedCell = EmbeddedCell.EMPTY;

            mouseDownLocation = Point.Empty;

            // Old cells are detached before the grid is cleared, so a cell that is dropped no
            // longer triggers repaints here.
            foreach (var row in rows)
            {
                if (row == null)
                    continue;

                foreach (var col in row)
                {
                    if (col.Cell != null)
                        col.Cell.Updated -= cell_Updated;
                }
            }

            yAxis.SetLayoutOptions(newRowOptions);
            xAxis.SetLayoutOptions(newColumnOptions);
            rows.Clear();

            if (cells != null)
            {
                int rowCount = cells.GetLength(0);
                int colCount = cells.GetLength(1);

                for (int r = 0; r < rowCount; r++)
                {
                    var rowOptions = yAxis.LayoutOptions[r];
                    var cellRow = new List<PlotCellInfo>(colCount);
                    rows.Add(cellRow);

                    for (int c = 0; c < colCount; c++)
                    {
                        var colOptions = xAxis.LayoutOptions[c];
                        var cell = cells[r, c];

                        // The sticky selection follows the same cell instance to its new position.
                        // When that instance is gone, the selection becomes empty.
                        if (Equals(cell, stickySelectedCellTemp.Cell))
                            newStickySelectedCell = new EmbeddedCell(c, r, cell);

                        cellRow.Add(new PlotCellInfo(cell));

                        if (cell == null)
                            continue;

                        // Removing before adding prevents a second subscription when the same
                        // instance appears more than once in the array.
                        cell.Updated -= cell_Updated;
                        cell.Updated += cell_Updated;
                        cell.UiTaskScheduler = UiTaskScheduler;

                        (cell as IInvertiblePlotCell)?.SetInverted(colOptions.Inverted, rowOptions.Inverted);
                    }
                }
            }

            headerFontSize = Size.Empty;
            DoLayout(refresh: true, autoResize: true);
            // Hover is reset first. CellStickySelected fires only when the selection actually
            // changed, comparing the old value with the recomputed one.
            SetCellUnderMouse(EmbeddedCell.EMPTY, Point.Empty);
            StickySelectedCell = newStickySelectedCell;

            if (!Equals(stickySelectedCellTemp, newStickySelectedCell))
                CellStickySelected?.Invoke(this, new CellStickySelectedEventArgs(stickySelectedCellTemp, newStickySelectedCell));
        }

        /// <summary>
        /// Replaces the shadow data and drops the prepared rectangles, so the next Paint rebuilds
        /// the bars. It does not refresh by itself.
        /// </summary>
        public void SetAxisShadows(IList<IList<double>> newXAxisShadows = null, IList<IList<double>> newYAxisShadows = null)
        {
            if (fixedAssets != null)
            {
                fixedAssets.XAxisShadows.Dispose();
                fixedAssets.XAxisShadows.PreparedRects = null;
                fixedAssets.YAxisShadows.Dispose();
                fixedAssets.YAxisShadows.PreparedRects = null;
            }
            xAxisShadows = newXAxisShadows;
            yAxisShadows = newYAxisShadows;
        }

        public bool ShowAxisShadows
        {
            get { return _showAxisShadows; }
            set
            {
                if (_showAxisShadows == value) return;
                _showAxisShadows = value;
                // Margins are adjusted at once for the 5-pixel shadow band. Clearing
                // headerFontSize also makes the next Paint recompute them through
                // MeasureCellHeaders.
                if (_showAxisShadows)
                {
                    topMargin = headerFontSize.Height + 5;
                    leftMargin = headerFontSize.Height + 5;
                }
                else
                {
                    topMargin = headerFontSize.Height;
                    leftMargin = headerFontSize.Height;
                }
                headerFontSize = Size.Empty;
                DoLayout(refresh: true, autoResize: true);
            }
        }

        /// <summary>
        /// An empty 0 by 0 grid with null options detaches every cell, clears the sticky selection
        /// and removes the shadows.
        /// </summary>
        public void Clear()
        {
            SetAxisShadows();
            SetCells(new IPlotCell[0, 0], null, null);
        }

        public IPlotCell GetCell(int rowIndex, int columnIndex)
        {
            if (rowIndex < 0 || rowIndex >= rows.Count) return null;
            var row = rows[rowIndex];
            if (columnIndex < 0 || columnIndex >= row.Count) return null;
            return row[columnIndex].Cell;
        }

        public IList<IPlotCell> GetRow(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= rows.Count) return null;
            var row = rows[rowIndex];
            if (row == null)
                return null;
            return row.Select(c => c.Cell).ToList();
        }

        /// <summary>
        /// Returns one entry per row, with null for rows that are null or too short. When no row
        /// reaches the column it returns null. Example: row lengths 3, 1, 3 and column 2 give
        /// [cell, null, cell].
        /// </summary>
        public IList<IPlotCell> GetColumn(int columnIndex)
        {
            if (columnIndex < 0) return null;
            bool nonEmptyReturn = false;

            var list = new List<IPlotCell>(rows.Count);
            foreach (var row in rows)
            {
                if (row == null || columnIndex >= row.Count)
                    list.Add(null);
                else
                {
                    list.Add(row[columnIndex].Cell);
                    nonEmptyReturn = true;
                }
            }

            return nonEmptyReturn ? list : null;
        }

        #endregion

        #region IMultiPlot Members

        public bool AllowHeaderDrag { get; set; }

        public event EventHandler<HeaderDragDropEventArgs> HeaderDragDrop;
        public event EventHandler<HeaderInversionEventArgs> HeaderInversionClick;

        /// <summary>
        /// Like the other color setters, this only marks the assets dirty. Paint draws borders and
        /// the sticky frame only when the brush or pen built from this color is non-null.
        /// </summary>
        public Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                if (Equals(_borderColor, value)) return;
                _borderColor = value;
                assetsDirty = true;
            }
        }

        /// <summary>
        /// Clearing the cached size makes the next Paint measure the title font again.
        /// </summary>
        public Font AxistTitleFont
        {
            get { return _axisTitleFont;}
            set
            {
                _axisTitleFont = value;
                axisTitleFontSize = Size.Empty;
            }
        }

        /// <summary>
        /// The previous regular and bold fonts are disposed here, so a Font passed in earlier must
        /// not be reused by the caller. Setting null stops header text and measuring altogether.
        /// </summary>
        public Font CellHeaderFont
        {
            get { return _cellHeaderFont; }
            set
            {
                if (Equals(_cellHeaderFont, value)) return;
                _cellHeaderFont?.Dispose();
                _cellHeaderFontSticky?.Dispose();
                _cellHeaderFont = value;
                _cellHeaderFontSticky = value == null ? null : new Font(_cellHeaderFont, FontStyle.Bold);
                headerFontSize = Size.Empty;
                Refresh();
            }
        }

        public Color CellHeaderColor
        {
            get { return _cellHeaderColor; }
            set
            {
                if (Equals(_cellHeaderColor, value)) return;
                _cellHeaderColor = value;
                assetsDirty = true;
            }
        }

        public Color CellHeaderBackColor
        {
            get { return _cellHeaderBackColor; }
            set
            {
                if (Equals(_cellHeaderBackColor, value)) return;
                _cellHeaderBackColor = value;
                assetsDirty = true;
            }
        }

        public Color CellHeaderBackDragColor
        {
            get { return _cellHeaderBackDragColor; }
            set
            {
                if (Equals(_cellHeaderBackDragColor, value)) return;
                _cellHeaderBackDragColor = value;
                assetsDirty = true;
            }
        }

        public Color CellHighlightColor
        {
            get { return _cellHighlightColor; }
            set
            {
                if (Equals(_cellHighlightColor, value)) return;
                _cellHighlightColor = value;
                assetsDirty = true;
            }
        }

        public Color CellStickyHighlightColor
        {
            get { return _cellStickyHighlightColor; }
            set
            {
                if (Equals(_cellStickyHighlightColor, value)) return;
                _cellStickyHighlightColor = value;
                assetsDirty = true;
            }
        }

        /// <summary>
        /// The label size is only reset here and measured again at the next Paint, which this
        /// setter does not request.
        /// </summary>
        public string OverlayLabelText
        {
            get { return _overlayLabelText;}
            set
            {
                if (Equals(_overlayLabelText, value)) return;
                _overlayLabelText = value;
                overlayLabelSize = Size.Empty;
            }
        }

        public Font OverlayLabelFont
        {
            get { return _overlayLabelFont;}
            set
            {
                if (Equals(_overlayLabelFont, value)) return;
                _overlayLabelFont = value;
                overlayLabelSize = Size.Empty;
            }
        }

        public Color OverlayLabelColor
        {
            get { return _overlayLabelColor;}
            set
            {
                if (Equals(_overlayLabelColor, value)) return;
                _overlayLabelColor = value;
                assetsDirty = true;
            }
        }

        public Color AxisShadowColor
        {
            get { return _axisShadowColor; }
            set
            {
                if (Equals(_axisShadowColor, value)) return;
                _axisShadowColor = value;
                assetsDirty = true;
            }
        }

        /// <summary>
        /// Toggling the mode clears any sticky selection without raising CellStickySelected.
        /// </summary>
        public bool ClickToStick
        {
            get { return _clickToStick; }
            set
            {
                if (_clickToStick == value)
                    return;

                _clickToStick = value;

                StickySelectedCell = EmbeddedCell.EMPTY;
                Refresh();
            }
        }

        public event EventHandler<CellStickySelectedEventArgs> CellStickySelected;

        public EmbeddedCell StickySelectedCell { get; private set; }

        public event EventHandler<CellMouseClickEventArgs> CellMouseClick;
        public event EventHandler<CellMouseClickEventArgs> CellDoubleClick;

        #region Layout&Redraw

        #region DoLayout

        /// <summary>
        /// Restores a pinned state first; a pinned zoom of 0 is replaced by 1 and the axes are
        /// resized. It then scales both axes to screen size times zoom around the given centre, and
        /// spreads the columns over the longest row and the rows over the row count.
        /// </summary>
        private void DoLayout(int centerX = 0, int centerY = 0, bool refresh = true, bool autoResize = true)
        {
            if (stateOverride != null)
            {
                RestoreAnimationState(stateOverride);
                // A stored zoom of 0 is treated as "fit": zoom goes back to 1 and the axes are
                // resized. Any other pinned zoom keeps the pinned offsets by skipping the resize.
                if (_zoom == 0)
                {
                    _zoom = 1;
                    autoResize = true;
                }
                else
                    autoResize = false;
            }

            if (autoResize)
            {
                // Example: width 800 at zoom 2 gives an x full scale of 1600, with ResizeAround
                // keeping the pixel at centerX fixed.
                xAxis.ResizeAround(centerX, (long)(ScreenRect.Width * _zoom), ScreenRect.Width);
                yAxis.ResizeAround(centerY, (long)(ScreenRect.Height * _zoom), ScreenRect.Height);
            }

            int rowMax = rows.Where(l => l != null).Select(l => l.Count).MaxOrDefault(0);
            xAxis.Spread(rowMax, leftMargin, rightMargin, cellPadding, _widthNormalization);
            yAxis.Spread(rows.Count, topMargin, bottomMargin, cellPadding, _widthNormalization);

            // While suspended, no bars or refresh are updated. The caller has to bring them up to
            // date after the suspension ends.
            if (refresh && suspendRefreshCount <= 0)
            {
                UpdateBars();
                Refresh();
            }
        }

        /// <summary>
        /// Control.Update paints any regions that cell_Updated has already invalidated.
        /// </summary>
        private void RefreshPlots()
        {
            parentControl?.UIThread(() => parentControl.Update());	
        }

        /// <summary>
        /// Asks every cell to repaint its own bitmap with the host's GraphicsDX, or with the last
        /// one passed to Paint. Each cell's rectangle is invalidated once its task completes
        /// successfully.
        /// </summary>
        private void RenderPlots()
        {
            parentControl.OnUiThread(() =>
            {
                var renderControl = parentControl as GraphicsDXControl;
                GraphicsDX.GraphicsDX g = null;
                if (renderControl != null)
                    g = renderControl.GraphicsDX;
                if (g == null)
                    g = lastGraphics;

                if (rows != null)
                {
                    foreach (var row in rows)
                    {
                        if (row == null)
                            continue;

                        foreach (var cell in row)
                        {
                            var plot = cell == null ? null : cell.Cell;
                            var repaintTask = plot?.RepaintBitmapAsync(g, plot.ScreenRect);
                            repaintTask?.ContinueWith(t =>
                            {
                                parentControl?.Invalidate(plot.ScreenRect);
                            }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Current);
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Events are suspended so that setting Value does not call the pan handlers. LargeChange
        /// is the visible extent, e.g. full scale 1600 on an 800-pixel width gives Maximum 1600 and
        /// LargeChange 800.
        /// </summary>
        private void UpdateScrollBar(IAnyScrollBar scrollBar, VirtualAxis axis)
        {
            if (scrollBar == null)
                return;

            using (scrollBar.SuspendEvents())
            {
                scrollBar.Maximum = axis.FullScale;
                scrollBar.LargeChange = scrollBar == hScrollBar ? ScreenRect.Width : ScreenRect.Height;
                scrollBar.Value = axis.Offset;
            }
        }

        private void UpdateZoomBar()
        {
            if (zoomBar != null)
            {
                using (zoomBar.SuspendEvents())
                    zoomBar.Value = _zoom;
            }
        }

        /// <summary>
        /// Skipped while a refresh suspension is active, like Refresh itself.
        /// </summary>
        private void UpdateBars()
        {
            if (suspendRefreshCount > 0)
                return;

            UpdateScrollBar(hScrollBar, xAxis);
            UpdateScrollBar(vScrollBar, yAxis);
            UpdateZoomBar();
        }

        #endregion

        #endregion

        #endregion

        #region Mouse Actions

        public event EventHandler<CellMouseMoveEventArgs> CellMouseMove;

        /// <summary>
        /// Returns true when something under the mouse changed, and then raises Updated. With the
        /// left button down the move extends a shift-zoom selection, drags a header ghost, or pans;
        /// with no button it tracks inversion icons and the hovered cell. CellMouseMove fires on
        /// every call.
        /// </summary>
        public bool MouseMove(MouseEventArgs e)
        {
            mouseOverLocation = e.Location;
            var refreshNecessary = false;
            var hitResult = false;

            var hitTestResult = HeaderHitTest(e.Location);

            if (e.Button == MouseButtons.Left)
            {
                // shift zoom region - updating the rectangle only - no redraw
                if ((Control.ModifierKeys & Keys.Shift) != 0)
                {
                    // Only the drag corner is recorded here. GetShiftZoomRectangle turns it into
                    // the selection drawn by the next Paint.
                    stateOverride = null;
                    mouseDragLocation = e.Location;
                    Refresh();
                }
                    // marking header drag for reorder
                else if (headerDragType != HeaderDragType.NONE)
                {
                    var xTranslate = e.Location.X - mouseDownLocation.X;
                    var yTranslate = e.Location.Y - mouseDownLocation.Y;
                    // Moves the ghost by the distance since the previous event. Advancing
                    // mouseDownLocation afterwards keeps each delta incremental.
                    headerDragRect.Offset(xTranslate, yTranslate);
                    Refresh();
                    mouseDownLocation = e.Location;
                    hitTestResult = HeaderHitTestResult.EMPTY;
                }
                    // changing header drag scroll offset - will redraw all
                else
                {
                    // When header drag is allowed, hovering a header while holding the button
                    // shows a resize cursor and clears the hovered cell instead of panning.
                    if (AllowHeaderDrag)
                    {
                        // set cursor to default (instead of resize)
                        var cursor = Cursors.Default;
                        if (!hitTestResult.IsEmpty)
                        {
                            if (hitTestResult.IsVertical)
                                cursor = Cursors.SizeNS;
                            else
                                cursor = Cursors.SizeWE;

                            hitResult = true;
                        }

                        if (AttachedControl != null)
                            AttachedControl.Cursor = cursor;

                        if (hitResult)
                        {
                            stateOverride = null;
                            refreshNecessary = SetCellUnderMouse(EmbeddedCell.EMPTY, e.Location) | refreshNecessary;
                        }
                    }

                    if (!hitResult)
                    {
                        stateOverride = null;
                        // After MouseLeave or the end of a drag the press point is empty, so the
                        // first move only records the position and does not pan.
                        if (!mouseDownLocation.IsEmpty)
                        {
                            var xTranslate = e.Location.X - mouseDownLocation.X;
                            var yTranslate = e.Location.Y - mouseDownLocation.Y;

                            if (xTranslate != 0 || yTranslate != 0)
                            {
                                // ScrollBy subtracts the delta, so the content follows the
                                // pointer. Example: offset 300 and a 20-pixel drag to the right
                                // give 280, kept within 0 to FullScale minus screen length.
                                xAxis.ScrollBy(xTranslate, _screenRect.Width);
                                yAxis.ScrollBy(yTranslate, _screenRect.Height);
                                Refresh();
                            }
                        }

                        mouseDownLocation = e.Location;
                    }
                }
            }
            else if (e.Button == MouseButtons.None)
            {
                int rowInvAt = NO_ICON;
                int colInvAt = NO_ICON;
                if (!hitTestResult.IsEmpty && !hitTestResult.InvIconRect.IsEmpty)
                {
                    if (hitTestResult.IsVertical)
                    {
                        colInvAt = NO_ICON;
                        rowInvAt = hitTestResult.HeaderIndex;
                    }
                    else
                    {
                        rowInvAt = NO_ICON;
                        colInvAt = hitTestResult.HeaderIndex;
                    }
                }
                else
                    invButtonHit = HeaderHitTestResult.EMPTY;

                // auto redraw when inv icon under mouse has changed
                if (rowInvAt != rowInvIconUnderMouse || colInvAt != colInvIconUnderMouse)
                {
                    rowInvIconUnderMouse = rowInvAt;
                    colInvIconUnderMouse = colInvAt;
                    Refresh();
                }
                else
                {
                    var cli = EmbeddedCell.EMPTY;
                    var r = yAxis.ScreenHeaderIndexes;
                    var c = xAxis.ScreenHeaderIndexes;
                    // ScreenHeaderIndexes start at NO_ICON until a Paint finds visible headers, so
                    // no cell is hovered before then.
                    if (r.Left != NO_ICON && c.Left != NO_ICON)
                    {
                        int r1 = yAxis.GetHeaderIndex(e.Location.Y);
                        if (r1 != NO_ICON)
                        {
                            int c1 = xAxis.GetHeaderIndex(e.Location.X);
                            if (c1 != NO_ICON)
                            {
                                IPlotCell cell = null;
                                if (r1 < rows.Count)
                                {
                                    var row = rows[r1];
                                    if (row != null && c1 < row.Count)
                                        cell = row[c1].Cell;
                                }

                                // Inside the header grid but past the end of a short row, the
                                // hover carries a null cell with the row and column still set.
                                cli = new EmbeddedCell(c1, r1, cell);
                            }
                        }
                    }

                    if (cli.Cell != null)
                        refreshNecessary = cli.Cell.MouseMove(e) | refreshNecessary;

                    refreshNecessary = SetCellUnderMouse(cli, e.Location) | refreshNecessary;
                }
            }

            if (refreshNecessary)
                Updated?.Invoke(this, EventArgs.Empty);

            CellMouseMove?.Invoke(this, new CellMouseMoveEventArgs(cellUnderMouse, e.Location, ScreenToModel(cellUnderMouse, e.Location)));
            return refreshNecessary;
        }

        /// <summary>
        /// Normalises the press and drag corners into a positive rectangle at least 1 pixel on each
        /// side. Example: press (100, 80) and drag (40, 120) give (40, 80, 60, 40).
        /// </summary>
        private Rectangle GetShiftZoomRectangle()
        {
            if (mouseDownLocation.IsEmpty || mouseDragLocation.IsEmpty)
                return Rectangle.Empty;

            int x = mouseDownLocation.X;
            int y = mouseDownLocation.Y;
            int w;
            if (x <= mouseDragLocation.X)
                w = Math.Max(mouseDragLocation.X - x, 1);
            else
            {
                w = Math.Max(x - mouseDragLocation.X, 1);
                x = mouseDragLocation.X;
            }

            int h;
            if (y <= mouseDragLocation.Y)
                h = Math.Max(mouseDragLocation.Y - y, 1);
            else
            {
                h = Math.Max(y - mouseDragLocation.Y, 1);
                y = mouseDragLocation.Y;
            }

            return new Rectangle(x, y, w, h);
        }

        /// <summary>
        /// Compares cell instances, so moving between two empty positions counts as no change. It
        /// redraws only when the cached assets have a hover brush or pen, because otherwise hover
        /// is invisible.
        /// </summary>
        private bool SetCellUnderMouse(EmbeddedCell newCellUnderMouse, Point mouseLocation)
        {
            if (ReferenceEquals(cellUnderMouse.Cell, newCellUnderMouse.Cell))
                return false;

            var prevCellUnderMouse = cellUnderMouse;
            cellUnderMouse = newCellUnderMouse;
            if (fixedAssets.CellHighlightBrush != null || fixedAssets.CellHighlightPen != null)
            {
                Refresh();
            }

            CellUnderMouseChanged?.Invoke(this, new PlotCellEventArgs(prevCellUnderMouse, newCellUnderMouse, mouseLocation));
            return true;
        }

        public Point PixUnderMouse => mouseOverLocation;

        public EmbeddedCell CellUnderMouse => cellUnderMouse;

        public event EventHandler<PlotCellEventArgs> CellUnderMouseChanged;

        public bool SpinnerVisible
        {
            get { return Spinner?.Visible ?? false; }
            set
            {
                if (Spinner != null)
                    Spinner.Visible = value;
            }
        }

        private HeaderDragType headerDragType;
        private int headerDragIndex;
        private RectangleF headerDragRect;
        private HeaderHitTestResult invButtonHit;
        /// <summary>
        /// A press and release less than 2 pixels apart on both axes count as a click. For example,
        /// (1, 1) is a click and (2, 0) is not.
        /// </summary>
        private const int DRAG_THRESHOLD_PIX = 2;

        /// <summary>
        /// Records the press point for every button but acts only on the left one. Inversion icons
        /// and header drags both pass the AllowHeaderDrag and canRenderHeaders check, so icons do
        /// not respond while dragging is disallowed.
        /// </summary>
        public void MouseDown(MouseEventArgs e)
        {
            headerDragType = HeaderDragType.NONE;
            mouseDownLocation = e.Location;
            headerDragRect = RectangleF.Empty;
            invButtonHit = HeaderHitTestResult.EMPTY;

            if (e.Button != MouseButtons.Left)
                return;

            var hitTestResult = HeaderHitTest(e.Location);

            // start a shift-zoom selection, only when there is no other header hit
            if (hitTestResult.IsEmpty && (Control.ModifierKeys & Keys.Shift) != 0)
            {
                stateOverride = null;
                mouseDragLocation = e.Location;
                return;
            }

            if (!AllowHeaderDrag || !canRenderHeaders || hitTestResult.IsEmpty)
                return;

            // inversion icon hit?
            if (!hitTestResult.InvIconRect.IsEmpty)
            {
                headerDragType = HeaderDragType.NONE;
                invButtonHit = hitTestResult;
                return;
            }

            // we did hit a header, setup the drag rect to follow the mouse accordingly
            stateOverride = null;
            headerDragIndex = hitTestResult.HeaderIndex;
            // The hit-test rectangle is replaced below by the full header strip from the axis,
            // which spans the margin plus padding and serves as the drag ghost.
            headerDragRect = hitTestResult.HeaderRect;

            if (hitTestResult.IsVertical)
            {
                headerDragType = HeaderDragType.ROW;
                headerDragRect = yAxis.GetHeaderRectangle(headerDragIndex, true, leftMargin + cellPadding);
            }
            else
            {
                headerDragType = HeaderDragType.COLUMN;
                headerDragRect = xAxis.GetHeaderRectangle(headerDragIndex, false, topMargin + cellPadding);
            }
        }

        /// <summary>
        /// Finishes whichever gesture MouseDown started, in this priority order: inversion icon,
        /// shift-zoom, header drop, sticky click. Other clicks raise CellMouseClick. The MouseUp
        /// that follows a double-click is ignored.
        /// </summary>
        public void MouseUp(MouseEventArgs e)
        {
            if (doubleClick)
            {
                doubleClick = false;
                return;
            }

            bool redraw = false;
            bool stopAtHeaders = false;
            bool isClick =
                !mouseDownLocation.IsEmpty &&
                Math.Abs(e.Location.X - mouseDownLocation.X) < DRAG_THRESHOLD_PIX &&
                Math.Abs(e.Location.Y - mouseDownLocation.Y) < DRAG_THRESHOLD_PIX;

            HeaderInversionEventArgs inversionEventArgs = null;

            // process mouse-left
            if (e.Button == MouseButtons.Left)
            {
                if (AttachedControl != null)
                    AttachedControl.Cursor = Cursors.Default;

                if (!invButtonHit.IsEmpty)
                {
                    var opts = invButtonHit.Axis.GetLayoutOptions(invButtonHit.HeaderIndex);
                    HeaderInversionEventArgs.InversionType itype = HeaderInversionEventArgs.InversionType.None;
                    IEnumerable<IPlotCell> cellAggregate;
                    if (invButtonHit.IsVertical)
                    {
                        // row inversion
                        itype = HeaderInversionEventArgs.InversionType.Row;
                        cellAggregate = GetRow(invButtonHit.HeaderIndex);
                    }
                    else
                    {
                        // column inversion
                        itype = HeaderInversionEventArgs.InversionType.Column;
                        cellAggregate = GetColumn(invButtonHit.HeaderIndex);
                    }

                    // The header option is flipped, then each invertible cell in the row or column
                    // gets the new flag on that axis and keeps its flag on the other axis.
                    if (opts != null)
                    {
                        var invOpts = opts.Value.Invert();
                        invButtonHit.Axis.LayoutOptions[invButtonHit.HeaderIndex] = invOpts;
                        if (cellAggregate != null)
                        {
                            if (invButtonHit.IsVertical)
                            {
                                foreach (var plot in cellAggregate.OfType<IInvertiblePlotCell>())
                                    plot.SetInverted(plot.InvertX, invOpts.Inverted);
                            }
                            else
                            {
                                foreach (var plot in cellAggregate.OfType<IInvertiblePlotCell>())
                                    plot.SetInverted(invOpts.Inverted, plot.InvertY);
                            }
                        }
                        
                    }

                    // The flag is true when the header had options that were not inverted before
                    // this click.
                    inversionEventArgs = new HeaderInversionEventArgs(itype, invButtonHit.HeaderIndex, opts != null && !opts.Value.Inverted);
                    invButtonHit = HeaderHitTestResult.EMPTY;
                    redraw = true;
                    stopAtHeaders = true;
                }
                else if (!mouseDragLocation.IsEmpty)
                {
                    stateOverride = null;
                    ZoomToShiftDraggedRegion(GetShiftZoomRectangle());
                    stopAtHeaders = true;
                }
                // dropped a dragged header, check if we felt within the header drawable area
                else if (headerDragType != HeaderDragType.NONE)
                {
                    stateOverride = null;
                    redraw = true;
                    stopAtHeaders = true;
                    switch (headerDragType)
                    {
                        case HeaderDragType.COLUMN:
                            // The target index comes from the release position and is NO_ICON when
                            // the drop lands outside any header. The pair for the other axis is
                            // always NO_ICON.
                            HeaderDragDrop?.Invoke(this, new HeaderDragDropEventArgs(headerDragIndex, xAxis.GetHeaderIndex(e.X), NO_ICON, NO_ICON));
                            break;
                        case HeaderDragType.ROW:
                            HeaderDragDrop?.Invoke(this, new HeaderDragDropEventArgs(NO_ICON, NO_ICON, headerDragIndex, yAxis.GetHeaderIndex(e.Y)));
                            break;
                    }
                }
                else if (ClickToStick && isClick)
                {
                    var prevStickySelectedCell = StickySelectedCell;

                    // Clicking the sticky cell again clears the selection, and clicking another
                    // cell moves it there. The event fires even when the cell is the same empty
                    // value.
                    StickySelectedCell = ReferenceEquals(StickySelectedCell.Cell, CellUnderMouse.Cell) ? EmbeddedCell.EMPTY : CellUnderMouse;
                    CellStickySelected?.Invoke(this, new CellStickySelectedEventArgs(prevStickySelectedCell, StickySelectedCell));
                    redraw = true;
                    stopAtHeaders = true;
                }
            }

            // Runs after every release and clears the press and drag points, so the next move
            // starts a new gesture.
            EndHeaderDrag();

            // event based on mouse movement
            if (inversionEventArgs != null)
            {
                OnHeaderInversionClick(inversionEventArgs);
            }
            else if (isClick && !stopAtHeaders)
                CellMouseClick?.Invoke(this, new CellMouseClickEventArgs(CellUnderMouse, e, ScreenToModel(cellUnderMouse, e.Location)));

            if (redraw)
                Refresh();
        }

        protected void OnHeaderInversionClick(HeaderInversionEventArgs inversionEventArgs)
        {
            HeaderInversionClick?.Invoke(this, inversionEventArgs);
        }

        /// <summary>
        ///     Header drag drop processed by the onwer, end the process
        /// </summary>
        private void EndHeaderDrag()
        {
            // Clearing headerDragType is what hides the ghost, because Paint draws it only while a
            // drag type is set.
            mouseDownLocation = Point.Empty;
            mouseDragLocation = Point.Empty;
            headerDragIndex = NO_ICON;
            headerDragType = HeaderDragType.NONE;
        }

        /// <summary>
        /// Set by DoubleClick so that the MouseUp which Windows Forms delivers after a double-click
        /// is swallowed instead of being read as a click.
        /// </summary>
        private bool doubleClick;

        private void DoubleClick(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                stateOverride = null;
                doubleClick = true;
                CellDoubleClick?.Invoke(this, new CellMouseClickEventArgs(CellUnderMouse, e, ScreenToModel(cellUnderMouse, e.Location)));
            }
        }

        /// <summary>
        /// Only PlotCell2D cells convert coordinates. Any other or missing cell reports (0, 0).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static PlotPoint ScreenToModel(EmbeddedCell embeddedCell, Point mouseLocation)
        {
            var pc = embeddedCell.Cell as PlotCell2D;
            return pc?.ScreenToModel(mouseLocation.X, mouseLocation.Y, pc.ScreenRect) ?? new PlotPoint(0, 0);
        }

        public bool MouseEnter(EventArgs e) { return false; }

        /// <summary>
        /// Clears the press, hover and drag state and the cursor. It returns true only when a
        /// hovered cell had to be cleared.
        /// </summary>
        public bool MouseLeave(EventArgs e)
        {
            mouseDownLocation = Point.Empty;
            mouseOverLocation = Point.Empty;
            headerDragType = HeaderDragType.NONE;
            if (AttachedControl != null)
                AttachedControl.Cursor = Cursors.Default;
            if (cellUnderMouse.Cell != null)
            {
                SetCellUnderMouse(EmbeddedCell.EMPTY, Point.Empty);
                return true;
            }
            return false;
        }

        #region Event Handlers

        private void host_MouseDown(object sender, MouseEventArgs e)
        {
            MouseDown(e);
        }

        private void host_MouseUp(object sender, MouseEventArgs e)
        {
            MouseUp(e);
        }

        private void host_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            DoubleClick(e);
        }

        private void host_MouseMove(object sender, MouseEventArgs e)
        {
            MouseMove(e);
        }

        private void host_MouseLeave(object sender, EventArgs e)
        {
            MouseLeave(e);
        }

        /// <summary>
        /// Each wheel step multiplies or divides the zoom by 1.5 around the pointer. Example: zoom
        /// 2 goes to 3 on a step up and to about 1.33 on a step down.
        /// </summary>
        private void host_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta == 0)
                return;

            stateOverride = null;
            AnimateZoom(e.Delta > 0 ? _zoom*ZOOM_FACTOR : _zoom/ZOOM_FACTOR, e.Location);
        }

        /// <summary>
        /// The zoom is the axis full scale divided by the selection size, taking the smaller of the
        /// two axes, and it centres on the selection. Example: full scales 800 and 600 with a 200
        /// by 100 selection give 4 and 6, so the zoom is 4.
        /// </summary>
        private void ZoomToShiftDraggedRegion(Rectangle shiftZoomRect)
        {
            stateOverride = null;
            double zoomX = (double)xAxis.FullScale / Math.Max(shiftZoomRect.Width, 1);
            double zoomY = (double)yAxis.FullScale / Math.Max(shiftZoomRect.Height, 1);

            double newZoom = zoomX < zoomY ? zoomX : zoomY;
            AnimateZoom(newZoom, shiftZoomRect.Center());
        }

        /// <summary>
        /// Precomputes the animation as geometric steps of (new / old) ^ 0.2 applied to the zoom,
        /// plus the exact final state. Example: 1 to 1.5 uses a step of about 1.0845. All probing
        /// runs suspended and the axes are restored, so only the animator moves the view.
        /// </summary>
        private void AnimateZoom(double newZoom, Point mouseLocation)
        {
            newZoom = Math.Max(1, newZoom);
            if (Math.Abs(newZoom - _zoom) < double.Epsilon)
                return;

            var points = new List<AnimationState>(ZOOM_STEPS + 1);
            using (SuspendRefresh())
            {
                PrepareAnimation();

                double zoomDelta = Math.Pow(newZoom/_zoom, 0.2);

                var prevXOffset = xAxis.Offset;
                var prevYOffset = yAxis.Offset;
                var prevXFullScale = xAxis.FullScale;
                var prevYFullScale = yAxis.FullScale;
                for (int i = 0; i < ZOOM_STEPS; i++)
                {
                    xAxis.ResizeAround(mouseLocation.X, (long) (ScreenRect.Width*_zoom), ScreenRect.Width);
                    yAxis.ResizeAround(mouseLocation.Y, (long) (ScreenRect.Height*_zoom), ScreenRect.Height);
                    _zoom *= zoomDelta;
                    // During a zoom-out below 1 the probing stops early, leaving fewer
                    // intermediate states.
                    if (_zoom < 1)
                        break;

                    points.Add((AnimationState) GetAnimationState());
                }

                // The axes are reset to the values saved before probing, so the final resize
                // starts from the same base as the first step.
                _zoom = Math.Max(1, newZoom);
                xAxis.Offset = prevXOffset;
                yAxis.Offset = prevYOffset;
                xAxis.FullScale = prevXFullScale;
                yAxis.FullScale = prevYFullScale;
                xAxis.ResizeAround(mouseLocation.X, (long) (ScreenRect.Width*_zoom), ScreenRect.Width);
                yAxis.ResizeAround(mouseLocation.Y, (long) (ScreenRect.Height*_zoom), ScreenRect.Height);

                points.Add((AnimationState) GetAnimationState());
            }

            // With a single state there is nothing to interpolate, so it is applied directly.
            if (points.Count > 1)
                Animate(points);
            else if (points.Count == 1)
            {
                SetAnimationState(points[0]);
                Refresh();
            }
        }

        #endregion

        #endregion

        #region Methods

        public RenderHighlightHandler RenderHighlightHandler { get; set; }
        public RenderCellOverlayHandler RenderCellOverlayHandler { get; set; }

        private bool _showInversionIcons;

        public bool ShowInversionIcons
        {
            get { return _showInversionIcons; }
            set
            {
                if (_showInversionIcons == value) return;
                _showInversionIcons = value;
                Refresh();
            }
        }

        /// <summary>
        /// Width of the band reserved beside the headers for the shadow bars.
        /// </summary>
        private int ShadowMargin => _showAxisShadows ? 5 : 0;

        /// <summary>
        /// Header strip thickness is the tallest header text plus FONT_MARGIN on both sides, e.g.
        /// text 13 pixels high gives 15, and margins of 20 with shadows shown. Only headers that
        /// already have a span are measured, so the result depends on the previous layout.
        /// </summary>
        private void MeasureCellHeaders(GraphicsDX.GraphicsDX g)
        {
            var yw = yAxis.MeasureHeaderFont(g, _cellHeaderFont);
            var xw = xAxis.MeasureHeaderFont(g, _cellHeaderFont);

            var w = Math.Max(yw.Width, xw.Width);
            var h = Math.Max(yw.Height, xw.Height);

            headerFontSize = new Size(w + 2 * FONT_MARGIN, h + 2 * FONT_MARGIN);

            int shadowMargin = ShadowMargin;
            leftMargin = headerFontSize.Height + shadowMargin;
            topMargin = headerFontSize.Height + shadowMargin;
        }

        /// <summary>
        /// When a title is null, the literal after ?? is measured instead. Sizes are rounded up by
        /// one pixel, and RenderScreenshot uses the height to reserve title space.
        /// </summary>
        private void MeasureTitle(GraphicsDX.GraphicsDX g)
        {
            var size = g.MeasureString((XAxisTitle ?? "XWgtYQ_^a0`',") + (YAxisTitle ?? "XWgtYQ_^a0`',"), _axisTitleFont);
            axisTitleFontSize = new Size((int)(Math.Round(size.Width) + 1), (int)(Math.Round(size.Height) + 1));
        }

        /// <summary>
        /// Marshals to the UI thread. A host that implements IRefreshCapable decides itself whether
        /// to repaint; any other control is refreshed outright.
        /// </summary>
        public void Refresh()
        {
            if (suspendRefreshCount > 0)
                return;
            parentControl?.UIThread(() =>
            {
                var renderable = parentControl as IRefreshCapable;
                if (renderable != null)
                {
                    renderable.RefreshIfNeeded();
                    return;
                }

                parentControl.Refresh();
            });
            
        }

        public void RepaintCells() {}

        /// <summary>
        /// Meant for a using block. Each tracker raises the suspension count by one and lowers it
        /// on Dispose, so nested suspensions keep refreshes off until the outermost one ends.
        /// </summary>
        private IDisposable SuspendRefresh()
        {
            return new SuspendRefreshTracker(this);
        }

        #endregion

        #region Zoom

        private double _zoom;

        private const float ZOOM_FACTOR = 1.5f;
        private const int ZOOM_STEPS = 5;

        /// <summary>
        /// Assigning a zoom centres the change on the middle of the screen rectangle.
        /// </summary>
        public double Zoom
        {
            get { return _zoom; }
            set { SetZoom(value, ScreenRect.CenterX(), ScreenRect.CenterY(), true); }
        }

        #endregion

        #region Gray-Out

        private const int FONT_MARGIN = 1;

        public Color DisabledColor { get; set; }

        private bool _grayOut;

        /// <summary>
        /// The overlay uses GrayOutBrush, which is built from DisabledColor when FixedAssets is
        /// created.
        /// </summary>
        public bool GrayOut
        {
            get { return _grayOut; }
            set
            {
                if (_grayOut == value)
                    return;
                _grayOut = value;
                Refresh();
            }
        }

        #endregion

        #region Axis titles

        public string XAxisTitle { get; private set; }
        public string YAxisTitle { get; private set; }

        /// <summary>
        /// Titles are drawn only when Paint is asked to render them, which RenderScreenshot does
        /// when a title is set.
        /// </summary>
        public void SetAxisTitles(string xAxisTitle, string yAxisTitle)
        {
            XAxisTitle = xAxisTitle;
            YAxisTitle = yAxisTitle;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Releases the timer, the animator, the instance fonts and the cached assets.
        /// </summary>
        public void Dispose()
        {
            refreshTimer?.Dispose();
            (animator as IDisposable)?.Dispose();
            _cellHeaderFont?.Dispose();
            _cellHeaderFontSticky?.Dispose();
            _overlayLabelFont.Dispose();
            fixedAssets?.Dispose();
        }

        #endregion

        #region IMultiPlotView members

        /// <summary>
        /// A snapshot of offsets, scales and zoom, which SetViewState can bring back later.
        /// </summary>
        public IMultiPlotViewState GetViewState()
        {
            var state = GetAnimationState() as IMultiPlotViewState;
            return state;
        }

        /// <summary>
        /// Pins the given state so that later layouts keep it until the user pans, zooms or
        /// scrolls. States of any other type are ignored.
        /// </summary>
        public void SetViewState(IMultiPlotViewState state)
        {
            var s = state as AnimationState;
            if (s == null) return;

            stateOverride = s;
            SetAnimationState(s);
        }

        /// <summary>
        /// SetZoom clamps 0 up to 1 and re-lays out only when the zoom was not already 1. A zoomed
        /// view is therefore reset to the full grid.
        /// </summary>
        public void ZoomToFit()
        {
            stateOverride = null;
            SetZoom(0, 0, 0, true);
        }

        /// <summary>
        /// The zoom is clamped to at least 1. The layout runs only when the value really changes,
        /// with the resize centred at the given pixel.
        /// </summary>
        private void SetZoom(double value, int centerX, int centerY, bool refresh)
        {
            if (value < 1) value = 1;
            if (Math.Abs(_zoom - value) > double.Epsilon)
            {
                _zoom = value;
                DoLayout(centerX, centerY, refresh);
            }
        }

        #endregion

        #region Animation

        /// <summary>
        /// When an animation is already running, the animator is not prepared again and carries on
        /// with its current state.
        /// </summary>
        private void PrepareAnimation()
        {
            if (animator.IsAnimating)
                return;

            animator.Prepare(this);
        }

        private void Animate(int period = ANIMATION_PERIOD_MILLIS)
        {
            animator.AnimateLinear(this, period);
        }

        /// <summary>
        /// Builds piecewise linear interpolation between consecutive states and plays it over the
        /// period, 200 ms by default.
        /// </summary>
        private void Animate(IList<AnimationState> points, int period = ANIMATION_PERIOD_MILLIS)
        {
            animator.Animate(this, period, AnimationUtils.BuildLinearInterpolation(points, AnimationState.LinearInterpolate));
        }

        #endregion

        #region IAnimatable members

        public bool Equals(IAnimatable other)
        {
            return ReferenceEquals(this, other);
        }

        /// <summary>
        /// A new AnimationState is created on each call, so later changes do not alter a snapshot
        /// already taken.
        /// </summary>
        public object GetAnimationState()
        {
            return new AnimationState(xAxis.Offset, yAxis.Offset, xAxis.FullScale, yAxis.FullScale, _zoom);
        }

        /// <summary>
        /// Lays out without resizing, so the restored offsets and scales stay exactly as saved.
        /// </summary>
        public void SetAnimationState(object state)
        {
            var s = (AnimationState) state;
            RestoreAnimationState(s);
            DoLayout(0, 0, true, false);
        }

        /// <summary>
        /// Returns early when nothing differs, comparing the zoom within double.Epsilon.
        /// </summary>
        private void RestoreAnimationState(AnimationState s)
        {
            if (xAxis.Offset == s.XOffset &&
                yAxis.Offset == s.YOffset &&
                xAxis.FullScale == s.XFullScale &&
                yAxis.FullScale == s.YFullScale &&
                Math.Abs(_zoom - s.Zoom) < double.Epsilon)
                return;

            xAxis.Offset = s.XOffset;
            yAxis.Offset = s.YOffset;
            xAxis.FullScale = s.XFullScale;
            yAxis.FullScale = s.YFullScale;
            _zoom = s.Zoom;
        }

        /// <summary>
        /// The animator calls this once per tick with its progress factor, and each call applies an
        /// interpolated state together with a layout.
        /// </summary>
        public void SetIntermediateState(object startState, object endState, double factor)
        {
            var s1 = (AnimationState) startState;
            var s2 = (AnimationState) endState;
            SetAnimationState(AnimationState.LinearInterpolate(s1, s2, factor));
        }

        #endregion

        #region FixedAssets

        /// <summary>
        /// Brushes and pens bound to one GraphicsDX. The OrNull variants yield null for colors that
        /// switch a feature off, and Paint checks each of those brushes for null before drawing.
        /// </summary>
        private class FixedAssets : IDisposable
        {
            public readonly IBrushDX CellHeaderBrush;
            public readonly IBrushDX CellHeaderBackBrush;
            public readonly IBrushDX CellHeaderBackDragBrush;
            public readonly IBrushDX CellHighlightBrush;
            public readonly IPenDX CellHighlightPen;
            public readonly IBrushDX ZoomBrush;
            public readonly IBrushDX BorderBrush;
            public readonly IPenDX BorderStickyPen;
            public readonly IBrushDX StickyOverlayBrush;
            public readonly IBrushDX GrayOutBrush;
            public readonly IBrushDX OverlayLabelBrush;
            public readonly IBrushDX AxisShadowBrush;
            public readonly GraphicsDX.GraphicsDX Graphics;

            /// <summary>
            /// Per-axis caches of prepared shadow rectangles, owned and disposed with the asset
            /// set.
            /// </summary>
            public readonly AxisShadows XAxisShadows;
            public readonly AxisShadows YAxisShadows;

            public FixedAssets(GraphicsDX.GraphicsDX g, MultiPlot parent)
            {
                Graphics = g;
                CellHeaderBrush = g.CreateBrushOrNull(parent.CellHeaderColor);
                CellHeaderBackBrush = g.CreateBrushOrNull(parent.CellHeaderBackColor);
                CellHeaderBackDragBrush = g.CreateBrushOrNull(parent.CellHeaderBackDragColor);
                CellHighlightBrush = g.CreateBrushOrNull(parent.CellHighlightColor);
                CellHighlightPen = g.CreatePenOrNull(parent.CellHighlightColor);
                BorderBrush = g.CreateBrushOrNull(parent.BorderColor);
                BorderStickyPen = g.CreatePenOrNull(parent.BorderColor);
                StickyOverlayBrush = g.CreateBrushOrNull(parent.CellStickyHighlightColor);
                ZoomBrush = g.CreateBrush(Color.FromArgb(64, Color.Cyan));
                GrayOutBrush = g.CreateBrush(parent.DisabledColor);
                OverlayLabelBrush = g.CreateBrush(parent.OverlayLabelColor);
                AxisShadowBrush = g.CreateBrush(parent.AxisShadowColor);
                XAxisShadows = new AxisShadows();
                YAxisShadows = new AxisShadows();
            }

            /// <summary>
            /// Used as a sign that creation failed, because ZoomBrush is always requested with a
            /// fixed color.
            /// </summary>
            public bool IsEmpty => ZoomBrush == null;

            public void Dispose()
            {
                CellHeaderBrush?.Dispose();
                CellHeaderBackBrush?.Dispose();
                CellHeaderBackDragBrush?.Dispose();
                CellHeaderBrush?.Dispose();
                CellHighlightPen?.Dispose();
                CellHighlightBrush?.Dispose();
                ZoomBrush?.Dispose();
                BorderBrush?.Dispose();
                BorderStickyPen?.Dispose();
                StickyOverlayBrush?.Dispose();
                GrayOutBrush?.Dispose();
                OverlayLabelBrush?.Dispose();
                XAxisShadows.Dispose();
                YAxisShadows.Dispose();
            }
        }

        /// <summary>
        /// Caches prepared shadow rectangles together with the axis Offset and FullScale they were
        /// built for.
        /// </summary>
        private class AxisShadows : IDisposable
        {
            public long Offset;
            public long FullScale;
            public IRectanglesDX PreparedRects;

            public AxisShadows(long offset, long fullScale, IRectanglesDX dots)
            {
                Offset = offset;
                FullScale = fullScale;
                PreparedRects = dots;
            }

            public AxisShadows() : this(0, 0, null) {}

            public void Dispose()
            {
                PreparedRects?.Dispose();
            }
        }

        #endregion

        #region SuspendRefreshTracker

        /// <summary>
        /// SuspendRefresh returns it boxed as IDisposable. Dispose clears parent, so disposing that
        /// same instance twice lowers the count only once.
        /// </summary>
        private struct SuspendRefreshTracker : IDisposable
        {
            private MultiPlot parent;

            public SuspendRefreshTracker(MultiPlot multiPlot)
            {
                parent = multiPlot;
                parent.suspendRefreshCount++;
            }

            public void Dispose()
            {
                if (parent == null)
                    return;
                parent.suspendRefreshCount--;
                parent = null;
            }
        }

        #endregion

        #region CellPosition

        /// <summary>
        /// Header span in virtual pixels. TextLength is written through the array element,
        /// HeaderCoords[i], so the change lands in the array and not in a copy.
        /// </summary>
        private struct CellPosition
        {
            public readonly long Offset;
            public readonly long Length;
            /// <summary>
            /// Rounded width of the header name, set by MeasureHeaderFont.
            /// </summary>
            public int TextLength;

            public CellPosition(long offset, long length)
            {
                Offset = offset;
                Length = length;
                TextLength = 0;
            }
        }

        #endregion

        #region VirtualAxis

        /// <summary>
        /// Maps one direction of the grid onto a virtual pixel line FullScale long, of which the
        /// screen shows the part starting at Offset. Header spans are in virtual pixels, and
        /// ScreenHeaderIndexes holds the range visible at the last Paint.
        /// </summary>
        private class VirtualAxis
        {
            public long Offset;
            public long FullScale;
            public readonly IList<LayoutOptions> LayoutOptions;

            public CellPosition[] HeaderCoords;
            public IntLightInterval ScreenHeaderIndexes;

            public VirtualAxis(long fullScale)
            {
                Offset = 0;
                FullScale = fullScale;
                LayoutOptions = new List<LayoutOptions>();
                HeaderCoords = new CellPosition[0];
                ScreenHeaderIndexes = new IntLightInterval(NO_ICON, NO_ICON);
            }

            /// <summary>
            /// Scales the offset in proportion, e.g. offset 100 going from 800 to 1600 becomes 200.
            /// </summary>
            public void Resize(long newFullScale)
            {
                if (newFullScale < 1) newFullScale = 1;
                Offset = Offset*newFullScale/FullScale;
                FullScale = newFullScale;
            }

            /// <summary>
            /// Keeps the content under pixel pix in place while rescaling, then clamps to [0,
            /// newFullScale - screenLength]. Example: offset 0, pix 400, going from 800 to 1600
            /// gives 400.
            /// </summary>
            public void ResizeAround(int pix, long newFullScale, long screenLength)
            {
                if (newFullScale < 1) newFullScale = 1;
                Offset = Math.Min(newFullScale - screenLength, Math.Max(0, (((Offset + pix)*newFullScale)/FullScale) - pix));
                FullScale = newFullScale;
            }

            /// <summary>
            /// Clamps to the same range as ResizeAround, so panning stops at either end.
            /// </summary>
            public void ScrollBy(int delta, int screenLength)
            {
                Offset = Math.Min(FullScale - screenLength, Math.Max(0, Offset - delta));
            }

            /// <summary>
            /// Linear scan for the first header whose end reaches screenStart, stopping at the
            /// first header that starts beyond screenEnd. Example: spans 0 to 99 and 101 to 200,
            /// offset 150, screen 0 to 50 give the range [1, 1].
            /// </summary>
            public bool FindCellIndexes(int screenStart, int screenEnd)
            {
                int fromInc = NO_ICON;
                int toExc = 0;
                for (; toExc < HeaderCoords.Length; toExc++)
                {
                    var hdr = HeaderCoords[toExc];
                    long hdr_end_screen_coords = hdr.Offset + hdr.Length - Offset - 1;
                    long hdr_screen_coords = hdr.Offset - Offset;
                    if (hdr_screen_coords > screenEnd)
                        break;
                    if (hdr_end_screen_coords >= screenStart && fromInc == NO_ICON)
                        fromInc = toExc;
                }
                ScreenHeaderIndexes = new IntLightInterval(fromInc, toExc - 1);
                return fromInc != NO_ICON;
            }

            /// <summary>
            /// GrowToIndex extends the list so that the index exists before it is assigned.
            /// </summary>
            public void SetLayoutOptions(int index, LayoutOptions options)
            {
                LayoutOptions.GrowToIndex(index);
                LayoutOptions[index] = options;
            }

            public void SetLayoutOptions(IList<LayoutOptions> newOptions)
            {
                LayoutOptions.Clear();
                if (newOptions != null)
                    LayoutOptions.AddRange(newOptions);
                // Clearing the visible range makes hit tests return NO_ICON until the next Paint.
                ScreenHeaderIndexes = new IntLightInterval(NO_ICON, NO_ICON);
            }

            public LayoutOptions? GetLayoutOptions(int index)
            {
                if (index < 0 || index >= LayoutOptions.Count)
                    return null;

                return LayoutOptions[index];
            }

            /// <summary>
            /// Gives each header a span proportional to its weight, blended toward the mean by
            /// widthNormalization. The spans fill the scale left after margins and count + 1
            /// padding gaps.
            /// </summary>
            public void Spread(int count, int newLeftMargin, int newRightMargin, int cellPadding, double widthNormalization)
            {
                long full = Math.Max(1, FullScale - newLeftMargin - newRightMargin - (cellPadding*(count + 1)));
                double total = 0;
                double defaultWeight = 1;
                var weights = new List<double>(count);
                var hdr = new CellPosition[count];

                foreach (var opt in LayoutOptions)
                {
                    if (opt.Weight > 0 && !double.IsNaN(opt.Weight))
                    {
                        weights.Add(opt.Weight);
                        total += opt.Weight;
                    }
                }

                // Headers without a usable weight get a default: 1/count when no weight is set,
                // the only weight when there is one, and otherwise the average of the two middle
                // sorted weights for an even count or weights[middle - 1] for an odd one. Example:
                // weights 1, 2, 4 give 1.
                if (weights.Count < count)
                {
                    if (weights.Count == 0)
                    {
                        defaultWeight = 1/(double) count;
                        total = 1;
                    }
                    else
                    {
                        if (weights.Count == 1)
                            defaultWeight = weights[0];
                        else
                        {
                            weights.Sort();
                            // ReSharper disable once PossibleLossOfFraction
                            var middle = weights.Count/2;
                            defaultWeight = middle*2 == weights.Count
                                ? (weights[middle - 1] + weights[middle])/2
                                : weights[middle - 1];
                        }
                        total += defaultWeight*(count - weights.Count);
                    }
                }

                double mean = total/count;
                int i = 0;
                long offset = newLeftMargin + cellPadding;
                double runningTotal = total;
                long runningFull = full;

                // Only headers that have an options entry get a span; any later entries keep the
                // default zero offset and length.
                foreach (var opt in LayoutOptions)
                {
                    if (i >= hdr.Length) break;

                    double weight = opt.Weight;
                    if (weight <= 0 || double.IsNaN(weight))
                        weight = defaultWeight;

                    weight = weight*(1d - widthNormalization) + mean*widthNormalization;

                    // Each span takes its share of what remains, so rounding leftovers fall to
                    // later headers. Example: 782 pixels, blended weights 1.1 and 2.9 give 215 and
                    // 567, starting at 16 and 232 with margin 15 and padding 1.
                    long length = Math.Max(1, (long) ((weight*runningFull)/runningTotal));
                    runningFull -= length;
                    runningTotal -= weight;
                    hdr[i] = new CellPosition(offset, length);
                    offset += length + cellPadding;
                    i++;
                }

                HeaderCoords = hdr;
            }

            /// <summary>
            /// Turns a screen pixel into a virtual one and searches only the visible range.
            /// Example: offset 200 and mouse 50 look up 250. Pixels in padding gaps return NO_ICON.
            /// </summary>
            public int GetHeaderIndex(int mousePositionPix)
            {
                if (ScreenHeaderIndexes.Left == NO_ICON)
                    return NO_ICON;

                var dataPix = mousePositionPix + Offset;
                for (int i = ScreenHeaderIndexes.Left; i <= ScreenHeaderIndexes.Right; i++)
                    if (dataPix >= HeaderCoords[i].Offset && dataPix < HeaderCoords[i].Offset + HeaderCoords[i].Length)
                        return i;

                return NO_ICON;
            }

            /// <summary>
            /// Returns the largest rounded width and height over all named headers, and records
            /// each header's text width in its span as it goes.
            /// </summary>
            public Size MeasureHeaderFont(GraphicsDX.GraphicsDX g, Font headerFont)
            {
                int maxWidth = 0;
                int maxHeight = 0;
                for (int i = 0; i < LayoutOptions.Count; i++)
                {
                    if (i >= HeaderCoords.Length)
                        break;
                    var layOpt = LayoutOptions[i];
                    var name = layOpt.Name;
                    if (string.IsNullOrEmpty(name))
                        continue;
                    var size = g.MeasureString(name, headerFont);
                    var width = (int) Math.Round(size.Width);
                    if (size.Width > maxWidth)
                        maxWidth = width;
                    if (size.Height > maxHeight)
                        maxHeight = (int) Math.Round(size.Height);
                    HeaderCoords[i].TextLength = width;
                }

                return new Size(maxWidth, maxHeight);
            }

            /// <summary>
            /// Full header strip of the given thickness at the span's screen position, or
            /// RectangleF.Empty for an out-of-range index.
            /// </summary>
            public RectangleF GetHeaderRectangle(int index, bool isRow, int cellWidth)
            {
                if (index < 0 || index >= HeaderCoords.Length)
                    return RectangleF.Empty;

                var hdrPos = HeaderCoords[index];
                var hdrPix = (int) (hdrPos.Offset - Offset);
                if (isRow)
                    return new RectangleF(0, hdrPix, cellWidth, hdrPos.Length);

                return new RectangleF(hdrPix, 0, hdrPos.Length, cellWidth);
            }
        }

        #endregion

        #region PlotCellInfo

        /// <summary>
        /// Holds one grid slot's cell, which may be null, and never changes once created.
        /// </summary>
        private class PlotCellInfo
        {
            public readonly IPlotCell Cell;

            public PlotCellInfo(IPlotCell cell = null)
            {
                Cell = cell;
            }
        }

        #endregion

        #region HeaderHitTestResult

        private enum HeaderDragType : byte
        { NONE, COLUMN, ROW }

        /// <summary>
        /// EMPTY is recognised by its null Axis. InvIconRect is non-empty only when the hit landed
        /// on the inversion icon.
        /// </summary>
        private struct HeaderHitTestResult
        {
            public static readonly HeaderHitTestResult EMPTY = new HeaderHitTestResult(Rectangle.Empty, Rectangle.Empty, null, false, NO_ICON);
            public readonly Rectangle HeaderRect;
            public readonly Rectangle InvIconRect;
            public readonly VirtualAxis Axis;
            public readonly bool IsVertical;
            public readonly int HeaderIndex;

            public HeaderHitTestResult(Rectangle headerRect, Rectangle invIconRect, VirtualAxis axis, bool isVertical, int headerIndex)
            {
                HeaderRect = headerRect;
                InvIconRect = invIconRect;
                Axis = axis;
                IsVertical = isVertical;
                HeaderIndex = headerIndex;
            }

            public bool IsEmpty => Axis == null;
        }

        #endregion

        /// <summary>
        /// None hides the icon, which the drag ghost uses. Highlighted marks the icon under the
        /// mouse.
        /// </summary>
        private enum InversionIconMode
        {
            None,
            Normal,
            Highlighted
        }
    }
}
