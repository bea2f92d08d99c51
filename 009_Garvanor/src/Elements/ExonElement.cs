/*
 * Draws one exon as a bordered rectangle inside an AnnotMapTrack parent. Its brushes, edge pen and
 * drawing control all come from that parent. When the parent is not an AnnotMapTrack, Render draws
 * nothing and both brushes are null. The name and z-index are fixed, and every overridden setter
 * ignores the value it is given.
 */
using System.Drawing;
using System.Windows.Forms;
using Qualara;
using EvvoLia.Annotation;
using LandaNor.EngineLib;
using Garvanor.Elements.Tracks;

namespace Garvanor.Elements
{
	public class ExonElement : AbstractBaseElement
	{
        /// <summary>
        /// width of annotation bar
        /// </summary>
        public const int WIDTH = 15;

        /// <summary>
        /// if Exon is direct, then exon starts on the left-top and finishes on right-bottom
        /// </summary>
        private readonly bool isDirect;

        public ExonElement(RectangleF rect, bool isDirect) : base(rect)
        {
            this.isDirect = isDirect;
        }

        private AnnotMapTrack Track => this.Parent as AnnotMapTrack;

        /// <summary>
        /// Returns 27 for the direct strand and 0 for the opposite strand.
        /// </summary>
        public static int GetXforStrand(bool isDirect) {
            return isDirect ? 27 : 0;
        }

        public override void Render(PaintEventArgs args)
        {
	        AnnotMapTrack track = this.Track;

	        if (track == null) { return; }

            // Height is scaled by both ScaleY and ParentScaleY, while the top is scaled only by
            // ParentScaleY. Left and width are used unscaled, offset by parentOffset.
            int h = (int)(this.RectInParent.Height * this.ScaleY * this.ParentScaleY);

            Rectangle screenRect = new Rectangle(
				(int)(this.parentOffset.X + this.RectInParent.Left),
				(int)(this.parentOffset.Y + (this.RectInParent.Top * this.ParentScaleY)),
				(int)this.RectInParent.Width, h);

	        args.Graphics.FillRectangle(this.CurrentBrush, screenRect);
	        args.Graphics.DrawRectangle(track.PenElementEdge, screenRect);
        }

        public override string Name { get => "Exon"; set {} }

        public override Brush BackBrush {
            get {
	            AnnotMapTrack track = this.Track;

	            if (track == null) { return null; }

				// Inversion swaps the strand colours, so an inverted direct exon is painted with
				// the opposite-strand brush.
				if (this.IsInverted)
                    return this.isDirect ? track.OppExonBrush : track.DirExonBrush;
                else
                    return this.isDirect ? track.DirExonBrush : track.OppExonBrush;
            }
			set { }
        }

        public override Brush HighlightBrush {
			get {
	            AnnotMapTrack track = this.Track;

	            if (track != null) {
		            return track.BrushElementHighlight;
	            }

	            return null;
            }
            set {}
        }

        public override Control DrawingControl {
            get {
				if (this.Parent != null) { return this.Parent.DrawingControl; }

				return null;
            }
            set { }
        }

        public override int ZIndex { get => 0; set {} }
        
	}
}
