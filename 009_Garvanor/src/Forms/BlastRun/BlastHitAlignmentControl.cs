/*
 * Lays out and paints one blast hit: a bar for the aligned sequence near the top, a genome axis
 * lower down, and one element per HSP with a rectangle on each plus a ribbon joining them. Model
 * selection events drive Populate, which rebuilds the elements, picks the aligned-sequence
 * direction and colors, then calls CreateBrushes and ReScale. ReScale turns the control size into
 * pixel geometry and positions the elements, and Render paints them in layers. The elements call
 * back into AlignedSeqToScreen, GenomeToScreen, AlignedSeqTop, AlignedSeqHeight and
 * MaxGenomeHeight, so ReScale must set that geometry before PositionElements runs. Mouse move and
 * click hit-test the elements to set highlight and selection, and a click writes the selection
 * back to the model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using NorveRel.CommonModels;
using NorveRel.Plate;
using NorveRel.QuantModels;

namespace Garvanor.Forms.BlastRun
{
    /// <summary>
    /// A control that displays a blast hit -- that is, a set of HSPs from a single query hitting a single target sequence --
    /// aligned against a genomic target.
    /// </summary>
    [Description("Displays a blast hit (i.e. a set of HSPs) aligned against the genome.")]
    public class BlastHitAlignmentControl : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>
        /// AL_SEQ_MARGIN_V is both the top y of the aligned-sequence bar and the cap on its height;
        /// GENOME_HOVER_V is the gap between the genome axis and each HSP box.
        /// </summary>
        public const int AL_SEQ_MARGIN_V = 50;
        public const int GENOME_HOVER_V = 5;
        public const int GENOME_THICKNESS = 8;

        private IContainer components = null;

        #region Properties
        /// <summary>
        /// Set by ReScale to a tenth of the control height, clamped to 5..80; elements scale their
        /// height against it and the genome label is placed below it.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)] 
        public int MaxGenomeHeight { get; private set; }

        /// <summary>
        /// Runs from 0 to the sequence length, or from the length back to 0 when most HSPs are
        /// flipped; it is (0,1) when the model has no aligned sequence.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)] 
        public Interval AlignedSeqSpan { get; private set; }
        /// <summary>
        /// Union of every HSP's genome span, built in Populate; GenomeToScreen maps positions
        /// relative to its Left.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)] 
        public Interval GenomeSpan { get; private set; }

        /// <summary>
        /// Genome pixel extents, set by ReScale; genomeWidthPix is always genomeRightX minus
        /// genomeLeftX.
        /// </summary>
        private int genomeLeftX;
        private int genomeRightX;
        private int genomeWidthPix;
        private int genomeAxisY;
        private Rectangle alignedSeqRect;

        /// <summary>
        /// Sorted by genome start after Populate; hit tests take the first match, so where elements
        /// overlap the one starting earlier on the genome wins.
        /// </summary>
        private readonly IList<BlastDetailsHspElement> elements;

        private Brush alignedSeqBrush;
        private Brush alignedSeqTextBrush;
        private Pen alignedSeqPen;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)] 
        public bool SpinnerVisible
        {
            get { return this.spinner != null && this.spinner.Visible; }
            // Enabled is toggled even while the spinner does not exist yet, so the control is
            // disabled whenever the spinner is requested.
            set
            {
                if(this.spinner != null)
                    this.spinner.Visible = value;
                this.Enabled = !value;
            }
        }
        private TransparentSpinnerOverlay spinner;

        /// <summary>
        /// The element under the mouse; each element compares itself with this and with
        /// SelectedElement to decide how to draw.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        internal BlastDetailsHspElement HighlightedElement { get; private set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        internal BlastDetailsHspElement SelectedElement { get; private set; }

        private BlastAlignmentModel _model;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public BlastAlignmentModel Model
        {
            get { return _model; }
            set
            {
                // Returning on the same instance keeps the handler from being attached twice;
                // assigning a model does not build elements until it raises SelectionChanged.
                if (_model == value) return;

                DetachEvents(_model);
                this._model = value;
                AttachEvents(_model);
            }
        } 
        #endregion

        /// <summary>
        /// How many pixels below the bottom of the box to draw the single arrow
        /// </summary>
        internal int BottomSelectionArrowOffset { get { return 5; } }

        public BlastHitAlignmentControl()
        {
            InitializeComponent();

            this.elements = new List<BlastDetailsHspElement>();
            this.spinner = null;

            // Painting goes to an off-screen buffer first, so repeated Invalidate calls on mouse
            // move do not flicker.
            this.DoubleBuffered = true;
        }

        private void AttachEvents(BlastAlignmentModel model)
        {
            if (model == null)
                return;

            model.SelectionChanged += model_SelectionChanged;
        }

        private void DetachEvents(BlastAlignmentModel model)
        {
            if (model == null)
                return;

            model.SelectionChanged -= model_SelectionChanged;
        }

        private void model_SelectionChanged(object sender, BlastSelectEventArgs e)
        {
            if (Model == null)
                return;

            // A hit or map change rebuilds every element; an HSP change only looks up the matching
            // element by Id, done after any rebuild so it finds the new elements.
            if ((e.ChangedItems & (BlastSelectEventArgs.Items.Hit | BlastSelectEventArgs.Items.Map)) > 0)
                Populate();
            if ((e.ChangedItems & BlastSelectEventArgs.Items.Hsp) > 0)
                this.SelectedElement = Model.SelectedHsp == null ? null : this.elements.FirstOrDefault(el => el.Hsp.Id == Model.SelectedHsp.Id);

            Invalidate();
        }

        private void BlastHitAlignmentControl_Load(object sender, EventArgs e)
        {
            // Created at Load because it needs the containing form; until then the spinner stays
            // null.
            this.spinner = this.CreateSpinnerOverlay(FindForm());
            this.spinner.AutoCenter = false;
        }
        private void BlastHitAlignmentControl_Paint(object sender, PaintEventArgs e)
        {
            Render(e.Graphics);
        }
        private void BlastHitAlignmentControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.elements == null)
                return;

            // The cursor and repaint change only when the hovered element differs from the current
            // one.
            BlastDetailsHspElement el = this.elements.FirstOrDefault(x => x.ContainsPoint(e.Location));
            if (el != this.HighlightedElement)
            {
                this.HighlightedElement = el;
                Invalidate();
                this.Cursor = (this.HighlightedElement == null) ? Cursors.Default : Cursors.Hand;
            }
        }
        private void BlastHitAlignmentControl_MouseClick(object sender, MouseEventArgs e)
        {
            if (this.Model == null || this.elements == null)
                return;

            // Clicking empty space clears the selection here and in the model.
            this.SelectedElement = elements.FirstOrDefault(x => x.ContainsPoint(e.Location));
            this.Model.SelectedHsp = (this.SelectedElement == null) ? null : this.SelectedElement.Hsp;
            Invalidate();
        }

        /// <summary>
        /// Populates itself based on the <see cref="Model"/>'s <see cref="BlastAlignmentModel.BlastRun"/>, 
        /// <see cref="BlastAlignmentModel.SelectedHit"/>, and <see cref="BlastAlignmentModel.SelectedMap"/>
        /// </summary>
        private void Populate()
        {
            if (this.Model == null)
                return;

            int numFlips = 0;
            int maxAlignedSeqR = 0;
            this.GenomeSpan = new Interval();

            // Ids are captured before clearing so selection and hover survive a rebuild when an
            // HSP with the same Id reappears.
            NumId selectedHspId = (SelectedElement == null) ? NumId.INVALID_ID : SelectedElement.Hsp.Id;
            NumId hoverHspId = (HighlightedElement == null) ? NumId.INVALID_ID : HighlightedElement.Hsp.Id;

            this.elements.Clear();
            this.SelectedElement = null;
            this.HighlightedElement = null;

            if (this.Model.SelectedHit != null)
            {
                foreach (BlastHspBase hsp in this.Model.SelectedHit.Hsps)
                {
                    // Growing by left and right bounds lets GenomeSpan cover HSPs on either
                    // strand.
                    this.GenomeSpan.GrowOri(new Interval(hsp.GenomeSpan.Left, hsp.GenomeSpan.Right));

                    if (hsp.AlignedSequenceSpan != null)
                    {
                        // Counts HSPs whose aligned sequence runs opposite to their genome span;
                        // this vote picks the aligned bar's direction.
                        if (hsp.AlignedSequenceSpan.IsDir != hsp.GenomeSpan.IsDir)
                            numFlips++;

                        // Furthest aligned position, used as the sequence length when the model
                        // has none.
                        maxAlignedSeqR = Math.Max(maxAlignedSeqR, hsp.AlignedSequenceSpan.Right);
                    }

                    BlastDetailsHspElement el = new BlastDetailsHspElement(hsp) { Parent = this };
                    if (el.Hsp.Id == selectedHspId)
                        SelectedElement = el;
                    if(el.Hsp.Id == hoverHspId)
                        HighlightedElement = el;

                    this.elements.Add(el);
                }
                this.elements.Sort((e1,e2) => e1.Hsp.GenomeSpan.Left.CompareTo(e2.Hsp.GenomeSpan.Left));
            }

            // Example: 5 elements with 3 flips gives 3 > 5/2 = 2, so the bar runs backward; 4
            // elements with 2 flips gives 2 > 2 false, so it runs forward. The count includes HSPs
            // with no aligned span.
            if (this.Model.AlignedSeq != null)
            {
                //we go backward if more elements are reverse-oriented than forward-oriented
                if (numFlips > this.elements.Count / 2)
                    this.AlignedSeqSpan = new Interval(Model.AlignedSeq.Length ?? maxAlignedSeqR, 0);
                else
                    this.AlignedSeqSpan = new Interval(0, Model.AlignedSeq.Length ?? maxAlignedSeqR);
            }
            else
                this.AlignedSeqSpan = new Interval(0, 1);
            // Colors come from the strand's palette by sorted index across all elements, e.g. a
            // forward HSP at index 5 gets DIR_COLORS[1].
            for (int i = 0; i < this.elements.Count; i++)
            {
                BlastDetailsHspElement el = this.elements[i];
                Color[] hspRot = (el.Hsp.GenomeSpan.IsDir ? BlastDetailsHspElement.DIR_COLORS : BlastDetailsHspElement.OPP_COLORS);
                el.SetColor(hspRot[i % hspRot.Length]);
            }

            CreateBrushes();
            ReScale();
        }

        private void CreateBrushes()
        {
            // Old brushes are disposed before replacement; the pens are stock Pens and are not
            // disposed.
            if (this.alignedSeqBrush != null)
                this.alignedSeqBrush.Dispose();
            if (this.alignedSeqTextBrush != null)
                this.alignedSeqTextBrush.Dispose();

            if (AlignedSeqSpan.IsDir)
            {
                this.alignedSeqBrush = new SolidBrush(Color.FromArgb(204, 255, 204));
                this.alignedSeqTextBrush = new SolidBrush(Color.DarkGreen);
                this.alignedSeqPen = Pens.DarkGreen;
            }
            else if (AlignedSeqSpan.Ori == ORI.OPP)
            {
                this.alignedSeqBrush = new SolidBrush(Color.FromArgb(255, 204, 204));
                this.alignedSeqTextBrush = new SolidBrush(Color.DarkRed);
                this.alignedSeqPen = Pens.DarkRed;
            }
            else
            {
                this.alignedSeqBrush = new SolidBrush(Color.FromArgb(204, 204, 204));
                this.alignedSeqTextBrush = new SolidBrush(Color.DimGray);
                this.alignedSeqPen = Pens.DimGray;
            }
        }

        /// <summary>
        /// Geometry is updated before the base raises SizeChanged, so subscribers see the new
        /// layout.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            ReScale();
            base.OnSizeChanged(e);
        }

        private void ReScale()
        {
            // Without an aligned sequence no geometry is computed; without a run or map the
            // geometry is set but the elements are not positioned.
            if (Model == null || Model.AlignedSeq == null)
                return;

            const int BOT_MARGIN = 10;

            int width = this.Width;
            int height = this.Height;

            int half = height/2;
            int tenth = height/10;

            int c = width/10;

            // Example at 609x317: tenth = 31, MaxGenomeHeight = 31, genomeAxisY = max(158,
            // 317-62-10) = 245, c = 60, genome spans x 60..549 (489 px).
            this.MaxGenomeHeight = Math.Min(BlastDetailsHspElement.MAX_ELEMENT_HEIGHT, Math.Max(BlastDetailsHspElement.MIN_ELEMENT_HEIGHT, tenth));
            // The axis leaves room for two maximum-height boxes plus the margin below it, but
            // never sits above the vertical middle.
            this.genomeAxisY = Math.Max(half, this.Height - MaxGenomeHeight*2 - BOT_MARGIN);

            this.genomeLeftX = c;
            this.genomeRightX = width-c;
            this.genomeWidthPix = genomeRightX - genomeLeftX;

            int alSeqLeft = c;

            int alSeqRight = width - alSeqLeft;

            int alSeqHeight = Math.Min(AL_SEQ_MARGIN_V, Math.Max(BlastDetailsHspElement.MIN_ELEMENT_HEIGHT, tenth));

            // The +1 makes the bar 490 px wide in the 609 px example, reaching one pixel past
            // genomeRightX.
            this.alignedSeqRect = new Rectangle(alSeqLeft, AL_SEQ_MARGIN_V, alSeqRight-alSeqLeft+1, alSeqHeight);

            if (Model.BlastRun == null || Model.SelectedMap == null)
                return;
            PositionElements();

            Invalidate();
        }

        /// <summary>
        /// Example: span (0,1000) and bar x 60 width 490; position 250 maps to 250*490/1000 + 60 =
        /// 182 forward, or 550 - 122 = 428 when reversed.
        /// </summary>
        public Interval AlignedSeqToScreen(Interval span)
        {
            // Uses 64-bit products so long sequences times the pixel width do not overflow; the
            // reverse branch below does the same.
            if (AlignedSeqSpan.IsDir)
                return new Interval(
                    (int)(((long)span.Start * this.alignedSeqRect.Width) / AlignedSeqSpan.Length + this.alignedSeqRect.Left),
                    (int)(((long)span.End * this.alignedSeqRect.Width) / AlignedSeqSpan.Length + this.alignedSeqRect.Left));
            else
                return new Interval(
                    this.alignedSeqRect.Right - (int)(((long)span.Start * this.alignedSeqRect.Width) / AlignedSeqSpan.Length),
                    this.alignedSeqRect.Right - (int)(((long)span.End * this.alignedSeqRect.Width) / AlignedSeqSpan.Length));
        }

        /// <summary>
        /// Example: GenomeSpan Left 10000, Length 5000, width 489, left 60; position 12500 maps to
        /// 2500*489/5000 + 60 = 304, truncated.
        /// </summary>
        public Interval GenomeToScreen(Interval span)
        {
            return new Interval(
                (int)(((long)(span.Start - GenomeSpan.Left) * this.genomeWidthPix) / GenomeSpan.Length + this.genomeLeftX),
                (int)(((long)(span.End - GenomeSpan.Left) * this.genomeWidthPix) / GenomeSpan.Length + this.genomeLeftX));
        }


        /// <summary>
        /// Read by each element when it builds its aligned-sequence rectangle.
        /// </summary>
        public int AlignedSeqTop { get { return alignedSeqRect.Top; } }
        public int AlignedSeqHeight
        {
            get { return alignedSeqRect.Height; }
        }

        private void PositionElements()
        {
            foreach (BlastDetailsHspElement el in this.elements)
            {
                // Height must come first because GenomeY depends on it, and CalculateRectangles
                // then reads GenomeY.
                el.CalculateHeight();
                // Forward boxes sit above the axis with their bottom 5 px clear of it, reverse
                // boxes start 5 px below; with axis 245 and height 20, forward top is 220 and
                // reverse top is 250.
                el.GenomeY = el.Hsp.GenomeSpan.IsDir ? (genomeAxisY - GENOME_HOVER_V - el.Height) : (genomeAxisY + GENOME_HOVER_V);
                el.CalculateRectangles();
            }
        }

        public void Render(Graphics g)
        {
            if (this.spinner != null && this.spinner.Visible)
                this.spinner.CenterPoint = new Point(this.Width - this.spinner.Width, this.spinner.Width); 
            if (Model == null || this.alignedSeqBrush == null || this.AlignedSeqSpan == null || Model.AlignedSeq == null)
                return;

            Rectangle inflatedAlSeqRect = this.alignedSeqRect;
            // Shrinks the bar 5 px at top and bottom, e.g. height 31 becomes 21.
            inflatedAlSeqRect.Inflate(0, -5);
            g.DrawFilledRectangle(this.alignedSeqPen, this.alignedSeqBrush, inflatedAlSeqRect);

            StringBuilder nameBuilder = new StringBuilder();
            if(Model.Details.BlastRun != null)
                switch (Model.Details.BlastRun.SequenceType)
                {
                    case NorveRel.Plate.SequenceType.Protein:
                        nameBuilder.Append("Protein: ");
                        break;
                    case NorveRel.Plate.SequenceType.Nucleotide:
                        nameBuilder.Append("Transcript: ");
                        break;
                }
            nameBuilder.Append(Model.AlignedSeq.Accession ?? Model.AlignedSeq.Name);

            string name = nameBuilder.ToString();
            SizeF nameSize = g.MeasureString(name, this.Font);
            // The label sits 5 px above the bar, right-aligned when forward and left-aligned
            // otherwise.
            int y = (int)(alignedSeqRect.Top - nameSize.Height - 5);
            Rectangle arrow = new Rectangle();
            int x;
            if (this.AlignedSeqSpan.IsDir)
            {
                // The arrow is twice as wide as the bar is tall, 5 px past the end the sequence
                // runs toward; with no orientation it stays empty and is not drawn.
                arrow = new Rectangle(inflatedAlSeqRect.Right + 5, inflatedAlSeqRect.Top, inflatedAlSeqRect.Height * 2, inflatedAlSeqRect.Height);
                x = (int)(this.alignedSeqRect.Right - nameSize.Width);
            }
            else if (this.AlignedSeqSpan.Ori == ORI.OPP)
            {
                arrow = new Rectangle(inflatedAlSeqRect.Left- 5 - inflatedAlSeqRect.Height * 2, inflatedAlSeqRect.Top, inflatedAlSeqRect.Height * 2, inflatedAlSeqRect.Height);
                x = this.alignedSeqRect.X;
            }
            else
            {
                x = this.alignedSeqRect.X;
            }
            if(!arrow.IsEmpty)
                g.FillArrowRectangle(this.alignedSeqPen, this.alignedSeqBrush, arrow, inflatedAlSeqRect.Height/3, this.AlignedSeqSpan.IsDir);
            g.DrawString(name, this.Font, this.alignedSeqTextBrush, x, y);

            int maxGenomeWidthPix = Width/20;
            // The axis overhangs each end by Width/20 (30 px at width 609) and is
            // GENOME_THICKNESS/2 tall, lying just above genomeAxisY.
            Rectangle genomeAxisRect = new Rectangle(
                this.genomeLeftX - maxGenomeWidthPix, this.genomeAxisY - GENOME_THICKNESS/2,
                this.genomeWidthPix + maxGenomeWidthPix * 2, GENOME_THICKNESS/2);
            
            IMapItem selectedMap = Model.SelectedMap;
            if (selectedMap != null)
            {
                string genomeText = "Genome: " + selectedMap.MapSetName;
                if (!string.IsNullOrEmpty(selectedMap.MapName))
                {
                    if (!string.IsNullOrEmpty(genomeText))
                        genomeText += " ";
                    genomeText += selectedMap.MapName;
                }

                SizeF genomeTextSize = g.MeasureString(genomeText, this.Font);
                // Placed MaxGenomeHeight plus 13 px below the axis so it clears the reverse-strand
                // boxes.
                g.DrawString(genomeText, this.Font, Brushes.Black, (int)(genomeAxisRect.Right - genomeTextSize.Width), genomeAxisRect.Bottom + MaxGenomeHeight + 5+1+5+2);
            }

            // Paint order is reverse boxes, then the axis over their ribbons, then forward boxes,
            // then selected and highlighted last so they stay on top.
            foreach (BlastDetailsHspElement el in this.elements.Where(el => !el.Hsp.GenomeSpan.IsDir && el != HighlightedElement && el != SelectedElement))
                el.Render(g);

            g.FillArrowRectangle(null, Brushes.Black, genomeAxisRect, 2, true);

            foreach (BlastDetailsHspElement el in this.elements.Where(el => el.Hsp.GenomeSpan.IsDir && el != HighlightedElement && el != SelectedElement))
                el.Render(g);

            if (SelectedElement != null)
                SelectedElement.Render(g);
            // Skipping a highlighted element that is also selected avoids drawing its translucent
            // fill twice.
            if (HighlightedElement != null && HighlightedElement != SelectedElement)
                HighlightedElement.Render(g);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires Load, Paint, MouseClick and MouseMove; without this none of the handlers above
        /// would run.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BlastHitAlignmentControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "BlastHitAlignmentControl";
            this.Size = new Size(609, 317);
            this.Load += new EventHandler(this.BlastHitAlignmentControl_Load);
            this.Paint += new PaintEventHandler(this.BlastHitAlignmentControl_Paint);
            this.MouseClick += new MouseEventHandler(this.BlastHitAlignmentControl_MouseClick);
            this.MouseMove += new MouseEventHandler(this.BlastHitAlignmentControl_MouseMove);
            this.ResumeLayout(false);
        }
    }
}
