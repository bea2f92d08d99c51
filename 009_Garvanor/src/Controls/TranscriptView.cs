/*
 * Draws a list of transcripts as stacked rows of exon bands on one shared, zoomable nucleotide
 * axis, with rotated position labels above the rows, a hover balloon, mouse-wheel zoom, drag
 * panning and, when sorted by CDS length, expander boxes that collapse transcripts sharing a CDS.
 * FormatTranscriptData builds exon and intron range trees, and Populate takes the result, sizes
 * the paddings and sorts the rows. The render callback rebuilds the pseudo-exon pixel mapping,
 * draws the rows, collects and spreads labels through the nested Spreader, then draws labels, tree
 * controls and balloon. Mouse handlers change LeftPadding, TopPadding and zoom and report scroll
 * extents through events. ParentAnnotForm must be set before Populate, which subscribes to its
 * options event.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using TorleNex.GraphicsDX;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using EvvoLia.Annotation;
using Qualara.Collections.Generic;
using Qualara.Collections.RangeTree;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.GUI;
using LandaNor.EngineLib;
using Garvanor.Forms.Annot;
using Exon = EvvoLia.Annotation.Exon;

namespace Garvanor.Controls
{
    /// <summary>
    /// Visible rows are stacked from TopPadding downward, one transcriptRenderHeight each, and x
    /// positions come from pseudoPxIntervals, which are shifted by LeftPadding and stretched by
    /// zoom; the hosting form owns the scroll bars and is told about extents only through the
    /// events.
    /// </summary>
    public class TranscriptView : GraphicsDXControl
    {
        /// <summary>
        /// Used to decide whether zoom is back at 1, which resets LeftPadding and hides the
        /// horizontal scroll bar.
        /// </summary>
        private const double TOLERANCE = 0.000001;

        internal static readonly Color TEXT_COLOR = Color.Black;
        internal static readonly Color UNITED_LABELS_TEXT_COLOR = Color.BlueViolet;
        internal static readonly Color HAIR_LINE_COLOR = Color.FromArgb(50, 0, 0, 0);
        internal static readonly Color HIGHLIGHTED_EXON_COLOR = Color.Yellow;
        /// <summary>
        /// Labels are drawn with this font rotated -45 degrees; the balloon uses a monospaced font
        /// so its space-padded "name: value" lines line up in columns.
        /// </summary>
        private static readonly Font LABEL_FONT = new Font("Tahoma", 10, FontStyle.Regular, GraphicsUnit.Point, 0);
        private static readonly Font BALLOON_FONT = new Font("Consolas", 9);
        private const float SelectedColorContrast = 0.3f;

        /// <summary>
        /// Pixel height of an exon band; CalcTranscriptRenderHeight adds the vertical offsets
        /// around it to get the row height.
        /// </summary>
        public const int EXON_HEIGHT = 10;

        /// <summary>
        /// Holds the exon and intron range trees that OnMouseMove queries at the hovered nucleotide
        /// position.
        /// </summary>
        private TranscriptData transcripts;
        /// <summary>
        /// Row order for drawing and hit tests; ReSort replaces it with a newly built list in the
        /// chosen order.
        /// </summary>
        private IList<Transcript> transcriptList;
        private bool IsDir;
        /// <summary>
        /// Total content height in pixels, compared with Height to decide whether the vertical
        /// scroll bar is shown.
        /// </summary>
        private int geneRenderHeight;
        public AnnotDetailsForm ParentAnnotForm;
        /// <summary>
        /// Pixel intervals of the merged pseudo-exons, rebuilt on every RenderTranscripts call;
        /// they convert pointer x to a nucleotide position, and the first one gives pixPerNuc.
        /// </summary>
        private IList<GeneRendering.ExonPixelInterval> pseudoPxIntervals;
        /// <summary>
        /// Label positions keyed by nucleotide position, filled by Transcript.CollectLabels and
        /// then replaced by the Spreader output on each render.
        /// </summary>
        private IDictionary<int, LabelLocation> nucLocationDict;
        /// <summary>
        /// Reused buffer that RenderLabels clears and refills with the labels it is about to draw.
        /// </summary>
        private readonly IDictionary<int, LabelLocation> visibleNucLocationDict;
        private LabelsVisibility labelsVisibility;
        private bool labelsTrimmed;
        private bool showResidual;
        private NameLocation nameLocation;
        private GeneSortStatus geneSortStatus;
        /// <summary>
        /// Horizontal scroll offset of the content; UpdatePaddings keeps it at or below zero and
        /// stops the content's right end from moving inside the visible area.
        /// </summary>
        public int LeftPadding;
        /// <summary>
        /// Y of the first row; smaller than extraShiftYTop when the content is scrolled down, and
        /// never larger after dragging.
        /// </summary>
        public int TopPadding;
        /// <summary>
        /// Paddings captured at mouse down; a drag adds the pointer displacement to them rather
        /// than accumulating per move.
        /// </summary>
        private int lastShiftedX;
        private int lastShiftedY;
        private Color _backColor = Color.White;

        private const float ZOOM_FACTOR = 1.06f;

        /// <summary>
        /// Pixels per nucleotide of the first pseudo-exon, set at the end of RenderTranscripts;
        /// wheel zoom-in stops once it passes 30.
        /// </summary>
        private double pixPerNuc;

        /// <summary>
        /// Besides its name, this value is used as the divisor of the wheel delta and as the label
        /// count below which Spreader keeps every label.
        /// </summary>
        internal const int ALPHA_LIGHT_COLOR = 30;
        /// <summary>
        /// Subtracted from extraShiftYTop to get the top of the label band in RenderLabels.
        /// </summary>
        private const int MAX_CHAR_SIZE = 15;
        private const int EXTRA_SHIFT_SPACE = 40;
        /// <summary>
        /// Cleared only for the duration of one RenderTranscriptsOnly refresh, so wheel animation
        /// frames skip label collection, labels and the balloon.
        /// </summary>
        private bool fullRender = true;
        /// <summary>
        /// Margins around the gene drawing; UpdateExtraShiftSpace widens the left one to 120 when
        /// names are shown on the left and may add 20 to the right one, and Populate raises
        /// extraShiftYTop to at least TopPadding.
        /// </summary>
        private int extraShiftXLeft = EXTRA_SHIFT_SPACE;
        private int extraShiftXRight = EXTRA_SHIFT_SPACE;
        private int extraShiftYTop = EXTRA_SHIFT_SPACE;
        private int extraShiftYBottom = 20;
        /// <summary>
        /// Row pitch used by hit tests and height sums; Populate and the options handler keep it
        /// equal to transcriptRenderHeight.
        /// </summary>
        private int transcriptRenderY = 15;
        /// <summary>
        /// Horizontal zoom factor, 1 or greater; GeneRenderWidth is VisibleRenderWidth times this.
        /// </summary>
        private double zoom = 1;
        private Point mouseDownPoint;
        /// <summary>
        /// Nucleotide position under the pointer, passed to every Transcript.Render call; reset to
        /// 0 on press, leave and wheel.
        /// </summary>
        private int mouseNucPos;
        private bool isMouseDown;
        private int strStartLen;
        /// <summary>
        /// True only while the wheel handler runs; UpdateWidth and UpdateHeight return early while
        /// it is set.
        /// </summary>
        private bool isMouseWheelEventEnable;
        private DraggingType dragging;
        /// <summary>
        /// Exon and intron spans under the pointer, filled on hover; while it is non-empty, the
        /// HideIdentical setting no longer drops main labels.
        /// </summary>
        private readonly IList<IntLightInterval> highlightedIntervals;
        /// <summary>
        /// First VisibleRenderWidth seen by UpdateWidth; paddings and horizontal scroll are
        /// recomputed whenever the current visible width differs from it.
        /// </summary>
        private int prevRenderWidth;
        private Point previousMousePos;
        /// <summary>
        /// Pixels the pointer must travel from the press point before a press becomes a drag;
        /// shorter movements end as a click in OnMouseUp.
        /// </summary>
        private const int DRAG_TOLERANCE = 10;
        private bool showBalloon;
        /// <summary>
        /// Set after the render callback has run; OnMouseMove ignores movement until then because
        /// pseudoPxIntervals and row offsets are not yet computed.
        /// </summary>
        private bool allCoordsComputed;
        private readonly IList<string> balloonMessageList;
        private bool verticalBarVisible;
        /// <summary>
        /// Last uniform collapse state of all CDS groups; CollapseCdsRegion sets every group to its
        /// inverse and then flips it.
        /// </summary>
        private bool cdsCollapsed;
        /// <summary>
        /// Set by ReSort under ByCdsLength when at least one transcript joined an earlier
        /// transcript's CDS group.
        /// </summary>
        private bool cdsCollapseControlsExist;
        private readonly TranscriptViewAssetsBuilder assetsBuilder;
        private readonly SpinnerDX spinner;
        /// <summary>
        /// Installed as an application message filter only while the pointer is over the control.
        /// </summary>
        private readonly ScrollMessageFilter filter;
        /// <summary>
        /// Number of visible rows counted during the last RenderTranscripts call; hit tests and
        /// drag height sums rely on it.
        /// </summary>
        private int visibleTranscriptCount;
        /// <summary>
        /// Row height and the offset of the exon band within a row, both computed by
        /// CalcTranscriptRenderHeight from nameLocation.
        /// </summary>
        private int transcriptRenderHeight;
        private int transcriptExonYOffset;
        private IContainer components;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TranscriptView()
        {
            // Components come first so the default size exists before the spinner and scroll
            // filter are attached to this control.
            InitializeComponent();
            visibleNucLocationDict = new Dictionary<int, LabelLocation>();
            assetsBuilder = new TranscriptViewAssetsBuilder();
            spinner = new SpinnerDX(this);
            GuiUtils.ConfigureLargeSpinner(spinner);
            // The loading spinner starts shown and stays shown until a caller sets SpinnerVisible
            // to false.
            SpinnerVisible = true;
            nameLocation = NameLocation.Left;
            // Hooks the drawing callback of the GraphicsDX base; every frame goes through
            // this_Render.
            Render = this_Render;
            RefreshCooldownMillis = 0;

            filter = new ScrollMessageFilter(this);

            // The Disposed handler releases the assets builder, which owns the pens and brushes
            // handed out per frame.
            Disposed += OnDisposing;
            MouseEnter += TranscriptView_MouseEnter;
            MouseLeave += TranscriptView_MouseLeave;
            MouseWheel += TranscriptView_MouseWheel;

            TopPadding = 50;
            balloonMessageList = new List<string>();
            highlightedIntervals = new List<IntLightInterval>();
            pseudoPxIntervals = new List<GeneRendering.ExonPixelInterval>();
            transcriptList = new List<Transcript>();
            visibleTranscriptCount = 0;
            // Computes the row metrics for the default name location so height sums work before
            // any data arrives.
            CalcTranscriptRenderHeight();
        }


        /// <summary>
        /// Loads transcripts and lays out paddings, heights and scroll bars; it dereferences
        /// ParentAnnotForm, so that must be set first. An empty or null list returns right after
        /// storing it.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public void Populate(TranscriptData data)
        {
            transcripts = data;
            transcriptList = data.Transcripts;

            if (transcriptList == null || !transcriptList.Any()) return;
            IsDir = transcriptList.First().IsDir;
            // The top padding leaves room for the -45 degree labels, sized from the formatted
            // right end of the first span; with comma grouping, 1,234,567 gives 9 characters,
            // 9*10/1.4+10 = 74.28, so 74 pixels.
            TopPadding = (int)(((transcriptList.First().Span.Right.ToString("N0").Length * 10) / 1.4) + 10);
            extraShiftYTop = Math.Max(TopPadding, EXTRA_SHIFT_SPACE);
            CalcTranscriptRenderHeight();
            transcriptRenderY = transcriptRenderHeight;

            // Counts every transcript, hidden or not, so the first scroll extent can exceed what
            // rows actually occupy.
            geneRenderHeight = extraShiftYTop + (transcriptList.Count * transcriptRenderY) + extraShiftYBottom + SystemInformation.VerticalScrollBarWidth;

            verticalBarVisible = geneRenderHeight > Height;
            UpdateScrollVisibility(false, verticalBarVisible);

            if (verticalBarVisible)
            {
                UpdateTranscriptViewVerticalScroll(0, geneRenderHeight, Height);
            }
            // Layout steps run in order: trim check, horizontal extent, vertical extent, then the
            // horizontal bar is reported shown before the first refresh.
            UpdateTrimPositionCheckboxEnability();
            UpdateWidth();
            UpdateHeight();
            UpdateScrollVisibility(true, false);
            RefreshIfNeeded();

            // Removing before adding keeps repeated Populate calls from attaching the options
            // handler more than once.
            ParentAnnotForm.TranscriptViewOptionsChanged -= OnTranscriptViewOptionsChanged;
            ParentAnnotForm.TranscriptViewOptionsChanged += OnTranscriptViewOptionsChanged;

            // Sorting runs after the refresh request; the new order takes effect on the next frame
            // and also resets the CDS grouping.
            ReSort();
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color PenColor
        {
            get { return assetsBuilder.PenColor; }
            // Alpha is forced to 255, so translucent colors passed here become opaque;
            // ExonBrushColor does the same for its value.
            set { SetColors(Color.FromArgb(255, value), ExonBrushColor); }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color ExonBrushColor
        {
            get { return assetsBuilder.ExonBrushColor; }
            set { SetColors(PenColor, Color.FromArgb(255, value)); }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool SpinnerVisible
        {
            get { return spinner.Visible; }
            set { spinner.Visible = value; }
        }
        
        /// <summary>
        /// Does nothing once the control is disposed, since the assets builder is released in
        /// OnDisposing.
        /// </summary>
        public void SetColors(Color penColor, Color exonBrushColor)
        {
            if (IsDisposed) return;
            assetsBuilder.SetColors(penColor, exonBrushColor);
        }

        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                // An empty color falls back to white and any alpha is forced to 255; _backColor is
                // what the render callback clears with.
                _backColor = value.IsEmpty ? Color.White : Color.FromArgb(255, value);
                base.BackColor = _backColor;
            }
        }

        /// <summary>
        /// These events let the hosting form drive its scroll bars and option controls; several are
        /// raised with a null sender.
        /// </summary>
        public event EventHandler<SelectedTranscriptChangedEventArgs> GeneCoordsChanged;
        public event EventHandler<ScrollVisibilityChangedEventArgs> ScrollVisibilityChanged;
        public event EventHandler<ScrollValueChangedEventArgs> ScrollValueChanged;
        public event EventHandler<EventArgs> CheckBoxTrimPositionDisabled;
        public event EventHandler<EventArgs> CollapseCdsButtonHidden;
        public event EventHandler<CollapseCdsButtonTextChangedEventArgs> CollapseCdsButtonChanged;
        public event EventHandler<LabelUnitedEventArgs> LabelsUniteChanged;

        /// <summary>
        /// Full content width at the current zoom; with Width 600 and margins 120 and 40 the
        /// visible width is 440, and zoom 2 gives 880.
        /// </summary>
        private int GeneRenderWidth
        {
            get { return (int)(VisibleRenderWidth * zoom); }
        }

        private int VisibleRenderWidth
        {
            get { return Width - extraShiftXLeft - extraShiftXRight; }
        }

        /// <summary>
        /// X of the CDS expander boxes; it follows LeftPadding so the boxes scroll with the
        /// content, and OnMouseUp uses the same value for its hit test.
        /// </summary>
        private int cdsTreeControl_ShiftX
        {
            get { return LeftPadding + 5; }
        }

        private int cdsTreeControl_Width
        {
            get { return 10; }
        }

        /// <summary>
        /// Skipped without a parent form or during wheel zoom, which reports scroll itself; when
        /// the visible width has changed it re-clamps LeftPadding and publishes value
        /// |LeftPadding|, max as margins plus content width, and page size Width.
        /// </summary>
        private void UpdateWidth()
        {
            if (ParentAnnotForm == null) return;
            if (isMouseWheelEventEnable) return;

            if (prevRenderWidth == 0)
            {
                prevRenderWidth = VisibleRenderWidth;
            }

            if (VisibleRenderWidth - prevRenderWidth != 0)
            {
                UpdatePaddings();
                UpdateTranscriptViewHorizontalScroll(Math.Abs(LeftPadding), extraShiftXLeft + GeneRenderWidth + extraShiftXRight, Width);
            }
        }

        /// <summary>
        /// Row count comes from the last render and falls back to counting visible transcripts when
        /// that is zero, as before the first frame.
        /// </summary>
        private void UpdateHeight()
        {
            if (ParentAnnotForm == null) return;
            if (isMouseWheelEventEnable) return;

            int transcriptCount = visibleTranscriptCount;
            if (transcriptCount == 0 && transcriptList != null)
            {
                transcriptCount = transcriptList.Count(t => t.IsVisible);
            }

            // update height of content and scroll bar visibility
            geneRenderHeight = TopPadding + (transcriptCount * transcriptRenderY) + 20 + SystemInformation.VerticalScrollBarWidth;

            // save max value which can be reached
            var max = extraShiftYTop + (transcriptCount * transcriptRenderY) + 20 + SystemInformation.VerticalScrollBarWidth;
            // Scroll value is the distance the content has moved up from its resting top.
            var value = extraShiftYTop - TopPadding;

            // check if there is additional empty space on the bottom of content
            if (geneRenderHeight < Height)
            {
                // add empty space on the top of content (move content down)
                TopPadding += Height - geneRenderHeight;
                if (TopPadding > extraShiftYTop)
                {
                    TopPadding = extraShiftYTop;
                }

                // update required variables
                geneRenderHeight = TopPadding + (transcriptCount * transcriptRenderY) + 20 + SystemInformation.VerticalScrollBarWidth;
                max = extraShiftYTop + (transcriptCount * transcriptRenderY) + 20 + SystemInformation.VerticalScrollBarWidth;
                value = extraShiftYTop - TopPadding;
            }

            // The bar is reported hidden or shown, and the scroll range is published only while
            // the content is at least as tall as the control.
            verticalBarVisible = geneRenderHeight >= Height;
            UpdateScrollVisibility(false, verticalBarVisible);
            if (verticalBarVisible)
            {
                UpdateTranscriptViewVerticalScroll(value, max, Height);
            }
        }

        /// <summary>
        /// First clamps LeftPadding to zero or less, then pins the content's right end to the
        /// visible right edge: with visible 440, content 880 and LeftPadding -500 the end would sit
        /// at 380, so LeftPadding becomes -440; at zoom 1 any negative value becomes 0.
        /// </summary>
        private void UpdatePaddings()
        {
            LeftPadding = Math.Min(0, LeftPadding);
            if (GeneRenderWidth + LeftPadding < VisibleRenderWidth)
            {
                LeftPadding += VisibleRenderWidth - GeneRenderWidth - LeftPadding;
            }
        }

        /// <summary>
        /// Returns to the unzoomed view with the first row at the top margin; callers republish the
        /// scroll values afterward.
        /// </summary>
        private void ResetZoom()
        {
            zoom = 1;
            LeftPadding = 0;
            TopPadding = extraShiftYTop;
        }

        /// <summary>
        /// Draws only when a parent form exists and some transcript is selected; otherwise the
        /// frame is just cleared and the spinner drawn.
        /// </summary>
        private void this_Render(object sender, GraphicsDX g)
        {
            g.BgColor = _backColor;
            g.Clear(_backColor);

            Transcript selectedAnnot = transcriptList?.FirstOrDefault(ge => ge.IsSelected);
            if (ParentAnnotForm != null && selectedAnnot != null)
            {
                // Row metrics are recomputed each frame because nameLocation may have changed
                // since the last one.
                CalcTranscriptRenderHeight();

                // Pens and brushes are fetched for this frame only and released when the using
                // block ends.
                using (TranscriptViewAssets assets = assetsBuilder.GetAssets(g))
                {
                    RenderTranscripts(g, assets, selectedAnnot);

                    // Labels and the balloon are skipped on the lightweight wheel animation
                    // frames.
                    if (fullRender)
                    {
                        RenderLabels(g, assets);
                    }
                    RenderCdsTreeControls(g, assets);

                    if (fullRender)
                    {
                        RenderBalloon(g, assets);
                    }
                }
            }
            // The spinner is drawn last so it sits on top of the transcripts.
            spinner.Render(g);

            allCoordsComputed = true;
        }

        /// <summary>
        /// With names in the middle the exon band starts 15 pixels into a 40-pixel row; otherwise
        /// it starts 5 pixels into a 20-pixel row.
        /// </summary>
        private void CalcTranscriptRenderHeight()
        {
            const int topOffset = 5;
            int labelHeightPart = nameLocation == NameLocation.Middle ? 10 : 0;
            transcriptExonYOffset = topOffset + labelHeightPart;
            transcriptRenderHeight = transcriptExonYOffset + EXON_HEIGHT + transcriptExonYOffset;
        }
        
        /// <summary>
        /// Requests one frame with fullRender off, then restores the flag, so only the exon rows
        /// are refreshed during wheel zoom.
        /// </summary>
        private void RenderTranscriptsOnly()
        {
            fullRender = false;
            RefreshIfNeeded();
            fullRender = true;
        }


        /// <summary>
        /// Walks rows top-down from TopPadding, drawing the visible rows inside the control,
        /// collecting labels from rows below the label band, then filters, spreads and stores the
        /// labels and updates pixPerNuc.
        /// </summary>
        private void RenderTranscripts(GraphicsDX g, TranscriptViewAssets a, Transcript selectedAnnot)
        {
            g.Brush = a.ExonBrush;
            // The nucleotide-to-pixel mapping is rebuilt every frame from the zoomed width and the
            // scrolled left edge.
            CreatePseudoExonIntervals(GeneRenderWidth, LeftPadding + extraShiftXLeft);
            nucLocationDict = new Dictionary<int, LabelLocation>();

            // The selected transcript's exons are passed to every row's Render call along with the
            // shared pseudo-exon intervals.
            var exons = selectedAnnot.Exons;

            int yOffset = TopPadding;
            visibleTranscriptCount = 0;
            foreach (Transcript transcript in transcriptList)
            {
                int bottomY = yOffset;
                if (transcript.IsVisible)
                {
                    visibleTranscriptCount++;
                    bottomY += transcriptRenderHeight;
                    // Hidden rows take no height; their ExonYOffset is placed one row above their
                    // slot.
                    transcript.ExonYOffset = yOffset + transcriptExonYOffset;
                }
                else
                {
                    transcript.ExonYOffset = yOffset + transcriptExonYOffset - transcriptRenderHeight;
                }

                // Rows wholly above the top edge or starting below the bottom edge are not drawn,
                // though their offsets are still updated.
                bool renderOnScreen = transcript.IsVisible && bottomY >= 0 && yOffset <= Height;
                if (renderOnScreen)
                {
                    // Rows whose top is above extraShiftYTop lie under the label band and are
                    // drawn with the light pen and brush variants.
                    IPenDX currRegularPen = yOffset < extraShiftYTop ? a.LightRegularPen : a.RegularPen;
                    IPenDX currHighligtedExonPen = yOffset < extraShiftYTop ? a.LightHighlightedExonPen : a.HighlightedExonPen;
                    IBrushDX selectedExonBrush = yOffset < extraShiftYTop ? a.LightSelectedExonBrush : a.SelectedExonBrush;
                    IBrushDX exonBrush = yOffset < extraShiftYTop ? a.LightExonBrush : a.ExonBrush;
                    IBrushDX cdsBrush = yOffset < extraShiftYTop ? a.LightCdsBrush : a.CdsBrush;
                    IBrushDX selectedBackBrush = yOffset < extraShiftYTop ? a.LightSelectedGeneBackgroundBrush : a.SelectedGeneBackgroundBrush;
                    IBrushDX geneNameBrush = yOffset < extraShiftYTop ? a.LightGeneNameBrush : a.GeneNameBrush;
                    transcript.Render(
                        g,
                        yOffset,
                        Width,
                        LeftPadding,
                        extraShiftXRight,
                        exons,
                        pseudoPxIntervals,
                        currRegularPen,
                        selectedExonBrush,
                        cdsBrush,
                        exonBrush,
                        selectedBackBrush,
                        geneNameBrush,
                        currHighligtedExonPen,
                        true,
                        mouseNucPos,
                        nameLocation
                    );
                }

                // Labels are gathered only on full frames, when labels are not hidden, and from
                // rows whose bottom is at or below the label band.
                bool shouldCollectLabels = fullRender && labelsVisibility != LabelsVisibility.HideAll && bottomY >= extraShiftYTop;
                if (shouldCollectLabels)
                {
                    transcript.CollectLabels(highlightedIntervals, pseudoPxIntervals, nucLocationDict);
                }

                if (transcript.IsVisible)
                {
                    yOffset += transcriptRenderHeight;
                }
            }

            // HideIdentical drops labels flagged IsMain, but only while nothing is highlighted by
            // hover; labels outside 0..Width are dropped as well.
            bool mainLabelsOnly = labelsVisibility == LabelsVisibility.HideIdentical;

            var labelsOnEnabledAreaOnly = new Dictionary<int, LabelLocation>();
            foreach (var kvp in nucLocationDict.Where(p => p.Value.X > 0 && p.Value.X < Width))
            {
                if (highlightedIntervals.Count == 0 && mainLabelsOnly && kvp.Value.IsMain)
                {
                    continue;
                }
                labelsOnEnabledAreaOnly.Add(kvp.Key, kvp.Value);
            }

            // Label order follows the strand flag of the first transcript's span, and the right
            // bound for spreading is the control width minus the right margin.
            var spreader = new Spreader(labelsOnEnabledAreaOnly, transcriptList.First().Span.IsDir,  Width - extraShiftXRight);
            spreader.ArrangeItems();
            nucLocationDict = spreader.GetDictionary();
            // Raised on every RenderTranscripts call, including wheel frames, with whether any
            // labels were merged.
            LabelsUniteChanged?.Invoke(null, new LabelUnitedEventArgs(spreader.IsLabelsUnited));
            // Needs at least one pseudo-exon; a first pseudo-exon 200 pixels wide covering 1000
            // nucleotides gives 0.2 pixels per nucleotide.
            var firstExon = pseudoPxIntervals[0];
            double screenWidth = firstExon.PixelInterval.Length;
            int nucWidth = firstExon.NucInterval.Length;
            pixPerNuc = screenWidth / nucWidth;
        }

        /// <summary>
        /// The balloon goes 20 pixels below and right of the pointer, sized from the longest
        /// message by character count, which matches pixel width in the monospaced font, with a
        /// 5-pixel inner margin.
        /// </summary>
        private void RenderBalloon(GraphicsDX g, TranscriptViewAssets a)
        {
            if (!showBalloon) return;
            g.Antialiasing = true;
            // The current brush and pen are saved here and restored at the end so later drawing is
            // not affected.
            IBrushDX savedBrush = g.Brush;
            IPenDX savedPen = g.Pen;
            g.Brush = a.BalloonBackgroundBrush;
            g.Pen = a.BalloonTextPen;

            int balloonX = previousMousePos.X + 20;
            int balloonY = previousMousePos.Y + 20;
            int messagesCount = balloonMessageList.Count;
            string msgWithMaxSize = "";
            foreach (string msg in balloonMessageList)
            {
                if (msg.Length > msgWithMaxSize.Length)
                {
                    msgWithMaxSize = msg;
                }
            }
            int maxWidth = (int)g.MeasureString(msgWithMaxSize, BALLOON_FONT).Width;
            int messageHeight = (int)g.MeasureString(msgWithMaxSize, BALLOON_FONT).Height;
            const int offset = 5;
            int sizeX = offset + maxWidth + offset;
            int sizeY = offset + messagesCount * messageHeight + offset;

            const int bottomGap = 10;
            const int rightGap = 10;
            // Pushes the balloon back inside a 10-pixel gap: with Width 600, pointer x 550 and
            // balloon width 200, x 570 moves left by 180 to 390.
            if (balloonX + sizeX > Width - rightGap)
            {
                balloonX -= balloonX + sizeX - Width + rightGap;
            }

            if (balloonY + sizeY > Height - bottomGap)
            {
                balloonY -= balloonY + sizeY - Height + bottomGap;
            }

            // If pushing left and up made the balloon cover the pointer, it is placed above and to
            // the left of the pointer instead.
            if (previousMousePos.X + rightGap > balloonX && previousMousePos.Y + bottomGap > balloonY)
            {
                balloonX = previousMousePos.X - sizeX - bottomGap;
                balloonY = previousMousePos.Y - sizeY - bottomGap;
            }

            var balloonRectangle = new Rectangle(balloonX, balloonY, sizeX, sizeY);
            // The shadow is drawn first, offset 6 pixels down and right, so the balloon body
            // covers most of it.
            g.FillRectangle(a.BalloonShadowBrush, new Rectangle(balloonX + 6, balloonY + 6, sizeX, sizeY));
            g.DrawFilledRectangle(a.BalloonOutlinePen, a.BalloonBackgroundBrush, balloonRectangle);

            var stringInfo = new DrawStringInfo[balloonMessageList.Count];
            int i = 0;
            foreach (string message in balloonMessageList)
            {
                stringInfo[i] = new DrawStringInfo(message, balloonX + offset, balloonY + offset + i * messageHeight);
                i++;
            }

            g.DrawStrings(stringInfo, BALLOON_FONT, a.BalloonTextBrush);
            g.Brush = savedBrush;
            g.Pen = savedPen;
            g.Antialiasing = false;
        }

        /// <summary>
        /// Merges the exons of all transcripts into shared pseudo-exons and maps them onto the
        /// pixel range starting at xPadding with the given width.
        /// </summary>
        private void CreatePseudoExonIntervals(int width, int xPadding)
        {
            bool isDir = transcriptList.First().IsDir;
            IList<Interval> pseudoExIntervals = GeneRendering.GetPseudoExons(
                transcriptList.SelectMany(t => t.Exons),
                isDir);

            // When the first transcript's IsDir is false, the interval order is reversed before
            // pixel conversion, so the mapping runs from the other end.
            if (!isDir)
            {
                Interval[] intervals = new Interval[pseudoExIntervals.Count];
                for (int i = 0, j = intervals.Length - 1; i < pseudoExIntervals.Count; i++, j--)
                {
                    intervals[j] = pseudoExIntervals[i];
                }

                pseudoExIntervals = intervals;
            }

            pseudoPxIntervals = GeneRendering.ExonsToPixelIntervals(pseudoExIntervals, xPadding, width);
        }

        /// <summary>
        /// Returns when labels are hidden and nothing is highlighted, or before the first
        /// RenderTranscripts call has created the label dictionary.
        /// </summary>
        private void RenderLabels(GraphicsDX g, TranscriptViewAssets a)
        {
            if (highlightedIntervals.Count == 0 && labelsVisibility == LabelsVisibility.HideAll) return;
            if (nucLocationDict == null) return;

            g.Antialiasing = true;
            visibleNucLocationDict.Clear();
            bool mainLabelsOnly = labelsVisibility == LabelsVisibility.HideIdentical;
            foreach (var kvp in nucLocationDict.Where(p => p.Value.X > 0 && p.Value.X < Width))
            {
                if (highlightedIntervals.Count == 0 && mainLabelsOnly && kvp.Value.IsMain)
                {
                    continue;
                }

                visibleNucLocationDict.Add(kvp.Key, kvp.Value);
            }

            bool showResidual = this.showResidual;
            const int dx = 4;
            const int topOffset = 7;
            const int rootY = 17;
            // Labels hang from a band just above the first row area: each one has a root point 17
            // pixels below yOffset and a text anchor 7 pixels below it.
            int yOffset = extraShiftYTop - MAX_CHAR_SIZE;
            int exonOffset = transcriptExonYOffset;
            foreach (var kvp in visibleNucLocationDict
                .Where(p => p.Value.X > 0 && p.Value.X < Width))
            {
                if (highlightedIntervals.Count == 0 && mainLabelsOnly && kvp.Value.IsMain)
                {
                    continue;
                }

                // Skips labels whose anchor lies above the first exon band line, since that area
                // belongs to the label band.
                if (kvp.Value.Y < extraShiftYTop + exonOffset)
                {
                    continue;
                }

                int x = kvp.Value.X;
                int shiftedX = kvp.Value.ShiftedX;
                // A vertical hair line runs from the label root down to the labelled point,
                // clipped at the control's bottom.
                g.DrawLine(a.HairLinePen, x, yOffset + rootY, x, Math.Min(kvp.Value.Y, Height));

                // A label pushed past the right edge gets only its slanted leader, cut at Width: x
                // 580, shifted 620, Width 600 and yOffset 25 give y 42 + (-10*20)/40 = 37, and no
                // text is drawn.
                if (shiftedX > Width)
                {
                    int finalX = Math.Min(shiftedX, Width);
                    int finalY = shiftedX == x
                        ? (yOffset + topOffset)
                        : (yOffset + rootY + ((((topOffset - rootY) * (finalX - x)) / (shiftedX - x))));
                    g.DrawLine(a.HairLinePen, x, yOffset + rootY, finalX, finalY);
                    continue;
                }
                g.DrawLine(a.HairLinePen, x, yOffset + rootY, shiftedX, yOffset + topOffset);
                // Positions use thousands grouping; with residual shown the remainder modulo 3 is
                // appended, so 1234 reads "1,234 (1)".
                string positionStr = kvp.Key.ToString("N0");
                if (showResidual)
                {
                    int resid = kvp.Key % 3;
                    positionStr += " (" + resid + ")";
                }
                // When trimming, the leading characters shared by both span bounds are cut and
                // replaced by "...": for a span 1,234,500..1,234,900 the shared "1,234," is
                // dropped and 1,234,712 reads "...712".
                int startChar = labelsTrimmed ? strStartLen : 0;
                int i = startChar;
                string subStr = startChar > 0
                    ? "..." + positionStr.Substring(i, positionStr.Length - startChar)
                    : positionStr.Substring(i, positionStr.Length - startChar);

                // Text is rotated -45 degrees at the shifted position; labels that absorbed
                // dropped neighbours use the united-label brush.
                g.DrawString(subStr,
                    LABEL_FONT,
                    kvp.Value.IsUnited ? a.LabelUnitedTextBrush : a.BalloonTextBrush,
                    shiftedX - dx,
                    yOffset ,
                    new GraphicsDX.StringRenderOptions()
                    {
                        RotationDegree = -45,
                        HorizontalAlignment = StringAlignment.Near,
                        VerticalAlignment = StringAlignment.Near
                    });
            }

            g.Antialiasing = false;
        }

        /// <summary>
        /// Draws only under ByCdsLength: a box at each visible CDS parent with children and an
        /// L-shaped line from that box to the last visible child of an expanded parent, drawn when
        /// the next parent or the end of the list is reached.
        /// </summary>
        private void RenderCdsTreeControls(GraphicsDX g, TranscriptViewAssets a)
        {
            if (geneSortStatus != GeneSortStatus.ByCdsLength)
            {
                return;
            }

            int yOffset = TopPadding;
            IPenDX brush = a.HairLinePen;

            int x = cdsTreeControl_ShiftX;
            int squareWidth = cdsTreeControl_Width;

            int prevCdsParentY = 0;
            int lastCdsY = 0;
            Transcript someCdsParent = null;
            foreach (Transcript geneCoord in transcriptList)
            {
                // Hidden rows do not advance yOffset, matching the row layout in
                // RenderTranscripts.
                if (!geneCoord.IsVisible) continue;
                if (geneCoord.IsCdsParent)
                {
                    if (someCdsParent != null)
                    {
                        if (someCdsParent.IsCollapsed == false && someCdsParent.CdsChildrenIds.Any())
                        {
                            DrawCdsTreeChildrenLineControl(g, x, prevCdsParentY, lastCdsY, squareWidth, brush);
                        }
                    }
                    someCdsParent = geneCoord;
                    if (!geneCoord.CdsChildrenIds.Any())
                    {
                        yOffset += transcriptRenderHeight;
                        continue;
                    }
                    DrawCdsTreeParentControl(
                        g, x, yOffset + transcriptExonYOffset, squareWidth, geneCoord, brush);
                    prevCdsParentY = yOffset + transcriptExonYOffset + squareWidth;
                }
                else
                {
                    if (someCdsParent != null && someCdsParent.IsCollapsed == false)
                    {
                        // Records the centre of the exon band of the latest child row, where the L
                        // line ends.
                        lastCdsY = yOffset + transcriptExonYOffset + squareWidth / 2;
                    }
                }
                yOffset += transcriptRenderHeight;
            }

            if (someCdsParent != null 
                && someCdsParent.IsCollapsed == false 
                && someCdsParent.CdsChildrenIds.Any())
            {
                DrawCdsTreeChildrenLineControl(g, x, prevCdsParentY, lastCdsY, squareWidth, brush);
            }
        }

        /// <summary>
        /// Draws the expander box; the horizontal stroke appears for both collapse states and the
        /// vertical one only when collapsed, so an expanded group shows a minus and a collapsed one
        /// a plus.
        /// </summary>
        private void DrawCdsTreeParentControl(
            GraphicsDX g,
            int x,
            int y,
            int squareWidth,
            Transcript geneCoords,
            IPenDX pen)
        {
            g.DrawRectangle(pen, x, y, squareWidth, squareWidth);
            if (geneCoords.IsCollapsed == true)
            {
                g.DrawLine(pen,
                    x + squareWidth / 2,
                    y + 2,
                    x + squareWidth / 2,
                    y + squareWidth - 2);
            }

            if (geneCoords.IsCollapsed == false || geneCoords.IsCollapsed == true)
            {
                g.DrawLine(pen,
                    x + 2,
                    y + squareWidth / 2,
                    x + squareWidth - 2,
                    y + squareWidth / 2);
            }
        }

        /// <summary>
        /// Vertical line at the box centre from the parent's box bottom down to the last child,
        /// then a short horizontal stroke to the box's right edge.
        /// </summary>
        private void DrawCdsTreeChildrenLineControl(
            GraphicsDX g,
            int x,
            int prevCdsParentY,
            int lastCdsY,
            int squareWidth,
            IPenDX pen)
        {
            g.DrawLine(pen,
                x + squareWidth / 2,
                prevCdsParentY,
                x + squareWidth / 2,
                lastCdsY);

            g.DrawLine(pen,
                x + squareWidth / 2,
                lastCdsY,
                x + squareWidth,
                lastCdsY);
        }

        /// <summary>
        /// Every branch clears CDS grouping (not collapsed, no children, invalid parent id) and
        /// ends by replacing transcriptList with a new list in the sorted order.
        /// </summary>
        private void ReSort()
        {
            List<Transcript> copyList = new List<Transcript>();
            switch (geneSortStatus)
            {
                case GeneSortStatus.ByUnsplicedSeqLength:
                    transcriptList.Sort(CompareUnsplicedSeqLength);

                    foreach (Transcript t in transcriptList)
                    {
                        copyList.Add(t);
                        t.IsCollapsed = false;
                        t.CdsChildrenIds.Clear();
                        t.ParentCdsId = NumId.INVALID_ID;
                    }

                    break;
                // Consecutive transcripts whose CDS equals the current group head join it; with
                // CDS lengths A 900, B 900 same CDS and C 600, A gets B as a child and C heads its
                // own group. Each transcript's ParentCdsId is its head, itself included.
                case GeneSortStatus.ByCdsLength:
                    
                    foreach (Transcript t in transcriptList)
                    {
                        t.IsCollapsed = false;
                        t.CdsChildrenIds.Clear();
                        t.ParentCdsId = NumId.INVALID_ID;
                    }
                    transcriptList.Sort(CompareCdsLength);

                    foreach (Transcript t in transcriptList)
                    {
                        copyList.Add(t);
                    }
                    Transcript cdsParent = null;
                    cdsCollapseControlsExist = false;
                    foreach (Transcript geneCoord in transcriptList)
                    {
                        if (cdsParent == null || !cdsParent.CdsEquals(geneCoord))
                        {
                            cdsParent = geneCoord;
                        }
                        else
                        {
                            cdsParent.CdsChildrenIds.Add(geneCoord.GeneNo);
                            cdsCollapseControlsExist = true;
                        }
                        geneCoord.ParentCdsId = cdsParent.GeneNo;
                    }
                    
                    // With no group having children the hosting form is told to hide the collapse
                    // button.
                    if (!cdsCollapseControlsExist)
                    {
                        CollapseCdsButtonHidden?.Invoke(this, new EventArgs());
                    }

                    UpdateCdsCollapseStatus();
                    break;
                case GeneSortStatus.ByName:
                    // Natural-order comparison of gene names, so numbers inside names compare by
                    // value.
                    transcriptList.Sort((g1, g2) => QualaraUtil.NaturalCompare(g1.GeneName, g2.GeneName, true));
                    foreach (Transcript t in transcriptList)
                    {
                        copyList.Add(t);
                        t.IsCollapsed = false;
                        t.CdsChildrenIds.Clear();
                        t.ParentCdsId = NumId.INVALID_ID;
                    }
                    break;
                // Any other enum value raises a programmer exception.
                default:
                    throw new QualaraProgrammerException("Unknown sort status: " + geneSortStatus);
            }
            transcriptList = copyList;
        }

        /// <summary>
        /// Longer unspliced length first, ties broken by longer spliced length; List.Sort is
        /// unstable, so rows still tied after both keys may come out in any order.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int CompareUnsplicedSeqLength(Transcript g1, Transcript g2)
        {
            int result = g2.Length.CompareTo(g1.Length);
            if (result == 0)
            {
                return g2.SplicedLength.CompareTo(g1.SplicedLength);
            }
            return result;
        }

        /// <summary>
        /// Longer CDS first, ties broken by longer unspliced length.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int CompareCdsLength(Transcript g1, Transcript g2)
        {
            int result = g2.CdsLength.CompareTo(g1.CdsLength);
            if (result == 0)
            {
                return g2.Length.CompareTo(g1.Length);
            }
            return result;
        }

        /// <summary>
        /// Looks only at CDS parents with children; when they all share one IsCollapsed value the
        /// field is updated and the button text event raised, and mixed states or no groups change
        /// nothing.
        /// </summary>
        private void UpdateCdsCollapseStatus()
        {
            bool? cdsAllCollapsed = null;
            foreach (Transcript geneCoord in transcriptList)
            {
                if (geneCoord.IsCdsParent && geneCoord.CdsChildrenIds.Any())
                {
                    if (cdsAllCollapsed == null)
                    {
                        cdsAllCollapsed = geneCoord.IsCollapsed;
                    }
                    else if (cdsAllCollapsed != geneCoord.IsCollapsed)
                    {
                        return;
                    }
                }
            }
            if (cdsAllCollapsed != null)
            {
                cdsCollapsed = cdsAllCollapsed.Value;
                CollapseCdsButtonChanged?.Invoke(null, new CollapseCdsButtonTextChangedEventArgs(cdsAllCollapsed.Value));
            }
        }

        /// <summary>
        /// Sets every CDS parent and the children of the most recent parent to the inverse of
        /// cdsCollapsed, relying on ReSort having placed children right after their head, then
        /// relays out and refreshes.
        /// </summary>
        public void CollapseCdsRegion()
        {
            Transcript cdsParent = null;
            foreach (Transcript geneCoord in transcriptList)
            {
                if (geneCoord.IsCdsParent)
                {
                    geneCoord.IsCollapsed = !cdsCollapsed;
                    cdsParent = geneCoord;
                }

                if (cdsParent != null && cdsParent.CdsChildrenIds.Contains(geneCoord.GeneNo))
                {
                    geneCoord.IsCollapsed = !cdsCollapsed;
                }
            }
            cdsCollapsed = !cdsCollapsed;

            UpdateCdsCollapseStatus();
            UpdateWidth();
            UpdateHeight();
            RefreshIfNeeded();
        }

        /// <summary>
        /// Marks transcripts whose GeneNo equals geneNo as selected and clears the flag on all
        /// others.
        /// </summary>
        public void SelectGene(NumId geneNo)
        {
            transcriptList.ForEach(g => g.IsSelected = g.GeneNo.Equals(geneNo));
        }

        private void UpdateScrollVisibility(bool isHorizontal, bool visible)
        {
            ScrollVisibilityChanged?.Invoke(null, new ScrollVisibilityChangedEventArgs(isHorizontal, visible));
        }

        /// <summary>
        /// Counts leading characters shared by the formatted maximum right and minimum left
        /// coordinates; 1,234,900 and 1,234,500 share 6. Equal bounds or strings of different
        /// lengths give 0, and the trim check box is then disabled.
        /// </summary>
        private void UpdateTrimPositionCheckboxEnability()
        {
            int finish = transcriptList.Max(g => g.Span.Right);
            int start = transcriptList.Min(g => g.Span.Left);
            string strLeft = finish.ToString("N0");
            string strRight = start.ToString("N0");
            int i = 0;
            if (finish != start && strLeft.Length == strRight.Length)
            {
                for (; i < strLeft.Length; i++)
                {
                    if (strLeft[i] != strRight[i]) break;
                }
            }
            strStartLen = i;

            if (strStartLen == 0)
            {
                CheckBoxTrimPositionDisabled?.Invoke(null, null);
            }
        }

        /// <summary>
        /// The left margin is 120 pixels for left-side names and 40 otherwise; the right margin
        /// gains 20 pixels for residual suffixes when the longest formatted right coordinate is
        /// over 6 characters, as "123,456" is.
        /// </summary>
        private void UpdateExtraShiftSpace()
        {
            extraShiftXLeft = nameLocation == NameLocation.Left ? 120 : EXTRA_SHIFT_SPACE;
            int newRightSpace = EXTRA_SHIFT_SPACE;

            bool hideLabels = labelsVisibility == LabelsVisibility.HideAll;
            if (showResidual && !hideLabels)
            {
                int maxLength = transcriptList.Max(g => g.Span.Right).ToString("N0").Length;
                if (maxLength > 6)
                {
                    newRightSpace += 20;
                }
            }

            extraShiftXRight = newRightSpace;
        }

        /// <summary>
        /// Records the press point and the current paddings as the base for a possible drag;
        /// whether it is a drag is decided later by movement.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            mouseDownPoint = e.Location;
            dragging = DraggingType.None;
            lastShiftedX = LeftPadding;
            lastShiftedY = TopPadding;
            isMouseDown = true;
            mouseNucPos = 0;
        }

        /// <summary>
        /// Ignored until the first frame and when the position is unchanged; without a button held
        /// it updates hover highlights and the balloon, with one held it pans horizontally or
        /// vertically.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!allCoordsComputed || previousMousePos.Equals(e.Location))
            {
                return;
            }
            balloonMessageList.Clear();
            previousMousePos = e.Location;
            if (!isMouseDown)
            {
                if (!pseudoPxIntervals.Any())
                {
                    return;
                }

                mouseNucPos = GeneRendering.ConvertPixelToNucPosition(pseudoPxIntervals, e.X);
                highlightedIntervals.Clear();
                // Outside the band of visible rows the balloon is hidden and the cursor reset.
                if (e.Y < TopPadding || e.Y > TopPadding + visibleTranscriptCount * transcriptRenderY)
                {
                    showBalloon = false;
                    Cursor = Cursors.Default;
                    RefreshIfNeeded();
                    return;
                }

                IntLightInterval mainGeneSpan = IntLightInterval.EMPTY;
                bool isExon = false;
                Transcript mainTranscript = null;
                // Every intron and exon covering the position is highlighted, introns widened by
                // one nucleotide on each side; the balloon uses the piece whose transcript claims
                // the pointer y, and exons are scanned second so an exon overrides an intron.
                var introns = transcripts.IntronTree.Query(mouseNucPos);
                foreach (GenePiece intron in introns)
                {
                    highlightedIntervals.Add(new IntLightInterval(intron.Span.Left - 1, intron.Span.Right + 1));
                    if (intron.ParentTranscript.OnBalloonArea(e.Y, mouseNucPos))
                    {
                        mainGeneSpan = intron.Span;
                        mainTranscript = intron.ParentTranscript;
                    }
                }
                var exons = transcripts.ExonTree.Query(mouseNucPos);
                foreach (GenePiece exon in exons)
                {
                    highlightedIntervals.Add(new IntLightInterval(exon.Span.Left, exon.Span.Right));
                    if (exon.ParentTranscript.OnBalloonArea(e.Y, mouseNucPos))
                    {
                        isExon = true;
                        mainGeneSpan = exon.Span;
                        mainTranscript = exon.ParentTranscript;
                    }
                }

                if (mainTranscript != null)
                {
                    if (!String.IsNullOrEmpty(mainTranscript.GeneName))
                    {
                        balloonMessageList.Add(mainTranscript.GeneName);
                    }
                    // Positions and spans are shown 1-based, one more than the stored values.
                    balloonMessageList.Add(String.Format("Position:             {0:N0} bp", mouseNucPos + 1));
                    balloonMessageList.Add(String.Format("Unspliced Seq Length: {0:N0} bp", mainTranscript.Length));
                    balloonMessageList.Add(String.Format("Spliced Seq Length:   {0:N0} bp", mainTranscript.SplicedLength));
                    if (mainTranscript.CdsLength > 0)
                    {
                        balloonMessageList.Add(String.Format("CDS Length:           {0:N0} bp", mainTranscript.CdsLength));
                    }
                    if (!mainGeneSpan.IsEmpty)
                    {
                        string strExOrInt = isExon ? "  Exon" : "Intron";
                        int piecelen = mainGeneSpan.Length;
                        String pieceLenStr = piecelen.ToString("N0") + " bp";
                        if (showResidual)
                        {
                            pieceLenStr += " (" + (piecelen % 3) + ")";
                        }
                        balloonMessageList.Add(String.Format("{0}:               {1:N0}..{2:N0} bp", strExOrInt, mainGeneSpan.Start + 1, mainGeneSpan.End + 1));
                        balloonMessageList.Add(strExOrInt + " Length:        " + pieceLenStr);
                    }
                }

                // The list has at most seven lines: name, three length lines, CDS length and two
                // piece lines; the hand cursor appears only when more than one transcript exists.
                showBalloon = balloonMessageList.Count > 0 && balloonMessageList.Count <= 7;
                Cursor = showBalloon && transcriptList.Count > 1 ? Cursors.Hand : Cursors.Default;
            RefreshIfNeeded();
                return;
            }

            showBalloon = false;
            Cursor = Cursors.Default;
            // The first axis to pass the 10-pixel tolerance locks the drag direction until
            // release; LeftPadding is the mouse-down value plus the x displacement, then clamped.
            if (dragging != DraggingType.Vertical && Math.Abs(e.X - mouseDownPoint.X) > DRAG_TOLERANCE)
            {
                dragging = DraggingType.Horizontal;
                LeftPadding = lastShiftedX + e.X - mouseDownPoint.X;
                UpdatePaddings();
                UpdateTranscriptViewHorizontalScroll(Math.Abs(LeftPadding), extraShiftXLeft + GeneRenderWidth + extraShiftXRight, Width);
                RefreshIfNeeded();
                return;
            }

            if (dragging != DraggingType.Horizontal && Math.Abs(e.Y - mouseDownPoint.Y) > DRAG_TOLERANCE)
            {
                // Without a vertical bar the drag is locked to horizontal, so vertical movement
                // does nothing for the rest of this press.
                if (!verticalBarVisible)
                {
                    // Vertical drag is not allowed when vertical scroll bar is hidden
                    dragging = DraggingType.Horizontal;
                    return;
                }

                dragging = DraggingType.Vertical;
                TopPadding = lastShiftedY + e.Y - mouseDownPoint.Y;
                // Dragging cannot move the first row below the top margin, and the content is
                // pushed down again if its bottom rises above the control's bottom.
                TopPadding = Math.Min(extraShiftYTop, TopPadding);
                // update height of content and scroll bar visibility
                geneRenderHeight = TopPadding + (visibleTranscriptCount * transcriptRenderY) + 20 + SystemInformation.VerticalScrollBarWidth;
                if (geneRenderHeight < Height)
                {
                    TopPadding += Height - geneRenderHeight;
                }

                // save max value which can be reached
                var max = extraShiftYTop + (visibleTranscriptCount * transcriptRenderY) + 20 + SystemInformation.VerticalScrollBarWidth;
                var value = extraShiftYTop - TopPadding;
                if (geneRenderHeight >= Height)
                {
                    UpdateTranscriptViewVerticalScroll(value, max, Height);
                }
                RefreshIfNeeded();
            }
        }

        /// <summary>
        /// A press that became a drag only ends the drag; otherwise it counts as a click that
        /// selects the transcripts under the point and toggles a CDS expander when its box column
        /// is hit.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            isMouseDown = false;

            if (dragging != DraggingType.None)
            {
                dragging = DraggingType.None;
                return;
            }

            // dy tracks each visible row's band, offset 4 pixels from TopPadding, for the expander
            // hit test.
            int dy = TopPadding + 4;
            mouseNucPos = GeneRendering.ConvertPixelToNucPosition(pseudoPxIntervals, e.X);
            Transcript cdsParent = null;
            // This local shadows the field of the same name and holds the clicked group's state
            // before the toggle.
            bool cdsCollapsed = false;
            foreach (Transcript geneCoord in transcriptList)
            {
                if (geneCoord.IsClickableArea(e.Y, mouseNucPos))
                {
                    GeneCoordsChanged?.Invoke(this, new SelectedTranscriptChangedEventArgs(geneCoord.GeneNo));
                    SelectGene(geneCoord.GeneNo);
                }

                // ReSort empties CdsChildrenIds for the other sort orders, so this test can only
                // succeed under ByCdsLength.
                if (dy < e.Y && e.Y <= dy + transcriptRenderY &&
                    geneCoord.IsCdsParent &&
                    geneCoord.CdsChildrenIds.Any() &&
                    cdsTreeControl_ShiftX < e.X && e.X <= cdsTreeControl_ShiftX + cdsTreeControl_Width)
                {
                    cdsParent = geneCoord;
                    cdsCollapsed = cdsParent.IsCollapsed == true;
                    geneCoord.IsCollapsed = !cdsCollapsed;
                }

                // Children follow their head in the list, so they are toggled to the same new
                // state as the clicked parent.
                if (cdsParent != null && cdsParent.CdsChildrenIds.Contains(geneCoord.GeneNo))
                {
                    geneCoord.IsCollapsed = !cdsCollapsed;
                }

                if (geneCoord.IsVisible)
                {
                    dy += transcriptRenderY;
                }
            }

            UpdateCdsCollapseStatus();
            UpdateWidth();
            // Refresh redraws at once, unlike the RefreshIfNeeded calls elsewhere.
            Refresh();
        }

        /// <summary>
        /// Clears hover highlights, the balloon and any drag state so the next frame shows no
        /// pointer-dependent content.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            highlightedIntervals.Clear();
            mouseNucPos = 0;
            showBalloon = false;
            dragging = DraggingType.None;
            RefreshIfNeeded();
        }

        private void TranscriptView_MouseEnter(object sender, EventArgs e)
        {
            Application.AddMessageFilter(filter);
        }

        private void TranscriptView_MouseLeave(object sender, EventArgs e)
        {
            Application.RemoveMessageFilter(filter);
        }

        /// <summary>
        /// Zooms around the pointer only inside the drawn gene area; the event is marked handled so
        /// the container does not scroll too.
        /// </summary>
        private void TranscriptView_MouseWheel(object sender, MouseEventArgs e)
        {
            try
            {
                isMouseWheelEventEnable = true;
                mouseNucPos = 0;
                if (e is HandledMouseEventArgs handledMouseEventArgs)
                    handledMouseEventArgs.Handled = true; // prevent container control to perform scrolling
                if (e.X > extraShiftXLeft + LeftPadding && e.X < extraShiftXLeft + LeftPadding + GeneRenderWidth)
                {
                    // Speed-sensitive wheels take |Delta|/30 zoom steps per frame, so a delta of
                    // 120 gives 4.
                    int dx = 1;
                    //used to set zoom speed
                    if (AbstractBaseElement.IsMouseWheelSpeedSensitive)
                        dx = Math.Abs(e.Delta / ALPHA_LIGHT_COLOR);

                    // Up to five animated frames 20 ms apart, each multiplying zoom by 1.06 per
                    // step; four steps per frame over five frames gives 1.06^20, about 3.2.
                    const int iterationCount = 5;
                    for (int i = 0; i < iterationCount; i++)
                    {
                        // Zooming in stops at zoom 700 or once a nucleotide is wider than 30
                        // pixels; zooming out snaps to 1 at or below 1.001.
                        if ((zoom >= 700 && e.Delta > 0) || (pixPerNuc > 30 && e.Delta > 0))
                            break;
                        double prevZoom = zoom;
                        if (e.Delta > 0)
                        {
                            for (int j = 0; j < dx; j++)
                            {
                                if (pixPerNuc >= 30)
                                    break;

                                zoom *= ZOOM_FACTOR;
                            }
                        }
                        else
                        {
                            for (int j = 0; j < dx; j++)
                            {
                                zoom /= ZOOM_FACTOR;
                                if (zoom <= 1.001f)
                                {
                                    zoom = 1;
                                    break;
                                }
                            }
                        }

                        // Keeps the nucleotide under the pointer fixed: with pointer 200 pixels
                        // into the area, LeftPadding 0 and zoom going from 1 to 2, LeftPadding
                        // becomes (200*(1-2)+0)/1 = -200.
                        LeftPadding = (int)((((e.X - extraShiftXLeft) * (prevZoom - zoom)) + zoom * LeftPadding) / prevZoom);
                        UpdatePaddings();
                        if (Math.Abs(zoom - 1) < TOLERANCE)
                        {
                            zoom = 1;
                            LeftPadding = 0;
                            break;
                        }
                        RenderTranscriptsOnly();
                        Thread.Sleep(20);
                    }

                    // After the animation the horizontal bar is shown only when zoom differs from
                    // 1, and the final extent is published.
                    UpdatePaddings();
                    UpdateScrollVisibility(true, Math.Abs(zoom - 1) >= TOLERANCE);
                    UpdateTranscriptViewHorizontalScroll(Math.Abs(LeftPadding), extraShiftXLeft + GeneRenderWidth + extraShiftXRight, Width);
                    RefreshIfNeeded();
                }
            }
            finally
            {
                // Cleared in finally so UpdateWidth and UpdateHeight work again even if zooming
                // throws.
                isMouseWheelEventEnable = false;
            }
        }

        /// <summary>
        /// Copies all options, re-sorts only when the sort order changed, then rebuilds margins,
        /// row metrics, zoom and scroll extents in that order.
        /// </summary>
        private void OnTranscriptViewOptionsChanged(object sender, TranscriptOptionsChangedEventArgs e)
        {
            GeneSortStatus prevGeneSortStatus = geneSortStatus;
            labelsVisibility = e.LabelVisibility;
            labelsTrimmed = e.LabelsTrimmedChecked;
            showResidual = e.ShowResidualChecked;
            nameLocation = e.NameVisibility;
            geneSortStatus = e.GeneSortValue;

            if (prevGeneSortStatus != geneSortStatus)
            {
                // Sorting by name with names hidden forces names onto the left.
                if (geneSortStatus == GeneSortStatus.ByName && nameLocation == NameLocation.Hide)
                {
                    nameLocation = NameLocation.Left;
                }
                ReSort();
            }

            UpdateExtraShiftSpace();
            CalcTranscriptRenderHeight();
            transcriptRenderY = transcriptRenderHeight;
            ResetZoom();
            UpdateScrollVisibility(true, Math.Abs(zoom - 1) >= TOLERANCE);
            UpdateTranscriptViewHorizontalScroll(Math.Abs(LeftPadding), extraShiftXLeft + GeneRenderWidth + extraShiftXRight, Width);
            UpdateWidth();
            UpdateHeight();
            UpdateTrimPositionCheckboxEnability();
            RefreshIfNeeded();
        }

        /// <summary>
        /// Reports horizontal scroll value, maximum and page size to the hosting form, which owns
        /// the scroll bars.
        /// </summary>
        private void UpdateTranscriptViewHorizontalScroll(int value, int max, int largeChange)
        {
            ScrollValueChanged?.Invoke(null, new ScrollValueChangedEventArgs(true, value, max, largeChange));
        }

        private void UpdateTranscriptViewVerticalScroll(int value, int max, int largeChange)
        {
            ScrollValueChanged?.Invoke(null, new ScrollValueChangedEventArgs(false, value, max, largeChange));
        }

        /// <summary>
        /// Resizing changes the visible width and height, so paddings and scroll extents are
        /// recomputed.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateWidth();
            UpdateHeight();
        }

        /// <summary>
        /// Builds the shared lookup data: a null list becomes empty, and every exon and intron is
        /// added to its range tree keyed by Left and Right, carrying a GenePiece with its
        /// Start..End span and owning transcript.
        /// </summary>
        public static TranscriptData FormatTranscriptData(IList<Transcript> transcripts)
        {
            bool anyCds = false;
            bool anyName = false;
            var exonTree = new RangeTree<int, GenePiece>();
            var intronTree = new RangeTree<int, GenePiece>();
            transcripts = transcripts ?? new List<Transcript>();

            foreach (Transcript transcript in transcripts)
            {
                foreach (Exon exon in transcript.Exons)
                {
                    exonTree.Add(
                        exon.Left,
                        exon.Right,
                        new GenePiece(new IntLightInterval(exon.Start, exon.End), transcript));
                }
                foreach (Interval intron in transcript.GetIntrons(true))
                {
                    intronTree.Add(
                        intron.Left,
                        intron.Right,
                        new GenePiece(new IntLightInterval(intron.Start, intron.End), transcript));
                }

                // AnyCds and AnyName record whether any transcript has a CDS or a non-empty name.
                if (transcript.CdsLength > 0)
                {
                    anyCds = true;
                }
                if (!string.IsNullOrEmpty(transcript.GeneName))
                {
                    anyName = true;
                }
            }
            exonTree.Query(0); // force run of precomputing max values
            intronTree.Query(0); // force run of precomputing max values

            return new TranscriptData(transcripts, exonTree, intronTree, anyCds, anyName);
        }

        /// <summary>
        /// Detaches itself and releases the assets builder, which owns the drawing resources.
        /// </summary>
        private void OnDisposing(object sender, EventArgs e)
        {
            Disposed -= OnDisposing;
            assetsBuilder?.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets only the default size of 429 by 307.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            Size = new Size(429, 307);
            ResumeLayout(false);
        }

        /// <summary>
        /// Moves label anchors sideways so rotated labels 15 pixels apart do not overlap: labels
        /// too close to a kept neighbour are dropped first, then overlapping 15-pixel blocks are
        /// merged and widened until stable and laid out left to right.
        /// </summary>
        private class Spreader
        {
            private const int WIDTH = 15;

            private readonly IList<Tuple<int, LabelLocation>> items;
            private int numBlocks;
            private int screenWidth;
            public bool IsLabelsUnited;

            /// <summary>
            /// Orders labels by position, ascending for IsDir and descending otherwise, and with 30
            /// or more labels drops any whose X is within 5 pixels of the last kept one, marking
            /// that one united: X 100, 103, 104, 120 keeps 100 and 120.
            /// </summary>
            public Spreader(IDictionary<int, LabelLocation> items, bool isDir,int width)
            {
                this.items = new List<Tuple<int, LabelLocation>>();
                screenWidth = width;
                IEnumerable<KeyValuePair<int, LabelLocation>> orderedKeys;
                if (isDir)
                {
                    orderedKeys = from key in items orderby key.Key ascending select key;
                }
                else
                {
                    orderedKeys = from key in items orderby key.Key descending select key;
                }
                int prevRight = -5;
                int btwSpace = 5;
                bool forceLabelsVisible = items.Count < ALPHA_LIGHT_COLOR;
                LabelLocation prevLabelLocation = null;
                foreach (var kvp in orderedKeys)
                {
                    if (!forceLabelsVisible && kvp.Value.X <= prevRight + btwSpace)
                    {
                        if (prevLabelLocation != null)
                        {
                            prevLabelLocation.IsUnited = true;
                            IsLabelsUnited = true;
                        }
                        continue;
                    }

                    prevRight = kvp.Value.X;
                    // Kept labels are copied, so spreading never changes the LabelLocation objects
                    // in the caller's dictionary.
                    prevLabelLocation = new LabelLocation
                    {
                        X = kvp.Value.X,
                        ShiftedX = kvp.Value.ShiftedX,
                        Y = kvp.Value.Y,
                        IsMain = kvp.Value.IsMain
                    };
                    this.items.Add(Tuple.Create(kvp.Key, prevLabelLocation));
                }
            }

            /// <summary>
            /// Spreads and merges until a pass merges nothing; if no block ever merged, anchors
            /// stay as they are.
            /// </summary>
            public void ArrangeItems()
            {
                if (items == null) return;
                IList<Block> blocks = new List<Block>(items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    Tuple<int, LabelLocation> kvp = items[i];
                    int left = kvp.Item2.ShiftedX;
                    Block nb = new Block(i, i, left, WIDTH);
                    blocks.Add(nb);
                }
                numBlocks = blocks.Count;

                do
                {
                    SpreadBlocks(blocks);
                } while (MergeBlocks(blocks) != 0);

                if (items.Count == numBlocks)
                {
                    return;
                }

                // Each merged block starts at the later of its Left and the previous block's end,
                // and its labels are placed one width apart.
                const int space = 0;
                int lastRight = 0;
                for (int i = 0; i < numBlocks; i++)
                {
                    Block blk = blocks[i];
                    if (blk.Count <= 0)
                        continue;
                    lastRight = Math.Max(lastRight, blk.Left);
                    int k = 0;
                    for (int j = blk.StartIndex; j <= blk.EndIndex; j++)
                    {
                        items[j].Item2.ShiftedX = lastRight;
                        lastRight += blk.WidthList[k++] + space;
                    }
                }

                // When all labels fit across the width, labels past the right bound are pulled
                // back, packed 15 pixels apart leftward from the bound, stopping at the first
                // label already inside.
                if (screenWidth - WIDTH * (items.Count - 1) > 0)
                {
                    int lastPos = screenWidth;
                    for (int i = items.Count - 1; i >= 0; i--)
                    {
                        Tuple<int, LabelLocation> kvp = items[i];
                        if (kvp.Item2.ShiftedX <= lastPos)
                            break;
                        kvp.Item2.ShiftedX = lastPos;
                        lastPos -= WIDTH;
                    }
                }
            }

            /// <summary>
            /// Returns fresh copies keyed by nucleotide position, including the united flag set
            /// while filtering.
            /// </summary>
            public IDictionary<int, LabelLocation> GetDictionary()
            {
                var spreadItems = new Dictionary<int, LabelLocation>();
                foreach (Tuple<int, LabelLocation> kvp in items)
                {
                    spreadItems[kvp.Item1] = new LabelLocation
                    {
                        X = kvp.Item2.X,
                        ShiftedX = kvp.Item2.ShiftedX,
                        Y = kvp.Item2.Y,
                        IsMain = kvp.Item2.IsMain,
                        IsUnited = kvp.Item2.IsUnited
                    };
                }

                return spreadItems;
            }

            /// <summary>
            /// Widens each multi-label block by half its accumulated overlap on each side, then
            /// resets it; an odd overlap loses one pixel to integer division.
            /// </summary>
            private void SpreadBlocks(IList<Block> blocks)
            {
                if (blocks.Count < 1)
                {
                    return;
                }

                for (int i = 0; i < numBlocks; i++)
                {
                    Block blk = blocks[i];
                    if (blk.Count <= 1)
                        continue;
                    blk.Left -= blk.AdditionalWidth / 2;
                    blk.Right += blk.AdditionalWidth / 2;
                    blk.AdditionalWidth = 0;
                }
            }

            /// <summary>
            /// One left-to-right pass merges each block into its left neighbour when they overlap
            /// and compacts survivors to the front; numBlocks then counts the live prefix and the
            /// return value is how many were absorbed.
            /// </summary>
            private int MergeBlocks(IList<Block> blocks)
            {
                if (blocks.Count < 2)
                {
                    return 0;
                }

                Block leftBlock = blocks[0];
                int ri = 0;
                for (int i = 1; i < numBlocks; i++)
                {
                    Block rightBlock = blocks[i];
                    if (leftBlock.Overlaps(rightBlock))
                    {
                        leftBlock.MergeWith(rightBlock);
                    }
                    else
                    {
                        blocks[ri] = leftBlock;
                        leftBlock = rightBlock;
                        ri++;
                    }
                }

                blocks[ri] = leftBlock;
                ri++;

                int mergedCount = numBlocks - ri;
                numBlocks = ri;
                return mergedCount;
            }

            /// <summary>
            /// An inclusive pixel range holding a run of consecutive labels, given by
            /// StartIndex..EndIndex, with each label's width kept in WidthList for the final
            /// layout.
            /// </summary>
            private class Block
            {
                public int StartIndex;
                public int EndIndex;
                public int Left;
                public int Right;
                public int Width => Right - Left + 1;
                public int AdditionalWidth;
                public int Count;
                public List<int> WidthList = new List<int>();

                public Block(int startIndex, int endIndex, int left, int width)
                {
                    StartIndex = startIndex;
                    EndIndex = endIndex;
                    Left = left;
                    // Right is inclusive, so a 15-pixel block starting at 100 ends at 114.
                    Right = left + width - 1;
                    AdditionalWidth = 0;
                    Count = endIndex - startIndex + 1;
                    WidthList.Add(Width);
                }

                /// <summary>
                /// Inclusive overlap test: blocks 100..114 and 114..128 overlap, 100..114 and
                /// 115..129 do not.
                /// </summary>
                public bool Overlaps(Block other)
                {
                    return other.Left > Left ? other.Left <= Right : Left <= other.Right;
                }

                /// <summary>
                /// One less than the number of shared pixels: 100..114 and 110..124 give 4.
                /// </summary>
                private int GetAdditionalWidth(Block other)
                {
                    return Math.Min(Right, other.Right) - Math.Max(Left, other.Left);
                }

                /// <summary>
                /// After merging 100..114 with 110..124 the block is 100..124 with overlap 4, which
                /// the next spread turns into 98..126.
                /// </summary>
                public void MergeWith(Block other)
                {
                    AdditionalWidth += GetAdditionalWidth(other);
                    Count += other.Count;
                    Left = Math.Min(Left, other.Left);
                    Right = Math.Max(Right, other.Right);
                    StartIndex = Math.Min(StartIndex, other.StartIndex);
                    EndIndex = Math.Max(EndIndex, other.EndIndex);
                    WidthList.AddRange(other.WidthList);
                }

                public override string ToString()
                {
                    return string.Format("[{0}..{1} : {2} pieces]", Left, Right, Count);
                }

            }

        }

        /// <summary>
        /// Stored in the range trees so a hit on a position leads back to the piece's span and its
        /// transcript row.
        /// </summary>
        public struct GenePiece
        {
            public readonly IntLightInterval Span;
            public readonly Transcript ParentTranscript;

            public GenePiece(IntLightInterval span, Transcript parentTranscript)
            {
                Span = span;
                ParentTranscript = parentTranscript;
            }
        }

        /// <summary>
        /// Immutable bundle produced by FormatTranscriptData and consumed by Populate and
        /// OnMouseMove.
        /// </summary>
        public struct TranscriptData
        {
            public readonly IList<Transcript> Transcripts;
            public readonly IRangeTree<int, GenePiece> ExonTree;
            public readonly IRangeTree<int, GenePiece> IntronTree;
            public readonly bool AnyCds;
            public readonly bool AnyName;


            public TranscriptData(IList<Transcript> transcripts, IRangeTree<int, GenePiece> exonTree, IRangeTree<int, GenePiece> intronTree, bool anyCds, bool anyName)
            {
                Transcripts = transcripts;
                ExonTree = exonTree;
                IntronTree = intronTree;
                AnyCds = anyCds;
                AnyName = anyName;
            }
        }

        /// <summary>
        /// Axis locked for the current press; None means no drag has started yet.
        /// </summary>
        private enum DraggingType
        {
            None,
            Horizontal,
            Vertical
        }
        /// <summary>
        /// Row order used by ReSort; only ByCdsLength builds CDS groups and draws expander
        /// controls.
        /// </summary>
        public enum GeneSortStatus
        {
            ByName,
            ByUnsplicedSeqLength,
            ByCdsLength
        }

        /// <summary>
        /// HideIdentical drops labels flagged IsMain unless hover highlights exist; HideAll stops
        /// label collection.
        /// </summary>
        public enum LabelsVisibility
        {
            ShowAll,
            HideIdentical,
            HideAll
        }

        /// <summary>
        /// Middle adds 10 pixels above and below the exon band, and Left widens the left margin to
        /// 120 pixels.
        /// </summary>
        public enum NameLocation
        {
            Hide,
            Left,
            Middle
        }

    }
}
