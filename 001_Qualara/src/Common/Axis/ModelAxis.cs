using System;

namespace Qualara.Common.Axis
{
    /// <summary>
    /// An axis over a model span: a model coordinate m lands at pixel m * PixPerUnit -
    /// ScrollOffsetPix, or at -m * PixPerUnit - ScrollOffsetPix when inverted.
    /// </summary>
    public class ModelAxis : IAxis
    {
        /// <summary>
        /// Scale and scroll of an axis; the empty state has no scale.
        /// </summary>
        public struct ViewState
        {
            public static readonly ViewState Empty = new ViewState();

            public double PixPerUnit { get; }
            public long ScrollOffsetPix { get; }
            public bool IsEmpty => PixPerUnit <= 0;

            public ViewState(double pixPerUnit, long scrollOffsetPix)
            {
                PixPerUnit = pixPerUnit;
                ScrollOffsetPix = scrollOffsetPix;
            }
        }

        private IntervalD modelSpan;
        private double pixPerUnit;
        private long scrollOffsetPix;
        private bool inverted;

        public ModelAxis(IntervalD modelSpan, double pixPerUnit)
        {
            this.modelSpan = modelSpan;
            this.pixPerUnit = pixPerUnit;
        }

        public ModelAxis(Interval modelSpan, double pixPerUnit) : this(new IntervalD(modelSpan), pixPerUnit)
        {
            BpDistanceUnits = true;
        }

        public bool BpDistanceUnits { get; set; }
        public IntervalD ModelSpan => modelSpan;
        public double PixPerUnit => pixPerUnit;
        public long ScrollOffsetPix => scrollOffsetPix;
        public bool IsInverted => inverted;

        private double Signed(double modelCoord) => inverted ? -modelCoord : modelCoord;

        public long ModelToScreen(double modelCoord)
        {
            return (long)Math.Round(Signed(modelCoord) * pixPerUnit) - scrollOffsetPix;
        }

        public double ScreenToModel(long screenCoord)
        {
            return Signed((screenCoord + scrollOffsetPix) / pixPerUnit);
        }

        /// <summary>
        /// The model coordinates at the first and the last pixel of the range; their order is
        /// reversed on an inverted axis.
        /// </summary>
        public IntervalD ScreenToModelBounds(Interval pixRange)
        {
            return new IntervalD(ScreenToModel(pixRange.Left), ScreenToModel(pixRange.Right));
        }

        public IntervalD ScreenToModel(Interval pixRange)
        {
            return ScreenToModelBounds(pixRange);
        }

        public void ScrollBy(long pixDelta)
        {
            scrollOffsetPix += pixDelta;
        }

        public void ScrollIntoView(double modelUnit, long pix)
        {
            scrollOffsetPix = (long)Math.Round(Signed(modelUnit) * pixPerUnit) - pix;
        }

        public void ZoomAroundPix(long pixUnderMouse, double newPixPerUnit)
        {
            var model = ScreenToModel(pixUnderMouse);
            pixPerUnit = newPixPerUnit;
            ScrollIntoView(model, pixUnderMouse);
        }

        public void SetInverted(long pixUnderMouse, bool inverted)
        {
            var model = ScreenToModel(pixUnderMouse);
            this.inverted = inverted;
            ScrollIntoView(model, pixUnderMouse);
        }

        /// <summary>
        /// Sets the orientation and keeps the scale and the scroll offset.
        /// </summary>
        public void SetInverted(bool inverted)
        {
            this.inverted = inverted;
        }

        public void ScrollAndZoomToFit(IntervalD modelRange, Interval pixRange)
        {
            var modelLength = modelRange.Right - modelRange.Left;
            pixPerUnit = Math.Max(1, pixRange.Right - pixRange.Left) / (modelLength > 0 ? modelLength : 1);
            ScrollIntoView(inverted ? modelRange.Right : modelRange.Left, pixRange.Left);
        }

        public void ScrollAndZoomToFit(Interval modelRange, Interval pixRange)
        {
            ScrollAndZoomToFit(new IntervalD(modelRange), pixRange);
        }

        /// <summary>
        /// Shows the whole model span in the pixel range.
        /// </summary>
        public void FitToScreen(Interval pixRange)
        {
            ScrollAndZoomToFit(modelSpan, pixRange);
        }

        /// <summary>
        /// Zooms in so that the model span fills at least the pixel range, then scrolls so that
        /// no pixel of the range lies beyond the model span while the span is wider than it.
        /// </summary>
        public void ClipScrollAndZoom(Interval pixRange)
        {
            var modelLength = modelSpan.Right - modelSpan.Left;
            var pixLength = Math.Max(1, pixRange.Right - pixRange.Left);
            if (modelLength > 0 && modelLength * pixPerUnit < pixLength)
                pixPerUnit = pixLength / modelLength;
            var first = inverted ? modelSpan.Right : modelSpan.Left;
            var last = inverted ? modelSpan.Left : modelSpan.Right;
            if (ModelToScreen(first) > pixRange.Left)
                ScrollIntoView(first, pixRange.Left);
            else if (ModelToScreen(last) < pixRange.Right)
                ScrollIntoView(last, pixRange.Right);
        }

        public ViewState GetState()
        {
            return new ViewState(pixPerUnit, scrollOffsetPix);
        }

        public void SetState(ViewState state)
        {
            if (state.IsEmpty)
                return;
            pixPerUnit = state.PixPerUnit;
            scrollOffsetPix = state.ScrollOffsetPix;
        }

        /// <summary>
        /// Lets a block try changes and read them with GetState: the state at this call comes
        /// back when the result is disposed.
        /// </summary>
        public IDisposable CollectState()
        {
            return new StateRestorer(this, GetState());
        }

        private sealed class StateRestorer : IDisposable
        {
            private readonly ModelAxis axis;
            private readonly ViewState saved;

            public StateRestorer(ModelAxis axis, ViewState saved)
            {
                this.axis = axis;
                this.saved = saved;
            }

            public void Dispose()
            {
                axis.SetState(saved);
            }
        }
    }
}
