/*
 * Lets the user pick an upstream or downstream sequence length with a range track bar and a
 * numeric spin box kept in step, above a drawn gene line and gene box. One end of the range is
 * pinned. In upstream mode its Maximum stays at the bar's limit and the length is Maximum minus
 * Minimum. In downstream mode its Minimum stays at 0 and the length is the Maximum. ClipRange
 * enforces the pinned end while the value changes and whenever SequenceLength is read or written;
 * SequenceLengthChanged fires only when the length really changes.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TorleNex.Common;

namespace LandaNor
{
    [Description("Displays a textbox and a range control that is used to specify upstream/downstream sequence length")]
    public partial class ExtraSequenceControl : XtraUserControl
    {
        /// <summary>
        /// Used only in upstream mode, as the lower bound on the gene column and gene box width.
        /// </summary>
        private int _minGeneBoxSize;
        private const int DEFAULT_GENE_BOX_SIZE = 120;        

        [Description("The minimum size of the gene box, in pixels")]
        [DefaultValue(ExtraSequenceControl.DEFAULT_GENE_BOX_SIZE)]
        public int MinGeneBoxSize
        {
            get
            {
                return _minGeneBoxSize;
            }
            set
            {
                if(_minGeneBoxSize != value)
                {
                    _minGeneBoxSize = value;

                    ResizeGeneBox();
                }
            }
        }

        /// <summary>
        /// Used only in downstream mode: the gene box is inset from labelLength's left edge by this
        /// many pixels and narrowed by the same amount.
        /// </summary>
        private int _geneBoxPadding;
        private const int DEFAULT_GENE_BOX_PADDING = 15;

        [Description("The padding around the gene box, in pixels")]
        [DefaultValue(ExtraSequenceControl.DEFAULT_GENE_BOX_PADDING)]
        public int GeneBoxPadding
        {
            get
            {
                return _geneBoxPadding;
            }
            set
            {
                if(_geneBoxPadding != value)
                {
                    _geneBoxPadding = value;

                    ResizeGeneBox();
                }
            }
        }

        private bool _downstreamMode;

        [Description("If false, show the control in upstream mode")]
        [DefaultValue(false)]
        public bool DownstreamMode
        {
            get
            {
                return _downstreamMode;
            }
            set
            {
                if(_downstreamMode != value)
                {
                    // Read before the mode flips, because the getter interprets the range by mode.
                    // Example: upstream range (4000, 5000) gives 1000. After the flip,
                    // AdjustSequenceLength inside SetMode reads it as downstream, clips it to (0,
                    // 5000) and keeps 5000, so writing 1000 back restores the length.
                    int initialSeqLength = SequenceLength;

                    _downstreamMode = value;                    
                    SetMode();

                    SequenceLength = initialSeqLength;
                }                
            }
        }

        private void SetMode()
        {
            if (_downstreamMode)
            {
                // Downstream: the bar covers columns 1 to 3 and the Gene label moves to column 0,
                // the side where ResizeGeneBox then places the gene box.
                layoutMain.SetColumn(rangeSeqLength, 1);
                layoutMain.SetColumnSpan(rangeSeqLength, 3);

                layoutMain.SetColumn(labelGene, 0);

                labelLength.Text = "Downstream seq. length:";

                labelSeqDescription.Text = "Downstream sequence";
            }
            else
            {
                // Upstream: the bar covers columns 0 to 3 and the Gene label goes to column 3,
                // next to the gene box that ResizeGeneBox puts right of the spin box.
                layoutMain.SetColumn(rangeSeqLength, 0);
                layoutMain.SetColumnSpan(rangeSeqLength, 4);

                layoutMain.SetColumn(labelGene, layoutMain.ColumnCount - 2);

                labelLength.Text = "Upstream seq. length:";

                labelSeqDescription.Text = "Upstream sequence";
            }

            // Both calls read _downstreamMode, so the new mode must already be stored before
            // SetMode runs.
            AdjustSequenceLength();
            ResizeGeneBox();
        }

        private Color _lineColor;
        private Brush lineBrush;
        private Pen linePen;
        private static readonly Color DEFAULT_LINE_COLOR = Color.DimGray;

        [Description("The color of the gene line and the gene box")]
        public Color LineColor
        {
            get
            {
                return _lineColor;
            }
            set
            {
                // Compared by ARGB value, so assigning an equal colour under another name does not
                // recreate the pen and brush.
                if(_lineColor.ToArgb() != value.ToArgb())
                {
                    _lineColor = value;
                    CreateBrushes();
                }
            }
        }

        private const int DEFAULT_MAX_SEQUENCE_LENGTH_NUCS = 5000;
        private int _maxSequenceLengthNucs;

        [Description("The maximum allowed upstream/downstream sequence length")]
        [DefaultValue(ExtraSequenceControl.DEFAULT_MAX_SEQUENCE_LENGTH_NUCS)]
        public int MaxSequenceLengthNucs
        {
            get
            {
                return _maxSequenceLengthNucs;
            }
            set
            {
                if(_maxSequenceLengthNucs != value)
                {
                    // Clamped to at least 1; the stored value, not the requested one, becomes the
                    // upper limit of both the bar and the spin box.
                    _maxSequenceLengthNucs = Math.Max(1, value);

                    AdjustSequenceLength();
                }
            }
        }

        private const int DEFAULT_SEQUENCE_LENGTH = 1000;

        [Description("The sequence length selected by the user")]
        [DefaultValue(ExtraSequenceControl.DEFAULT_SEQUENCE_LENGTH)]
        public int SequenceLength
        {
            get
            {
                // Clipped first, so a range that breaks the pinned end still yields a length that
                // fits the mode.
                TrackBarRange range = rangeSeqLength.Value;

                TrackBarRange clippedRange;
                ClipRange(range, out clippedRange);

                if (_downstreamMode)
                {                    
                    return clippedRange.Maximum;
                }
                else
                {
                    return clippedRange.Maximum - clippedRange.Minimum;
                }
            }
            set
            {
                TrackBarRange seqRange;

                if (_downstreamMode)
                {
                    seqRange = new TrackBarRange(0, value);
                }

                else
                {
                    // Upstream pins the right end: with Maximum 5000 and value 1000 this builds
                    // (4000, 5000).
                    seqRange = new TrackBarRange(rangeSeqLength.Properties.Maximum - value, rangeSeqLength.Properties.Maximum);
                }

                TrackBarRange clippedRange;
                ClipRange(seqRange, out clippedRange);

                // Skips the assignment when the bar already holds this range, so no change event
                // is raised for it.
                if(!Equals(rangeSeqLength.Value, clippedRange))
                {
                    rangeSeqLength.Value = clippedRange;
                }
            }
        }

        public ExtraSequenceControl()
        {
            InitializeComponent();

            // Set through the fields, so the setters' re-layout does not run here; SetMode below
            // applies layout and limits once.
            _minGeneBoxSize = ExtraSequenceControl.DEFAULT_GENE_BOX_SIZE;
            _geneBoxPadding = ExtraSequenceControl.DEFAULT_GENE_BOX_PADDING;
            _lineColor = DEFAULT_LINE_COLOR;
            _maxSequenceLengthNucs = DEFAULT_MAX_SEQUENCE_LENGTH_NUCS;

            // The pen and brush must exist before the first paint, because both paint handlers
            // draw nothing while they are null.
            CreateBrushes();
            panelLine.SetDoubleBuffered();
            panelGene.SetDoubleBuffered();
            // Must run before the length is set, since it applies the bar's Maximum that the
            // upstream setter builds from; the default 1000 then gives (4000, 5000).
            SetMode();

            SequenceLength = DEFAULT_SEQUENCE_LENGTH;
            
            this.Disposed += this_Disposed;
        }

        private void layoutMain_Resize(object sender, EventArgs e)
        {
            ResizeGeneBox();
        }

        private void ResizeGeneBox()
        {
            // The last of the five columns holds the Gene and bp labels and, in upstream mode,
            // sets the gene box width.
            ColumnStyle geneColumn = layoutMain.ColumnStyles[layoutMain.ColumnCount - 1];

            if (_downstreamMode)
            {
                geneColumn.SizeType = SizeType.AutoSize;

                panelGene.Left = labelLength.Left + _geneBoxPadding;
                // Math.Max keeps the width at least 1 when the padding exceeds the label width.
                panelGene.Width = Math.Max(1, labelLength.Width - _geneBoxPadding);
            }
            else
            {
                // Wide enough for both labels in the column and never below MinGeneBoxSize; with
                // the defaults, 120 beats the designer label widths of 12 and 25.
                int minWidth = Math.Max(_minGeneBoxSize, Math.Max(labelNucs.Width, labelGene.Width));

                geneColumn.SizeType = SizeType.Absolute;
                geneColumn.Width = minWidth;

                panelGene.Left = textBoxLength.Right;
                panelGene.Width = minWidth;
            }            
        }

        private void panelGene_Paint(object sender, PaintEventArgs e)
        {            
            if(linePen != null)
            {
                Graphics g = e.Graphics;

                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                const int stride = 5;

                int width = panelGene.Width;
                int height = panelGene.Height;

                int halfHeight = height / 2;
                int gap = halfHeight + stride;

                // Chevrons are drawn from the right edge leftward, each as two lines meeting at
                // mid-height on x; with height 12, halfHeight is 6 and they repeat every 11
                // pixels.
                for (int x = panelGene.Width - 1; x >= 0; x -= gap)
                {
                    g.DrawLine(linePen, x, halfHeight, x - halfHeight, 0);
                    g.DrawLine(linePen, x, halfHeight, x - halfHeight, halfHeight * 2);
                }

                // Drawn one pixel inside width and height so the right and bottom edges of the
                // outline stay visible.
                g.DrawRectangle(linePen, 0, 0, width - 1, height - 1);
            }
        }

        private void panelLine_Paint(object sender, PaintEventArgs e)
        {
            if (lineBrush != null)
            {
                Graphics g = e.Graphics;

                int halfHeight = panelLine.Height / 2;

                // A 3-pixel band centred on the middle row; with height 12 it covers rows 5 to 7.
                g.FillRectangle(lineBrush, 0, halfHeight - 1, panelLine.Width, 3);
            }
        }

        private void CreateBrushes()
        {
            // The old pen and brush are released first so repeated colour changes do not leave GDI
            // objects behind.
            DisposeBrushes();

            lineBrush = new SolidBrush(_lineColor);
            linePen = new Pen(_lineColor);
        }

        private void DisposeBrushes()
        {
            lineBrush?.Dispose();
            lineBrush = null;

            linePen?.Dispose();
            linePen = null;
        }

        private void this_Disposed(object sender, EventArgs e)
        {
            // The pen and brush are not in the components container, so they are released here.
            DisposeBrushes();

            this.Disposed -= this_Disposed;
        }

        /// <summary>
        /// Last length reported through SequenceLengthChanged; it starts at 0, so the first
        /// non-zero length raises the event.
        /// </summary>
        private int previouslyFiredSeqLength;

        private void rangeSeqLength_EditValueChanged(object sender, EventArgs e)
        {
            int seqLength = SequenceLength;

            if ((int)textBoxLength.Value != seqLength)
            {
                // Written only when different, so the spin box's change handler does not push the
                // same value back again.
                textBoxLength.Value = seqLength;
            }

            // Do NOT get into a callback loop with the TextBox
            if (seqLength != previouslyFiredSeqLength)
            {
                previouslyFiredSeqLength = seqLength;

                OnSequenceLengthChanged();
            }            
        }

        private void rangeSeqLength_EditValueChanging(object sender, ChangingEventArgs e)
        {
            if (!(e.NewValue is TrackBarRange))
            {
                return;
            }
            TrackBarRange range = (TrackBarRange)e.NewValue;

            TrackBarRange clippedRange;
            if (ClipRange(range, out clippedRange))
            {
                // Replacing NewValue moves the pinned end back, so dragging the fixed thumb cannot
                // shift it.
                e.NewValue = clippedRange;
            }
        }        

        private bool ClipRange(TrackBarRange range, out TrackBarRange clippedRange)
        {
            if (_downstreamMode)
            {
                // Downstream keeps Minimum at 0 and leaves the Maximum as given.
                if (range.Minimum != 0)
                {
                    clippedRange = new TrackBarRange(0, range.Maximum);
                    return true;
                }
            }
            else
            {
                // Upstream keeps Maximum at the bar's limit and leaves the Minimum as given.
                if ((range.Maximum != rangeSeqLength.Properties.Maximum))
                {
                    clippedRange = new TrackBarRange(range.Minimum, rangeSeqLength.Properties.Maximum);
                    return true;
                }
            }

            // Returns true only when the range was altered, which tells the changing handler
            // whether to replace NewValue.
            clippedRange = range;
            return false;
        }

        private void AdjustSequenceLength()
        {            
            // Read before the limits change so the same length can be kept under the new Maximum.
            int initialSeqLength = SequenceLength;

            rangeSeqLength.Properties.Minimum = 0;
            rangeSeqLength.Properties.Maximum = _maxSequenceLengthNucs;

            textBoxLength.Properties.MaxValue = _maxSequenceLengthNucs;

            // Example: upstream length 1000 with a new limit of 800 gives min(1000, 800) = 800, so
            // the range becomes (0, 800).
            SequenceLength = Math.Min(initialSeqLength, _maxSequenceLengthNucs);
        }

        private void textBoxLength_EditValueChanged(object sender, EventArgs e)
        {
            // An empty box leaves the length unchanged instead of reading a value from it.
            if(String.IsNullOrEmpty(textBoxLength.Text))
            {
                return;
            }

            // Goes through the bar: its clipped range triggers rangeSeqLength_EditValueChanged,
            // which syncs the box and raises SequenceLengthChanged.
            SequenceLength = (int)textBoxLength.Value;
        }

        [Description("Fires when the sequence length is changed.")]
        public event EventHandler SequenceLengthChanged;

        protected virtual void OnSequenceLengthChanged()
        {            
            SequenceLengthChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
