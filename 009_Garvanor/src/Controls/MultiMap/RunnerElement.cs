/*
 * Draws the selection span of a stage as a bar sitting just above its parent line, with the span's
 * end values as labels beside it. The bar's screen position is recomputed from the stage's current
 * SelectedSpan on every use, so the runner follows selection changes without being rebuilt. Render
 * draws the bar, highlight side ticks and labels, and DirtyRect gives an area large enough to
 * cover them for repainting. IsHit and IsEdgeHit test points against the same bar rectangle for
 * dragging or resizing.
 */
using System.Drawing;
using Qualara.GUI;

using NorveRel.MultiMap;
using TorleNex.GraphicsDX;

namespace Garvanor.Controls.MultiMap
{
    public class RunnerElement
    {
        #region Static Fields

        private const int FROM_TOP       = 10;
        private const int LABEL_SHIFT_Y  = 5;
        const         int SIDE_TICK_H    = 2;
        private const int SENSITIVITY_W  = 3;

        #endregion

        public readonly LineElement ParentLineElement;

        #region Class Fields

        private bool        isHighlighted = false;
        private MultiMapStage      stage;
        /// <summary>
        /// Offset added to span values in the labels only, read once from the controller at
        /// construction.
        /// </summary>
        private readonly int       bias;

        #endregion

        private Qualara.Common.IntervalD Span
        {
            get { return stage.SelectedSpan; }
        }

        private Rectangle ScreenRect
        {
            get
            {
                // With no selection the rectangle is empty, so IsHit returns false for any point.
                if (Span == null || Span.IsEmpty) return Rectangle.Empty;

                double screenScale = ParentLineElement.ScaleUnits;
                int width = (int)(Span.Length * screenScale);

                // assuming non-empty span
                return new Rectangle (
                    ParentLineElement.FromModelToScreen ( ParentLineElement.IsInverted
                        ? Span.End
                        : Span.Start ),
                    ParentLineElement.ScreenY - FROM_TOP,
                    width,
                    FROM_TOP );
            }
        }

        /// <summary>
        /// Pads 100 pixels on each side to cover the labels drawn outside the bar, and extends
        /// upward by SIDE_TICK_H plus FROM_TOP; a bar at (50, 90, 30, 10) gives (-50, 78, 230, 22),
        /// keeping the same bottom.
        /// </summary>
        public Rectangle DirtyRect
        {
            get
            {
                Rectangle rect = ScreenRect;
                return new Rectangle (
                    rect.X - 100,
                    rect.Y - SIDE_TICK_H - FROM_TOP,
                    rect.Width + 200,
                    rect.Height + SIDE_TICK_H + FROM_TOP );
            }
        }

        #region Constructors

        public RunnerElement ( LineElement parentLine )
        {
            ParentLineElement = parentLine;
            stage = parentLine.Parent;
            // The cast throws if the stage's controller does not implement IMultiMapController.
            bias  = ((IMultiMapController)stage.ParentController).GetCoordinateBias ();
        }

        #endregion

        public void Render ( GraphicsDX g, MultiMapStageAssets assets )
        {
            if (Span == null || Span.IsEmpty) return;

            Rectangle screenRect = ScreenRect;

            // A span narrower than one pixel still draws as a one-pixel bar.
            if (screenRect.Width <= 0) screenRect.Width = 1;

            int renderWidth = ParentLineElement.Parent.RenderWidth;

            // Only the fill uses the rectangle returned by SafeRectH; the side ticks and labels
            // below use the unadjusted screenRect.
            Rectangle visibleRect = screenRect.SafeRectH ( ParentLineElement.Parent.OffsetX * -1 + renderWidth / 2, renderWidth );
            g.DrawFilledRectangle ( assets.RunnerOutlinePen,
                                    isHighlighted
                                        ? assets.RunnerFillBrushHigh
                                        : assets.RunnerFillBrush,
                                    visibleRect );
            if (isHighlighted)
            {
                // Each tick is drawn one pixel inside its bar edge and rises SIDE_TICK_H above the
                // bar's top.
                g.DrawLine ( assets.RunnerSidePen, screenRect.X + 1, screenRect.Y - SIDE_TICK_H, screenRect.X + 1, screenRect.Bottom );
                g.DrawLine ( assets.RunnerSidePen, screenRect.Right - 1, screenRect.Y - SIDE_TICK_H, screenRect.Right - 1, screenRect.Bottom );
            }

            // The first label ends one pixel left of the bar and the second starts one pixel right
            // of it; inversion swaps Left and Right so each label shows the value at its screen
            // side. With Left 1000, Right 2500 and bias 10, a non-inverted line shows 1,010 and
            // 2,510.
            if (stage.RunnerUpdated || isHighlighted)
            {
                g.DrawString (
                    ( ParentLineElement.IsInverted
                        ? Span.Right + bias
                        : Span.Left + bias ).ToString ( "N0" ),
                    MultiMapStageAssets.RUNNER_FONT,
                    assets.RunnerTextBrush,
                    screenRect.X - 1, screenRect.Y + LABEL_SHIFT_Y,
                    new GraphicsDX.StringRenderOptions { HorizontalAlignment = StringAlignment.Far } );
                g.DrawString (
                    ( ParentLineElement.IsInverted
                        ? Span.Left + bias
                        : Span.Right + bias ).ToString ( "N0" ),
                    MultiMapStageAssets.RUNNER_FONT,
                    assets.RunnerTextBrush,
                    screenRect.Right + 1, screenRect.Y + LABEL_SHIFT_Y,
                    new GraphicsDX.StringRenderOptions { HorizontalAlignment = StringAlignment.Near } );
            }
        }

        public enum EdgeHit { None, Left, Right };

        /// <summary>
        /// Rectangle.Contains includes the top and left edges but excludes the right and bottom
        /// ones.
        /// </summary>
        public bool IsHit ( Point p )
        {
            return ScreenRect.Contains ( p );
        }

        public EdgeHit IsEdgeHit ( Point p )
        {
            Rectangle r = ScreenRect;

            // Rows on the bar's top and bottom edges are not counted as edge hits.
            if (( p.Y > r.Y ) && ( p.Y < r.Bottom ))
            {
                // A hit needs X within two pixels of the edge, so with r.X at 50 the X values 48
                // to 52 match; Left is tested first and wins when a narrow bar puts a point near
                // both edges.
                if (( p.X < r.X + SENSITIVITY_W ) && ( p.X > r.X - SENSITIVITY_W ))
                    return EdgeHit.Left;

                if (( p.X < r.Right + SENSITIVITY_W ) && ( p.X > r.Right - SENSITIVITY_W ))
                    return EdgeHit.Right;
            }

            return EdgeHit.None;
        }

        /// <summary>
        /// Only sets the flag; the change shows on the next Render.
        /// </summary>
        public void Highlight ()
        {
            isHighlighted = true;
        }

        public void UnHighlight ()
        {
            isHighlighted = false;
        }
    }
}
