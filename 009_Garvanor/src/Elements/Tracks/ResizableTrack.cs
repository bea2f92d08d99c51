/*
 * Base for tracks whose width follows their content. Render frames the subclass drawing: it
 * computes InnerRect, calls RenderContents, draws the light grey edge lines, overlays the
 * highlight when the model is highlighted, and finally calls RenderOverBoundaries for drawing that
 * must sit above all of that.
 */
using System.Drawing;
using System.Windows.Forms;
using LandaNor.EngineLib;
using Qualara.GUI;

namespace Garvanor.Elements.Tracks {
    public abstract class ResizableTrack : Track {

        public const int MIN_RESIZABLE_WIDTH = 15;

        /// <summary>
        /// Accounts for some padding if the rest of the contents are hidden even though the track is resizable
        /// </summary>
        public int ContentWidth { get; set; }

        protected AbstractBaseElement HighlightedElement;

        /// <summary>
        /// Valid only during Render, where it is set before RenderContents runs.
        /// </summary>
        protected Rectangle InnerRect;

        protected ResizableTrack(RectangleF rect) : base(rect) {
            Height = rect.Height;
            BackBrush = Brushes.White;
        }

        public int MaxWidth {
            get { return ContentWidth; }
        }

        protected override void RenderNoDataLabel(Graphics g, Color? backgroundColor = null) {
            // An empty track reports zero content width.
            ContentWidth = 0;
            base.RenderNoDataLabel(g, backgroundColor);
        }

        
        public override void Render(PaintEventArgs args) {
            Graphics g = args.Graphics;
            Rectangle r = ScreenRect.SafeRectV();
            // Skips all drawing, both hooks included, when the clip does not touch the track.
            if (!args.ClipRectangle.IntersectsWith(r)) {
                return;
            }
            // Leaves 2 px on the right for the double edge and 1 px at the bottom.
            InnerRect = new Rectangle(r.X, r.Y, r.Width - 2, r.Height - 1);
            RenderContents(args);

            // Container edge
            g.DrawLine(Pens.LightGray, InnerRect.Left, InnerRect.Y, InnerRect.Left, InnerRect.Bottom);
            g.DrawLine(Pens.LightGray, InnerRect.Right, InnerRect.Y, InnerRect.Right, InnerRect.Bottom);
            g.DrawLine(Pens.LightGray, InnerRect.Right + 2, InnerRect.Y, InnerRect.Right + 2, InnerRect.Bottom);

            if (Model.IsHighlighted) {
                g.FillRectangle(Globals.BrushTrackHighlight, r);
            }

            RenderOverBoundaries(args);
        }

        protected virtual void RenderContents(PaintEventArgs args) {
        }

        protected virtual void RenderOverBoundaries(PaintEventArgs args) {
        }

        /// <summary>
        /// Lets subclasses call the Track drawing directly, without the frame this class adds.
        /// </summary>
        protected void BaseRenderPassThrough(PaintEventArgs args) {
            base.Render(args);
        }
    }
}
