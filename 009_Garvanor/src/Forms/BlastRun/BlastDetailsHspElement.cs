using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using NorveRel.CommonModels;
using NorveRel.QuantModels;
using Garvanor.Elements.Tracks;

namespace Garvanor.Forms.BlastRun
{
    //This class defines the rendering & layout of a single HSP within a BlastHitAlignmentControl
    internal class BlastDetailsHspElement
    {
        /// <summary>
        /// Lower bound for an element's height; the constructor starts one pixel above it and the
        /// layout clamps scaled heights to it.
        /// </summary>
        public const int MIN_ELEMENT_HEIGHT = 5;
        public const int MAX_ELEMENT_HEIGHT = 80;
        /// <summary>
        /// Alpha for the box fill and the highlight fill, so the direction pattern and overlapping
        /// boxes stay visible.
        /// </summary>
        public const int GENOME_ALPHA = 128;
        /// <summary>
        /// Ribbons use a lower alpha than the boxes, so crossing ribbons do not hide the boxes they
        /// join.
        /// </summary>
        public const int RIBBON_ALPHA = 64;
        public const int SELECTION_TRIANGLE_SIZE = 5;
        public const int SELECTION_TRIANGLE_OFFSET = 2;

        /// <summary>The HSP that is being rendered by this <see cref="BlastDetailsHspElement"/></summary>
        public readonly NorveRel.Plate.BlastHspBase Hsp;

        /// <summary>The <see cref="BlastHitAlignmentControl"/> control to which this element belongs</summary>
        public BlastHitAlignmentControl Parent;

        /// <summary>The rectangle representing the HSP's <see cref="NorveRel.Plate.BlastHspBase.AlignedSequenceSpan"/></summary>
        private Rectangle alignedSeqRect = Rectangle.Empty;
        /// <summary>The rectangle representing the HSP's <see cref="NorveRel.Plate.BlastHspBase.GenomeSpan"/></summary>
        private Rectangle genomeRect = Rectangle.Empty;
        /// <summary>The path that connects the <see cref="AlignedSeqRect"/> and the <see cref="GenomeRect"/></summary>
        private GraphicsPath ribbonPath;
        /// <summary>Brush for filling in the element rectangles (<see cref="alignedSeqRect"/> and <see cref="genomeRect"/>)</summary>
        private Brush fillBrush;
        /// <summary>Brush for filling in the <see cref="ribbonPath"/></summary>
        private Brush ribbonBrush;
        /// <summary>Brush for rendering highlighted elements</summary>
        private Brush highlightBrush;
        /// <summary>Pen for outlining the various parts of this element</summary>
        private Pen outlinePen;
        /// <summary>Brush for rendering the selection triangles</summary>
        private Brush triangleFillBrush;


        /// <summary>The rendering color for this element (distinct from the fill and ribbon brush colors)</summary>
        private Color color = Color.Empty;

        /// <summary>The y-coordinate of the top edge of the <see cref="GenomeRect"/></summary>
        public int GenomeY { get; set; }
        /// <summary>The height of the <see cref="GenomeRect"/></summary>
        public int Height { get; set; }

        /// <summary><c>true</c> if this element is currently highlighted</summary>
        public bool IsHighlighted { get { return Parent != null && Parent.HighlightedElement == this; } }
        /// <summary><c>true</c> if this element is currently selected</summary>
        public bool IsSelected { get { return Parent != null && Parent.SelectedElement == this; } }

        /// <summary>
        /// The element has no colour or brushes until SetColor runs, and Render draws nothing until
        /// then.
        /// </summary>
        public BlastDetailsHspElement(NorveRel.Plate.BlastHspBase hsp)
        {
            this.Hsp = hsp;
            this.Height = MIN_ELEMENT_HEIGHT + 1;
            this.GenomeY = 0;

            this.color = Color.Empty;
        }

        /// <summary>
        /// Brushes are replaced on each call; the highlight brush is always gold whatever colour is
        /// passed.
        /// </summary>
        public void SetColor(Color newColor)
        {
            this.color = newColor;
            this.triangleFillBrush = new SolidBrush(newColor);
            this.fillBrush = new SolidBrush(Color.FromArgb(GENOME_ALPHA, newColor));
            this.ribbonBrush = new SolidBrush(Color.FromArgb(RIBBON_ALPHA, newColor));
            this.highlightBrush = new SolidBrush(Color.FromArgb(GENOME_ALPHA, Color.Gold));
            this.outlinePen = new Pen(newColor);
        }

        /// <summary>
        /// Callers get the SafeRectH form, while hit testing and drawing use the raw rectangles.
        /// </summary>
        public Rectangle AlignedSeqRect { get { return alignedSeqRect.SafeRectH(); } }
        public Rectangle GenomeRect { get { return genomeRect.SafeRectH(); } }

        /// <summary>
        /// Calculates the <see cref="AlignedSeqRect"/> and <see cref="GenomeRect"/> based on the <see cref="NorveRel.Plate.BlastHspBase.AlignedSequenceSpan"/> 
        /// and <see cref="NorveRel.Plate.BlastHspBase.GenomeSpan"/> (respectively)
        /// </summary>
        public void CalculateRectangles()
        {
            // An HSP without a usable aligned-sequence span gets no sequence box and no ribbon,
            // only its genome box.
            if (this.Hsp.AlignedSequenceSpan != null && this.Hsp.AlignedSequenceSpan.IsValid)
            {
                Interval alSeqSpan = this.Parent.AlignedSeqToScreen(this.Hsp.AlignedSequenceSpan);
                this.alignedSeqRect = new Rectangle(alSeqSpan.Left, this.Parent.AlignedSeqTop, alSeqSpan.Length, this.Parent.AlignedSeqHeight);
            }
            else
            {
                this.alignedSeqRect = Rectangle.Empty;
                // Clearing the path here keeps an old ribbon from still catching mouse hits after
                // the span became invalid.
                this.ribbonPath = null;
            }

            // GenomeY and Height must be set before this call, because the genome box is built
            // from them.
            Interval genSpan = this.Parent.GenomeToScreen(this.Hsp.GenomeSpan);
            this.genomeRect = new Rectangle(genSpan.Left, this.GenomeY, genSpan.Length, this.Height);
        }

        public bool ContainsPoint(Point pt)
        {
            // A point counts as inside if it falls in either box or the ribbon; the ribbon only
            // counts once Render has built its path.
            return this.alignedSeqRect.Contains(pt) ||
                   this.genomeRect.Contains(pt) ||
                   (this.ribbonPath != null && this.ribbonPath.IsVisible(pt));
        }

        /// <summary>
        /// Renders this <see cref="BlastDetailsHspElement"/> on the specified graphics surface
        /// </summary>
        /// <param name="g">Graphics surface</param>
        public void Render(Graphics g)
        {
            // Guards against rendering before SetColor, when the pen and brushes are still null.
            if (this.outlinePen == null || this.color.IsEmpty)
            {//This should never happen with a proper rendering workflow, but just incase someone has forgetton to 
             //set the color or created a brush...
                return;
            }

            // Read once so the marker step below matches the state at the start of this render.
            bool isSelected = IsSelected;

            Brush brush, ribbonBrush;
            Color color;
            // A highlighted element draws box and ribbon with the same gold brush, with a darker
            // gold for the direction pattern.
            if (IsHighlighted)
            {
                color = Color.DarkGoldenrod;
                brush = ribbonBrush = highlightBrush;
            }
            else
            {
                color = this.color;
                brush = fillBrush;
                ribbonBrush = this.ribbonBrush;
            }

            //draw the aligned seq rectangle
            if (!alignedSeqRect.IsEmpty)
                g.DrawFilledRectangle(this.outlinePen, fillBrush, alignedSeqRect);

            //draw the genome rectangle, filled with the orientation pattern
            FillOriBox(g, genomeRect, this.Hsp.GenomeSpan.IsDir, brush, color, this.outlinePen);

            //do the actual "ribbon" line, which lays between the two rectangles
            if (!alignedSeqRect.IsEmpty)
            {
                //determine the points to use for the ribbon
                int botY = this.alignedSeqRect.Bottom;
                int botX1, botX2;
                // When the HSP runs against the drawn direction of the sequence bar, its corners
                // are swapped so the ribbon crosses over.
                if (this.Hsp.AlignedSequenceSpan.IsDir == Parent.AlignedSeqSpan.IsDir)
                {
                    botX1 = this.alignedSeqRect.Left;
                    botX2 = this.alignedSeqRect.Right;
                }
                else
                {
                    botX1 = this.alignedSeqRect.Right;
                    botX2 = this.alignedSeqRect.Left;
                }
                int topY = this.genomeRect.Top;
                int topX1, topX2;
                // Reverse genome spans swap their top corners too, so a match in both directions
                // gives an uncrossed ribbon.
                if (this.Hsp.GenomeSpan.IsDir)
                {
                    topX1 = this.genomeRect.Left;
                    topX2 = this.genomeRect.Right;
                }
                else
                {
                    topX1 = this.genomeRect.Right;
                    topX2 = this.genomeRect.Left;
                }

                // Points go round the polygon as bottom-left, bottom-right, top-right, top-left,
                // so the uncrossed case gives a trapezoid and the swapped case a bow-tie.
                Point[] ptRibbon = {new Point(botX1, botY), new Point(botX2, botY),
                                    new Point(topX2, topY), new Point(topX1, topY)};

                //create our ribbon path (for hit testing)
                ribbonPath = new GraphicsPath(FillMode.Winding);
                // The path is rebuilt on every render, so hit testing follows the last drawn
                // layout rather than the last layout pass.
                ribbonPath.Reset();
                ribbonPath.AddPolygon(ptRibbon);

                // Only the ribbon is anti-aliased; the boxes stay pixel-aligned.
                using (g.TemporarilySwitchTo(SmoothingMode.HighQuality))
                {
                    //fill the polygon
                    g.FillPolygon(ribbonBrush, ptRibbon);
                    // The ribbon outline is drawn only for the selected or hovered element, to
                    // keep the default view light.
                    if (this.IsSelected || this.IsHighlighted)
                        g.DrawPolygon(this.outlinePen, ptRibbon);
                }
            }

            //draw the markers if needed
            if (isSelected)
            {
                // The upper marker sits above the sequence box and points down at it, and is
                // skipped when there is no sequence box.
                if (!this.alignedSeqRect.IsEmpty)
                    g.FillTriangle(this.triangleFillBrush, new Point((this.alignedSeqRect.Left + this.alignedSeqRect.Right) / 2, this.alignedSeqRect.Top - SELECTION_TRIANGLE_OFFSET),
                                   SELECTION_TRIANGLE_SIZE, DockStyle.Bottom, this.outlinePen);

                // Forward genome boxes sit above the axis, so their lower marker is pushed further
                // down by the parent's offset.
                int yOffset = (this.Hsp.GenomeSpan.IsDir && Parent != null) ? Parent.BottomSelectionArrowOffset : 0;
                g.FillTriangle(this.triangleFillBrush, new Point((this.genomeRect.Left + this.genomeRect.Right) / 2, this.genomeRect.Bottom + SELECTION_TRIANGLE_OFFSET+yOffset),
                               SELECTION_TRIANGLE_SIZE, DockStyle.Top, this.outlinePen);
            }
        }

        /// <summary>
        /// A helper method to render an oriented box, filled with a pattern showing its direction
        /// </summary>
        /// <param name="gr">Graphics surface</param>
        /// <param name="rect"><see cref="Rectangle"/> to draw to</param>
        /// <param name="isDir">If <c>true</c>, draws a rectangle with >'s to indicate forward orientation, otherwise <'s</param>
        /// <param name="fillBrush"><see cref="Brush"/> to use to fill the rectangle</param>
        /// <param name="patternColor"><see cref="Color"/> to use when drawing the direction markers</param>
        /// <param name="outlinePen"><see cref="Pen"/> to use when outlining the rectangle</param>
        private static void FillOriBox(Graphics gr, Rectangle rect, bool isDir, Brush fillBrush, Color patternColor, Pen outlinePen)
        {
            // The old clip is kept and restored at the end, so the pattern clip does not limit
            // later drawing.
            RectangleF oldClip = gr.ClipBounds;
            // The clip is one pixel wider and taller because DrawRectangle draws the right and
            // bottom edges one pixel outside the rectangle.
            gr.SetClip(new Rectangle(rect.X, rect.Y, rect.Width + 1, rect.Height + 1));
            using (Pen p = new Pen(patternColor))
            {
                // Each chevron is as deep as half the box height; for example, a height of 20
                // gives a point 10 pixels ahead of the start.
                int halfHeight = rect.Height / 2;
                int verticalMiddle = rect.Y + halfHeight;

                gr.FillRectangle(fillBrush, rect);

                // For an odd height the lower arm ends one pixel higher so it mirrors the upper
                // arm about the middle.
                int bottom = (rect.Height % 2 == 0 ? rect.Bottom : rect.Bottom - 1);
                if (isDir)
                {
                    // Chevrons repeat every 10 pixels from the leading edge; the clip cuts off any
                    // that run past the box.
                    for (int x = rect.X; x < rect.Right; x += 10)
                    {
                        gr.DrawLine(p, x, rect.Y, x + halfHeight, verticalMiddle);
                        gr.DrawLine(p, x + halfHeight, verticalMiddle, x, bottom);
                    }
                }
                else
                {
                    // Reverse chevrons are drawn from the right edge and point left.
                    for (int x = rect.Right; x > rect.X; x -= 10)
                    {
                        gr.DrawLine(p, x, rect.Y, x - halfHeight, verticalMiddle);
                        gr.DrawLine(p, x - halfHeight, verticalMiddle, x, bottom);
                    }
                }
                gr.DrawRectangle(outlinePen, rect);
            }
            gr.SetClip(oldClip);
        }

        /// <summary>
        /// Calculates the <seealso cref="Height"/> of this element based on its <seealso cref="NorveRel.Plate.BlastHspBase.PercentIdentity"/>
        /// and its <see cref="Parent"/>'s <see cref="BlastHitAlignmentControl.Model"/>'s <see cref="BlastAlignmentModel.BlastRun"/>'s <see cref="NorveRel.Plate.BlastRun.MinPercentIdentity"/> 
        /// </summary>
        public void CalculateHeight()
        {
            // Without a parent or model the height keeps its earlier value.
            if (this.Parent == null || this.Parent.Model == null)
                return;

            // Height grows with percent identity, scaled between the run's minimum identity and
            // the control's MaxGenomeHeight, and is clamped to the element limits.
            this.Height = BlastRunUtils.ScaleByIdentity(this.Hsp.PercentIdentity, this.Parent.MaxGenomeHeight, BlastRunUtils.GetMinIdentity(this.Parent.Model.BlastRun),
                                                        MIN_ELEMENT_HEIGHT, MAX_ELEMENT_HEIGHT);
        }

        /// <summary>The set of colors (in rotation) to use for forward-oriented elements</summary>
        public static readonly Color[] DIR_COLORS = new [] {Color.ForestGreen, Color.LimeGreen, Color.DarkGreen, Color.DarkCyan};
        /// <summary>The set of colors (in rotation) to use for reverse-oriented elements</summary>
        public static readonly Color[] OPP_COLORS = new [] {Color.Red, Color.Firebrick, Color.DarkMagenta, Color.Sienna};
    }

    /// <summary>
    /// Tracks gap positions along a sequence and produces the screen <see cref="Bar"/>s lying between consecutive gaps
    /// </summary>
    internal class GapTracker
    {
        /// <summary>
        /// Maps a nucleotide position to a screen x coordinate.
        /// </summary>
        private readonly Func<int, int> nucToScreen;
        private int lastGapNucs;
        private int boxStartPix;

        public GapTracker(Func<int, int> nucToScreen)
        {
            // Starting values: no gap seen yet, and no box open.
            this.lastGapNucs = int.MinValue;
            this.boxStartPix = int.MaxValue;
            this.nucToScreen = nucToScreen;
        }

        public void Open(int nuc)
        {
            this.boxStartPix = this.nucToScreen(nuc);
        }

        public Bar? AddGap(int nuc)
        {
            Bar? bar = null;
            // Only the first gap in a run of consecutive positions ends a box; later gaps in the
            // same run only move the last-gap marker.
            if (nuc != this.lastGapNucs + 1)
            {
                int gapPix = this.nucToScreen(nuc);
                // For example, a box opened at pixel 40 with a gap at pixel 55 gives a bar 15
                // wide, and the next box starts at 56.
                int widthPix = gapPix - this.boxStartPix;
                // When a gap maps to the same or an earlier pixel than the box start, no bar is
                // produced.
                if (widthPix > 0)
                    bar = new Bar(this.boxStartPix, widthPix, 1);
                this.boxStartPix = gapPix + 1;
            }
            this.lastGapNucs = nuc;
            return bar;
        }

        /// <summary>
        /// Close ends the last box at the given position, then resets the start so a new Open is
        /// needed.
        /// </summary>
        public Bar? Close(int nuc)
        {
            Bar? bar = AddGap(nuc);
            this.boxStartPix = int.MaxValue;
            return bar;
        }
    }
}
