using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Qualara.Threading;
using TorleNex.GraphicsDX;
using JetBrains.Annotations;

namespace TorleNex.MatrixChart
{
    /// <summary>
    /// Base cell for a chart matrix. It renders either directly into the caller's graphics or, in
    /// background mode, into an off-screen bitmap that is later blitted by Paint.
    /// </summary>
    public class PlotCell : IPlotCell, IDisposable
    {
        /// <summary>Indicates if the next call to <see cref="Paint"/> or <see cref="RepaintBitmapAsync"/>should cause the
        /// underlying chache to regenerate itself.
        /// </summary>
        private bool bitmapDirty;

        /// <summary>When the cell is rendering in Background Mode this avoids redundant invalidations when the screen
        /// size is slightly changed.</summary>
        private const int BITMAP_INVALIDATE_THRESHOLD = 5;

        /// <summary>
        /// Last known screen rectangle. In background mode the off-screen bitmap is drawn stretched
        /// into it.
        /// </summary>
        private Rectangle _screenRect;

        private IBitmapDX backingBitmap;

        #region How to detect rendering changes

        /// <summary>Call this if rendering output would be different without changing parameters (such as if a textdump
        /// file was updated). If <see cref="RenderInBackground"/> is true, this will trigger a background repaint the
        /// next time <see cref="Paint"/> is called.</summary>
        public virtual void InvalidateBitmap()
        {
            // Only raises the flag. The repaint happens on the next Paint or RepaintBitmapAsync,
            // never here.
            bitmapDirty = true;
        }

        [PublicAPI]
        public virtual Rectangle ScreenRect
        {
            get => _screenRect;
            set
            {
                if (!Equals(_screenRect, value))
                {
                    _screenRect = value;
                    if (backingBitmap != null)
                    {
                        var bw = backingBitmap.Width;
                        var bh = backingBitmap.Height;
                        // A bitmap of zero size is always redrawn. Otherwise small resizes within
                        // the threshold keep the old bitmap and stretch it; for example, a
                        // 200-wide bitmap survives a resize to 205 but not to 206.
                        if (bw <= 0 || bh <= 0 ||
                            Math.Abs(bw - value.Width) > BITMAP_INVALIDATE_THRESHOLD ||
                            Math.Abs(bh - value.Height) > BITMAP_INVALIDATE_THRESHOLD)
                        {
                            InvalidateBitmap();
                        }
                    }
                }
            }
        }

        public event EventHandler Updated;
        public event EventHandler BitmapCleared;

        #endregion

        private IComponent _hostControl;

        #region Host control detachment

        [CanBeNull]
        public IComponent HostControl
        {
            get => _hostControl;
            set
            {
                // Reference comparison keeps a re-assignment of the same host from subscribing to
                // Disposed twice.
                if (!ReferenceEquals(_hostControl, value))
                {
                    if (_hostControl != null)
                    {
                        // Unhook the previous host so its disposal no longer disposes this cell.
                        _hostControl.Disposed -= host_Disposed;
                    }

                    _hostControl = value;

                    if (_hostControl != null)
                    {
                        _hostControl.Disposed += host_Disposed;
                    }
                }
            }
        }

        /// <summary>
        /// Disposing the host disposes this cell. Re-attaching afterwards does not restore the
        /// bitmap or scheduler.
        /// </summary>
        private void host_Disposed(object sender, EventArgs e)
        {
            // Note this is not cause any revert / re-attach mechanism but just a basic safety measure.
            Dispose();
        }

        #endregion

        #region Settings

        #region Multi-Threaded Render

        /// <summary>If true, the cell will attempt to render it's output to an (in-memory) bitmap in a background thread.
        /// This only works if the parent <see cref="GraphicsDX"/> object is double buffered (e.g. created to render to
        /// a bitmap or a device with back buffer). Special measures should be taken to avoid memory deadlock (see <see
        /// cref="FallbackToDirectRendering"/>.</summary>
        [PublicAPI]
        public bool RenderInBackground { get; set; }

        /// <summary>If true, the cell will overrule <see cref="RenderInBackground"/> if the required bitmap size is too
        /// large (and therefore cannot be allocated, throwing an exception instead). If it falls back to direct
        /// rendering mode, it will not
        /// render the off-screen bitmap until <see cref="InvalidateBitmap"/> is called.</summary>
        public bool FallbackToDirectRendering { get; set; }

        /// <returns>True if the cell would like to draw itself to a bitmap in background, rather than such that isn't
        /// requested or overruled by <see cref="FallbackToDirectRendering"/>.</returns>
        protected bool CanRenderInBackground()
        {
            if (RenderInBackground)
            {
                if (FallbackToDirectRendering)
                {
                    // Bitmaps with a side of SAFE_BITMAP_WIDTH (8000) or more are treated as too
                    // large. The check uses >=, while the shrink loop in RepaintBitmapAsync uses
                    // >.
                    if (ScreenRect.Width >= SAFE_BITMAP_WIDTH || ScreenRect.Height >= SAFE_BITMAP_WIDTH)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Returns true when the mouse move changed what the cell shows. The base cell never
        /// reacts.
        /// </summary>
        public virtual bool MouseMove(MouseEventArgs e)
        {
            // default implementation do nothing
            return false;
        }

        public virtual void MouseDown(MouseEventArgs e)
        {
            // default implementation do nothing
        }

        public virtual void MouseUp(MouseEventArgs e)
        {
            // default implementation do nothing
        }

        public virtual bool MouseEnter(EventArgs e)
        {
            return false;
        }

        public virtual bool MouseLeave(EventArgs e)
        {
            return false;
        }

        #endregion

        #region Painting

        public virtual void Paint(GraphicsDX.GraphicsDX g, Rectangle screenRect, bool forceOffScreen)
        {
            // forceOffScreen always renders synchronously into g, even when background mode is on.
            if (!forceOffScreen && CanRenderInBackground())
            {
                if (backingBitmap != null)
                {
                    // The stale bitmap is still shown while a fresh one renders, which avoids a
                    // blank cell during a repaint.
                    g.DrawImage(backingBitmap, ScreenRect);
                }

                if (backingBitmap == null || bitmapDirty)
                {
                    RepaintBitmapAsync(g, ScreenRect);
                }
            }
            else
            {
                // Subclasses can veto the render in OnRenderBegun; OnRenderComplete then does not
                // run either.
                if (OnRenderBegun(forceOffScreen))
                {
                    var result = Render(g, screenRect, forceOffScreen);
                    OnRenderComplete(result, forceOffScreen);
                }
            }
        }

        protected virtual bool OnRenderBegun(bool forceOffScreen)
        {
            return true;
        }

        protected virtual void OnRenderComplete(object result, bool forceOffScreen)
        {
        }

        public virtual void ClearBitmap()
        {
            // The pending render is cancelled even when background mode is off, so a late result
            // is never applied.
            renderTokenSource?.Cancel();
            if (!CanRenderInBackground())
                return;

            // In direct mode the early return above leaves any existing bitmap in place.
            if (backingBitmap != null)
            {
                backingBitmap.Dispose();
                backingBitmap = null;
            }
            bitmapDirty = true;
            OnBitmapCleared();
        }

        #region Paint to Backing Bitmap (Multi-Threaded)

        private CancellationTokenSource renderTokenSource;

        /// <summary>
        /// Captured state handed to the background task as its state object, so the lambda does not
        /// read fields that the UI thread may change.
        /// </summary>
        private struct RenderPlotArgs
        {
            public readonly Rectangle ScreenRect;
            public readonly CancellationToken Token;
            public readonly GraphicsDX.GraphicsDX OffscreenGraphics;
            // ReSharper disable once SuggestBaseTypeForParameter

            public RenderPlotArgs(GraphicsDX.GraphicsDX offscreenGraphics, Rectangle screenRect,
                CancellationToken token)
            {
                ScreenRect = screenRect;
                Token = token;
                OffscreenGraphics = offscreenGraphics;
            }
        }

        private struct RenderPlotResult
        {
            public readonly IBitmapDX Bitmap;
            public readonly object CustomResult;

            // ReSharper disable once SuggestBaseTypeForParameter
            public RenderPlotResult(IBitmapDX bitmap, object customResult)
            {
                Bitmap = bitmap;
                CustomResult = customResult;
            }
        }

        // ReSharper disable once ConvertClosureToMethodGroup
        // I ran into tons of reentrency issues when calls freely moved forth between threads.
        // Either this task must return something or we should call RepaintBitmapAsync on UI thread, but the
        // documentation wasn't clear on what happens on concurrency and cancellation here.

        // ReSharper disable once SuggestBaseTypeForParameter
        const int SAFE_BITMAP_WIDTH = 8000;

        /// <summary>
        /// Returns null when nothing was scheduled (empty rectangle, bitmap current, or background
        /// mode off). Otherwise it returns the UI-thread continuation, not the render task itself.
        /// </summary>
        public Task RepaintBitmapAsync(GraphicsDX.GraphicsDX parentGraphics, Rectangle newScreenRect)
        {
            if (newScreenRect.Width <= 0 || newScreenRect.Height <= 0)
            {
                return null;
            }

            // Nothing to do
            if ((!bitmapDirty && backingBitmap != null) || !CanRenderInBackground())
            {
                return null;
            }
            // Cleared before scheduling, so an InvalidateBitmap call during the render marks the
            // result stale again.
            bitmapDirty = false;

            // Only the newest render may complete. The older token is cancelled, so its
            // continuation discards its bitmap.
            renderTokenSource?.Cancel();
            renderTokenSource?.Dispose();
            renderTokenSource = new CancellationTokenSource();
            var token = renderTokenSource.Token;
            // Captured from the calling thread. The first call must therefore come from the UI
            // thread, or continuations run on the wrong context.
            if (UiTaskScheduler == null)
            {
                UiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            }
            
            int bw = newScreenRect.Width;
            int bh = newScreenRect.Height;
            // Halves both sides together until both fit, keeping the aspect ratio. For example,
            // 20000x6000 becomes 10000x3000, then 5000x1500. Paint stretches the result back to
            // ScreenRect.
            while (bw > SAFE_BITMAP_WIDTH || bh > SAFE_BITMAP_WIDTH)
            {
                bw = Math.Max(1, bw / 2);
                bh = Math.Max(1, bh / 2);
            }
            
            var renderTask = new Task<RenderPlotResult>(o =>
            {
                var args = (RenderPlotArgs)o;
                var g = args.OffscreenGraphics;
                // The off-screen graphics is owned and disposed by the task, including when
                // OnRenderBegun vetoes the render.
                using (g)
                {
                    var ct = args.Token;

                    if (!OnRenderBegun(false))
                    {
                        return new RenderPlotResult(null, null);
                    }

                    g.BeginDraw();
                    // Renders at bitmap size from the origin, not at screen position, because the
                    // bitmap is drawn into ScreenRect later.
                    var result = Render(g, new Rectangle(0, 0, bw, bh), false, new CancellationTokenTask(ct));
                    g.EndDraw();

                    var b = g.GetBitmap();
                    return new RenderPlotResult(b, result);
                }
            }, new RenderPlotArgs(parentGraphics.CreateOffScreenBitmap(bw, bh),
                newScreenRect, token), token);

            var continuationTask = renderTask
                .ContinueWith(t =>
                {
                    RenderPlotResult result;
                    try
                    {
                        // t.Result rethrows a faulted render. The exception is swallowed and the
                        // old bitmap is kept.
                        result = t.Result;

                        if (result.Bitmap == null)
                        {
                            return;
                        }
                    }
                    catch
                    {
                        return;
                    }

                    if (token.IsCancellationRequested)
                    {
                        result.Bitmap.Dispose();
                        return;
                    }

                    // The previous bitmap is disposed only here, on the UI thread, so Paint never
                    // draws a disposed bitmap.
                    if (backingBitmap != null)
                    {
                        backingBitmap.Dispose();
                    }

                    backingBitmap = result.Bitmap;

                    // Runs on the UI scheduler, so subclasses can touch UI state from
                    // OnRenderComplete and Updated handlers.
                    OnRenderComplete(result.CustomResult, false);
                    OnUpdated();
                }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion,
                // This is critical. Other options cause random deadlocks or jams.
                // ReSharper disable once PossibleNullReferenceException
                UiTaskScheduler);

            renderTask.Start();
            return continuationTask;
        }

        #endregion

        #endregion

        /// <summary>
        /// Draws the content of screenRect into g and returns a subclass-specific result that is
        /// passed to OnRenderComplete. status may be null, and when set it is polled for
        /// cancellation.
        /// </summary>
        public virtual object Render(GraphicsDX.GraphicsDX g, Rectangle screenRect, bool forceOffScreen,
            Qualara.Threading.ICancellableTask status = null)
        {
            // to be overridden
            return null;
        }

        protected virtual void OnUpdated()
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnBitmapCleared()
        {
            BitmapCleared?.Invoke(this, EventArgs.Empty);
        }

        #region IDisposable

        public virtual void Dispose()
        {
            // A null scheduler makes the next RepaintBitmapAsync capture the current context
            // again.
            UiTaskScheduler = null;
            if (backingBitmap != null)
            {
                backingBitmap.Dispose();
                backingBitmap = null;
            }
        }

        #endregion

        #region Host Control Attachment (With Convenient base implementation)

        /// <summary>
        /// Binds the cell to a control's mouse and paint events and sizes ScreenRect to the
        /// control. With customPaint the caller's own paint code must call Paint.
        /// </summary>
        public virtual void Attach([NotNull] Control control, bool customPaint = false)
        {
            HostControl = control;
            control.MouseMove += this_ControlMouseMove;
            control.MouseEnter += this_ControlMouseEnter;
            control.MouseLeave += this_ControlMouseLeave;
            control.MouseDown += this_ControlMouseDown;
            control.MouseUp += this_ControlMouseUp;
            if (!customPaint)
            {
                control.Paint += this_ControlPaint;
            }

            ScreenRect = new Rectangle(0, 0, control.Width, control.Height);
        }

        public virtual void Detach([NotNull] Control control)
        {
            if (ReferenceEquals(HostControl, control))
            {
                HostControl = null;
            }

            control.MouseMove -= this_ControlMouseMove;
            control.MouseEnter -= this_ControlMouseEnter;
            control.MouseLeave -= this_ControlMouseLeave;
            control.MouseDown -= this_ControlMouseDown;
            control.MouseUp -= this_ControlMouseUp;
            // Paint is unhooked even when customPaint was used. Removing a handler that was never
            // added has no effect.
            control.Paint -= this_ControlPaint;
        }

        public TaskScheduler UiTaskScheduler { get; set; }

        private void this_ControlPaint(object sender, PaintEventArgs e)
        {
            // Painting happens on the UI thread, which makes it a dependable point to capture the
            // UI scheduler.
            if (UiTaskScheduler == null)
                UiTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
        }

        private void this_ControlMouseMove(object sender, MouseEventArgs e)
        {
            MouseMove(e);
        }

        private void this_ControlMouseEnter(object sender, EventArgs e)
        {
            MouseEnter(e);
        }

        private void this_ControlMouseLeave(object sender, EventArgs e)
        {
            MouseLeave(e);
        }

        private void this_ControlMouseDown(object sender, MouseEventArgs e)
        {
            MouseDown(e);
        }

        private void this_ControlMouseUp(object sender, MouseEventArgs e)
        {
            MouseUp(e);
        }

        #endregion

        public PlotCell()
        {
            bitmapDirty = false;
        }
    }
}
