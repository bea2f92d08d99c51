/*
 * Contract for a rectangular plot cell that takes mouse input, paints into a GraphicsDX target and
 * can repaint a bitmap asynchronously. The delegates let callers draw highlights and cell
 * overlays, and ToolTipHandler supplies tooltip text for a cell of an IMultiPlot.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using TorleNex.GraphicsDX;

namespace TorleNex.MatrixChart
{
    public delegate void RenderHighlightHandler(GraphicsDX.GraphicsDX g, Rectangle screenRect, bool forceOffScreen);

    public interface IPlotCell
    {
        Rectangle ScreenRect { get; set; }

        bool MouseMove(MouseEventArgs e);

        void MouseDown(MouseEventArgs e);

        void MouseUp(MouseEventArgs e);

        bool MouseEnter(EventArgs e);

        bool MouseLeave(EventArgs e);

        void Paint(GraphicsDX.GraphicsDX g, Rectangle screenRect, bool forceOffScreen);

        event EventHandler Updated;

        void ClearBitmap();

        event EventHandler BitmapCleared;

        System.Threading.Tasks.TaskScheduler UiTaskScheduler { get; set; }

        /// <summary>
        /// UiTaskScheduler, RenderInBackground and FallbackToDirectRendering are the settings that
        /// accompany this asynchronous repaint.
        /// </summary>
        System.Threading.Tasks.Task RepaintBitmapAsync(GraphicsDX.GraphicsDX parentGraphics, Rectangle newScreenRect);

        bool RenderInBackground { get; set; }

        bool FallbackToDirectRendering { get; set; }
    }
    public delegate void RenderCellOverlayHandler(GraphicsDX.GraphicsDX g, EmbeddedCell cell, bool forceOffScreen);

    public delegate string ToolTipHandler(IMultiPlot multiPlot, EmbeddedCell cell);
}
