/*
 * Draws a small vertical genotype label for one SnpTrackLane. It appears only while the static
 * ShowAllGenotypes flag is set. The label box sits just below the lane's top, and a line joins it
 * to a black dot at the top centre of the lane's visible area. The box's height is measured from
 * the text on the first render. Clicking it clears lane selection in the owning SnpTrack, then
 * selects this lane and the label. Highlighting is mirrored onto the lane.
 */
using System.Drawing;
using System.Windows.Forms;
using Qualara.GUI;
using LandaNor.EngineLib;
using Garvanor.Elements.Tracks;

namespace Garvanor.Elements
{
	public class GenotypeLabelElement : BaseElement, IHighlightable
	{
		/// <summary>
		/// Static, so it switches rendering on or off for every genotype label at once.
		/// </summary>
		public static bool ShowAllGenotypes;

        public GenotypeLabelElement(string text, SnpTrackLane parentLane)
        {
			this.text = text;
            this.parentLane = parentLane;
            this.Width = LABEL_W;
            this.IsHighlightAllowed = true;
            this.BackBrush = System.Drawing.Brushes.Yellow;
            this.HighlightBrush = System.Drawing.Brushes.Orange;
            this.LeftClick += this.GenotypeLabelElementLeftClick;
        }

		private const int LABEL_W = 13;
        private const int CIRCLE_W = 6;
        private const int LABEL_SHIFT_Y = 10;
        private const int LABEL_SHIFT_X = 1;
        private readonly Font font = Globals.FontLabel;
        private string text;

		/// <summary>
		/// For a visible lane rectangle at X 100, width 40 and Y 20, the anchor is (120, 25).
		/// </summary>
		private Point anchorCenter
		{
			get
			{
				var parentRect = this.parentLane.VisibleScreenRect.SafeRectV();
				return new Point(parentRect.X + parentRect.Width / 2, parentRect.Y + 5);
			}
		}

		private readonly SnpTrackLane parentLane;

		public override Rectangle DirtyRectangle
        {
			get {
				var rect = this.ScreenRect;
				rect.Inflate(2, 2);
				// The dirty area starts at the anchor dot, and its width is twice the inflated
				// label width plus 1. For LABEL_W 13, inflation gives 17, so the width is 35.
				return new Rectangle(this.anchorCenter.X, this.anchorCenter.Y, rect.Width + 1 + rect.Width, rect.Height);
			}
        }

		private void GenotypeLabelElementLeftClick(object sender, MouseEventArgs args)
        {
            if (this.parentLane != null)
            {
                var ptrack = this.parentLane.Parent as SnpTrack;
                ptrack?.UnselectAllLanes();
                this.parentLane.IsSelected = true;
            }
			this.IsSelected = true;
		}
		public override Rectangle ScreenRect
		{
			get
			{
                Rectangle genoRect = this.parentLane.ScreenRect;
                // The lane's top is clamped to at least 14 before the 10-pixel shift. A lane at Y
                // -30 gives a label top of 24; a lane at Y 50 gives 60.
                int labelTopY = LABEL_SHIFT_Y + System.Math.Max(14, this.parentLane.ScreenRect.Y);
                return new Rectangle(
                    genoRect.Left + LABEL_SHIFT_X,
                    labelTopY,
                    LABEL_W,
                    (int) this.Height);
			}
		}

		public override void Render(PaintEventArgs args)
		{
            if (!ShowAllGenotypes) { return; }

            var g = args.Graphics;
            // The text is drawn vertically, so its measured string width becomes the box height.
            // It is measured once, while Height is still zero or less.
            if (this.Height <= 0)
                this.Height = g.MeasureString(this.text, this.font).Width + 4;
			var screenRect = this.ScreenRect;
			g.DrawFilledRectangleWithShadow(Pens.DarkGray, this.IsSelected ? Brushes.YellowGreen : this.CurrentBrush, screenRect,
			                                 3);
            g.FillEllipse(Brushes.Black, this.anchorCenter.X-CIRCLE_W/2, this.anchorCenter.Y-CIRCLE_W/2, CIRCLE_W, CIRCLE_W);
            g.DrawLine(this.IsHighlighted ? Pens.Red : Pens.DarkGray, this.anchorCenter.X, this.anchorCenter.Y, screenRect.X, screenRect.Y);
            g.DrawVerticalString(this.text, this.font, Brushes.Black, screenRect.X, screenRect.Y,
                 true);
		}

		/// <summary>
		/// Unlike Render, this ignores ShowAllGenotypes, draws no shadow, and places the box at the
		/// lane's left edge with no clamp on the top. If it runs before Render, the stored Height
		/// lacks the extra 4 pixels that Render adds.
		/// </summary>
		public Rectangle RenderBack(PaintEventArgs e)
		{
            Graphics g = e.Graphics;
			if (this.Height <= 0)
				this.Height = g.MeasureString(this.text, this.font).Width;
			Rectangle screenRect = this.parentLane.ScreenRect;
            var pt = new Point(screenRect.X, screenRect.Y + LABEL_SHIFT_Y);
			var rect = new Rectangle(pt.X, pt.Y, (int)this.Width, (int)this.Height);
			g.DrawFilledRectangle(Pens.DarkGray, this.IsSelected ? Brushes.YellowGreen : this.CurrentBrush, rect);
            g.FillEllipse(Brushes.Black, this.anchorCenter.X-CIRCLE_W/2, this.anchorCenter.Y-CIRCLE_W/2, 6, 6);
            g.DrawLine(this.IsHighlighted ? Pens.Red : Pens.DarkGray, this.anchorCenter.X, this.anchorCenter.Y, rect.X, rect.Y);
            return rect;
        }

		public override void Highlight()
        {
            base.Highlight();
			this.parentLane.Highlight();
        }

		public override void UnHighlight()
        {
            base.UnHighlight();
            this.parentLane.UnHighlight();
        }
	}

    internal class GenotypeLabelsElement : BaseElement
    {}
}
