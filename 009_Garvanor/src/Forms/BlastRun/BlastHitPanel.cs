/*
 * Draws the BLAST HSPs of one map in two linked views: a bar for the aligned sequence and a genome
 * axis with a ruler. Each HSP element is drawn as a box near the genome axis, a rectangle on the
 * aligned-sequence bar and a ribbon path between them. The controller drives the panel through
 * HandleDataChanged and HandleBusyChanged. Rebuild replaces the genome PlotImpl, its AxisAnimator
 * and, when needed, the GenomeHspBuilder (which is handed this control), then finds the visible
 * hits, orients the aligned sequence and zooms. Dragging scrolls the genome axis, the wheel zooms
 * it with animation, and clicking an element selects that HSP through the controller. The sets
 * selectedHspIds and visibleHitIds are shared by selection handling, painting and hover reporting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Qualara.Blast;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Common.Axis;
using Qualara.GUI;
using NorveRel.Blast;
using NorveRel.Plate;
using DevExpress.XtraEditors;
using LandaNor.EngineLib;
using Garvanor.Properties;

namespace Garvanor.Forms.BlastRun {
    [Description("Displays the zoomable blast hit details on the new blast details form")]
    public partial class BlastHitPanel : UserControl, IBlastView {
        private static readonly Brush GENOME_AXIS_BRUSH = Brushes.Black;
        /// <summary>
        /// Half-transparent light gray laid over the whole clip area when the control is disabled,
        /// which FindVisibleHitIds does whenever no selected HSP has a hit to show.
        /// </summary>
        private static readonly Brush DISABLED_BRUSH = new SolidBrush(Color.FromArgb(128, Color.LightGray));
        private static readonly Brush TRIANGLE_BRUSH = Brushes.Black;
        /// <summary>
        /// Empty exclusion list, so OrientAlignedSeq counts every HSP of a visible hit.
        /// </summary>
        private static readonly Qualara.Db.NumId[] EMPTY_IDS = { };

        /// <summary>
        /// Pixel floor for the magnitude of both plots; it is passed to every PlotImpl and used as
        /// the lower bound of MaxMagnitudePix.
        /// </summary>
        internal const int MIN_HSP_THICKNESS = 4;
        /// <summary>
        /// Width of the genome axis bar across its direction; AdjustBarPositions centers it using
        /// integer division, so 3/2 = 1 puts it one pixel before the box's center line.
        /// </summary>
        internal const int GENOME_AXIS_THICKNESS = 3;
        /// <summary>
        /// Pixels between the end of the aligned-sequence bar and its direction arrow.
        /// </summary>
        internal const int ARROW_GAP = 8;
        /// <summary>
        /// Passed to FillTriangle, and used by LevitateTriangleApex to judge whether a selection
        /// triangle would reach the genome axis.
        /// </summary>
        internal const int TRIANGLE_SIZE = 5;

        /// <summary>
        /// Maps aligned-sequence positions to pixels; OrientAlignedSeq replaces it, and it is null
        /// when there is no aligned sequence with a known length, which stops HSP painting.
        /// </summary>
        internal PlotImpl AlSeqCoords;
        /// <summary>
        /// Maps genome positions to pixels; Rebuild creates a new instance for each map it
        /// receives, so anything holding the old instance must be recreated with it.
        /// </summary>
        internal PlotImpl GenomeCoords;
        /// <summary>
        /// Moves GenomeCoords between view states on timerAnimation and calls genomeAxis_Tick on
        /// each step.
        /// </summary>
        private AxisAnimator genomeAxisAnimator;
        private readonly RulerSpec ruler;

        /// <summary>
        /// Sequence of the currently selected HSP, as reported by the controller.
        /// </summary>
        internal BlastAlignedSequence AlignedSeq;
        /// <summary>
        /// HSPs of the selected map; null when there is no map.
        /// </summary>
        private IList<BlastHspResult> hsps;

        /// <summary>
        /// Runs from 0 to Length-1, and is inverted when most visible HSPs run against the genome;
        /// its direction picks the bar colours, the arrow side and the label side.
        /// </summary>
        private Interval alignedSeqSpan;
        /// <summary>
        /// Genome axis bar in control pixels, set by AdjustBarPositions and used for painting, tick
        /// clipping and triangle placement.
        /// </summary>
        private Rectangle genomeAxisRect;
        /// <summary>
        /// Cached size of the map name; Rebuild sets it to empty so the next paint measures it
        /// again.
        /// </summary>
        private SizeF axisLabelSize;

        /// <summary>
        /// The aligned-sequence bar sits at 0.3 of the control's cross size and the genome axis at
        /// 0.75.
        /// </summary>
        internal readonly BoxLayout AlSeqLayout;
        internal readonly BoxLayout GenomeLayout;
        private readonly TransparentSpinnerOverlay spinner;

        private bool isHorizontal;
        /// <summary>
        /// Null when the map has no HSPs; it is replaced when the map or the aligned sequence
        /// changes, or when the orientation flips.
        /// </summary>
        private GenomeHspBuilder hspBuilder;
        private string mapName;
        /// <summary>
        /// Base zoom multiplier per wheel notch group; see BlastHitPanel_MouseWheel.
        /// </summary>
        internal const double ZOOM_FACTOR = 2;
        /// <summary>
        /// Upper bound for genome zoom, in pixels per genome unit.
        /// </summary>
        internal const double MAX_PIX_PER_NUC = 10;
        public const int ZOOM_DURATION_MILLIS = 500;
        public const int SCROLL_DURATION_MILLIS = 750;
        /// <summary>
        /// Ids of the HSPs selected in the controller, refreshed by FindVisibleHitIds.
        /// </summary>
        private readonly HashSet<Qualara.Db.NumId> selectedHspIds;

        [Description("If false, the HSPs will be shown vertically")]
        [DefaultValue(true)]
        public bool IsHorizontal {
            get { return isHorizontal; }
            // Dropping the builder makes Rebuild create a new one for the new layout. Clearing the
            // visible hits makes the next FindVisibleHitIds report a change.
            set {
                if (isHorizontal != value) {
                    isHorizontal = value;
                    hspBuilder = null;
                    visibleHitIds.Clear();
                    Rebuild();
                }
            }
        }

        /// <summary>
        /// Ids of the hits that own at least one selected HSP. HSPs of other hits are drawn with
        /// the foreign brush set.
        /// </summary>
        private HashSet<Qualara.Db.NumId> visibleHitIds;
        /// <summary>
        /// Scratch set that FindVisibleHitIds fills and then swaps with visibleHitIds, so no set is
        /// allocated on each selection.
        /// </summary>
        private HashSet<Qualara.Db.NumId> newVisibleHitIds;
        /// <summary>
        /// Filled by ZoomToSelection with the parent hit of each selected HSP, to gather every HSP
        /// of those hits.
        /// </summary>
        private readonly LinkedSet<BlastHitResult> allHits = new LinkedSet<BlastHitResult>();
        /// <summary>
        /// Start of the current left-button drag; Point.Empty when no drag is in progress.
        /// </summary>
        private Point lastMousePosition;
        /// <summary>
        /// False while hsp_ElementClick pushes its own selection to the controller, so
        /// HandleDataChanged skips its selection handling for that round.
        /// </summary>
        private bool reactToSelection;
        [Description("Fires when the mouse is moving over the alignment ribbon; use this to highlight the current alignment column as text.")]
        public event EventHandler<AlignmentMouseOverEventArgs> MouseOverAlignment;
        /// <summary>
        /// Genome units added on each side of the hits' span when zooming. For example, hits
        /// covering 1000..2000 are fitted as 700..2300.
        /// </summary>
        private const int NUC_ZOOM_MARGIN = 300;

        private Brush alignedSeqBrush;
        private Brush alignedSeqTextBrush;
        private Pen alignedSeqPen;
        private const int AXIS_TEXT_PADDING = 2;
        private const int AXIS_ARROW_WIDTH = 2;

        public BlastHitPanel() {
            InitializeComponent();

            selectedHspIds = new HashSet<Qualara.Db.NumId>();
            visibleHitIds = new HashSet<Qualara.Db.NumId>();
            newVisibleHitIds = new HashSet<Qualara.Db.NumId>();
            this.spinner = GuiUtils.CreateLargeSpinnerOverlay(this, null);
            this.isHorizontal = true;
            this.DoubleBuffered = true;
            // Placeholder plots over 0..1, so layout and painting have mappings before the first
            // Rebuild.
            this.AlSeqCoords = new PlotImpl(new Interval(0, 1), 1, MIN_HSP_THICKNESS);
            this.GenomeCoords = new PlotImpl(new Interval(0, 1), 1, MIN_HSP_THICKNESS);
            this.genomeAxisAnimator = new AxisAnimator(GenomeCoords, this.genomeAxis_Tick, timerAnimation);
            this.AlSeqLayout = new BoxLayout {
                AxisPosition = 0.3,
                AxisThickness = 0.3,
                MaxAxisThicknessPix = 30,
                Margin = 0.2,
                MaxMarginPix = 80,
            };
            this.GenomeLayout = new BoxLayout {
                AxisPosition = 0.75,
                AxisThickness = 0.6,
                MaxAxisThicknessPix = 80,
                Margin = 0.1,
                MaxMarginPix = 10,
            };
            this.hspBuilder = null;
            this.axisLabelSize = SizeF.Empty;
            this.mapName = null;
            this.hsps = null;
            // The ruler starts with an identity mapping; Rebuild switches it to
            // GenomeModelToScreen.
            this.ruler = new RulerSpec(i => i, null, null, true, true) {
                Font = Globals.FontLabel,
                Brush = GENOME_AXIS_BRUSH,
                IsHorizontal = this.IsHorizontal,
                IsBpUnits = true,
                LabelsAboveAxis = true,
                ExtraTickCount = 2,
                Verbose = false
            };
            this.reactToSelection = true;
            CreateBrushes();
            this.MouseWheel += this.BlastHitPanel_MouseWheel;
            this.Disposed += this_Disposed;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BlastHitDetailsController Controller { get; set; }

        /// <summary>
        /// Loading aligned sequences, hits, maps or HSPs always rebuilds. Selection changes are
        /// handled only when reactToSelection is set, and a rebuild done for loaded data is not
        /// repeated for them.
        /// </summary>
        public void HandleDataChanged(BlastHitDetailsController.Items loadedItems, BlastHitDetailsController.Items selectedItems) {
            bool rebuilt = false;
            if ((loadedItems & (BlastHitDetailsController.Items.AlignedSeqs | BlastHitDetailsController.Items.Hits |
                                BlastHitDetailsController.Items.Maps | BlastHitDetailsController.Items.Hsps)) != 0) {
                Rebuild();
                rebuilt = true;
            }
            if (!reactToSelection) return;
            if ((selectedItems & (BlastHitDetailsController.Items.Maps | BlastHitDetailsController.Items.AlignedSeqs)) > 0) {
                if (!rebuilt) Rebuild();
            } else if ((selectedItems & BlastHitDetailsController.Items.Hsps) > 0) {
                var alignedSeqId = this.AlignedSeq?.Id ?? Qualara.Db.NumId.INVALID_ID;
                var selectedHspSeqId = Controller.GetSeqForSelectedHsp()?.Id ?? Qualara.Db.NumId.INVALID_ID;
                // A rebuild is needed when there is no builder, when the builder holds fewer
                // elements than there are selected HSPs, or when the selected HSP belongs to a
                // different sequence than the one shown.
                if (hspBuilder == null || hspBuilder.CountElements() < selectedHspIds.Count || selectedHspSeqId != alignedSeqId) {
                    if (!rebuilt) Rebuild();
                } else {
                    // If the set of visible hits changed, the elements are refreshed, the
                    // orientation recomputed and the view animated to the new hits. A selection
                    // within the same hits only repaints.
                    if (FindVisibleHitIds()) {
                        hspBuilder?.RefreshHspElements();
                        OrientAlignedSeq();
                        ZoomToSelection(true);
                    }
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Genome positions per alignment column: 3 for protein runs, otherwise 1. For example, in
        /// a protein run a genome offset of 7 becomes column 7/3 = 2.
        /// </summary>
        internal int GenomeStep => Controller == null || Controller.BlastRun == null ? 1 : (Controller.BlastRun.SequenceType == SequenceType.Protein ? 3 : 1);

        /// <summary>
        /// Rebuilds selectedHspIds from the controller and collects their hits. When the hit set
        /// differs, the two sets are swapped and true is returned. In every case the finally block
        /// enables the control only if at least one hit is visible.
        /// </summary>
        private bool FindVisibleHitIds() {
            newVisibleHitIds.Clear();
            var selectedHsps = Controller.GetSelectedHsps();
            selectedHspIds.Clear();
            foreach (var hsp in selectedHsps) {
                selectedHspIds.Add(hsp.Id);
                newVisibleHitIds.Add(hsp.Parent.Hit.Id);
            }
            try {
                if (!visibleHitIds.ContainsSameElements(newVisibleHitIds)) {
                    var previous = visibleHitIds;
                    visibleHitIds = newVisibleHitIds;
                    newVisibleHitIds = previous;
                    return true;
                } else {
                    return false;
                }
            } finally {
                var enabled = visibleHitIds.Count > 0;
                if (Enabled != enabled) Enabled = enabled;
            }
        }

        internal bool IsHitVisible(Qualara.Db.NumId hitId) {
            return visibleHitIds.Contains(hitId);
        }

        /// <summary>
        /// The target span covers every HSP, with a genome span, of each hit that owns a selected
        /// HSP, not only the selected HSPs, widened by NUC_ZOOM_MARGIN.
        /// </summary>
        private void ZoomToSelection(bool animate) {
            if (Controller == null) return;
            var startState = ModelAxis.ViewState.Empty;
            var endState = ModelAxis.ViewState.Empty;
            if (GenomeCoords != null) {
                var selectedHsps = Controller.GetSelectedHsps();
                if (selectedHsps != null) {
                    allHits.Clear();
                    foreach (var hsp in selectedHsps) {
                        allHits.Add(hsp.Parent);
                    }
                    var allRelevantHsps = allHits.SelectMany(hit => hit.Hit.Hsps, (hit, hsp) => new { hit, hsp })
                        .Where(a => a.hsp != null && a.hsp.GenomeSpan != null)
                        .Select(a => a.hsp).ToArray();
                    if (allRelevantHsps.Length > 0) {
                        int start = allRelevantHsps[0].GenomeSpan.Left;
                        int end = allRelevantHsps[0].GenomeSpan.Right;
                        for (int i = 1; i < allRelevantHsps.Length; i++) {
                            var hsp = allRelevantHsps[i];
                            if (hsp.GenomeSpan.Left < start)
                                start = hsp.GenomeSpan.Left;
                            if (hsp.GenomeSpan.Right > end)
                                end = hsp.GenomeSpan.Right;
                        }
                        // With animation, the start state is the union of the current view and the
                        // target. For example, current 0..5000 with target 700..2300 gives a start
                        // of 0..5000 and an end of 700..2300, and the animator bounces between
                        // them.
                        using (GenomeCoords.CollectState()) {
                            var bounds = new IntervalD(start - NUC_ZOOM_MARGIN, end + NUC_ZOOM_MARGIN);
                            var ext = GetGenomeExtents();
                            if (animate && genomeAxisAnimator != null) {
                                var boundsBefore = GenomeCoords.ScreenToModelBounds(ext).ToOri(ORI.DIR);
                                var startBounds = new IntervalD(Math.Min(boundsBefore.Left, bounds.Left),
                                    Math.Max(boundsBefore.Right, bounds.Right));
                                GenomeCoords.ScrollAndZoomToFit(startBounds, ext);
                                startState = GenomeCoords.GetState();
                                GenomeCoords.ScrollAndZoomToFit(bounds, ext);
                                endState = GenomeCoords.GetState();
                            } else {
                                GenomeCoords.ScrollAndZoomToFit(bounds, ext);
                                endState = GenomeCoords.GetState();
                            }
                        }
                    }
                }
            }
            // The aligned-sequence plot is refitted even when no genome zoom happened.
            ResizeAlSeqCoords();
            // The end state stays empty when no selected hit has an HSP with a genome span, and
            // then the genome view is left where it is.
            if (!endState.IsEmpty) {
                if (animate && genomeAxisAnimator != null) {
                    genomeAxisAnimator.StartBounce(startState, endState, SCROLL_DURATION_MILLIS);
                } else if (hspBuilder != null) {
                    hspBuilder.JumpTo(endState);
                }
            }
        }

        /// <summary>
        /// Fits the aligned-sequence plot to its layout box along the HSP direction.
        /// </summary>
        private void ResizeAlSeqCoords() {
            if (AlSeqCoords != null) {
                var span = AlSeqLayout.GetExtents(!IsHorizontal);
                AlSeqCoords.FitToScreen(span);
            }
        }

        public void HandleBusyChanged(BlastHitDetailsController.Items busyItems) {
            // The spinner shows only while hits, maps or HSPs are busy, not aligned sequences.
            spinner.Visible = (busyItems & (BlastHitDetailsController.Items.Hits | BlastHitDetailsController.Items.Maps | BlastHitDetailsController.Items.Hsps)) != 0;
            Refresh();
        }

        /// <summary>
        /// Reloads everything from the controller. The order matters: layout before orientation and
        /// zoom, and visible hits before OrientAlignedSeq, which counts only HSPs of visible hits.
        /// Nothing happens without a controller.
        /// </summary>
        private void Rebuild() {
            if (Controller == null) return;
            axisLabelSize = SizeF.Empty;
            buttonRotate.Image = isHorizontal ? Resources.rotate_90_cw : Resources.rotate_90_ccw;
            var mapHsps = Controller.GetSelectedMapHsps();
            ruler.IsHorizontal = IsHorizontal;
            // The previous sequence id is kept so that a new aligned sequence forces a new builder
            // even on the same map.
            var prevAlignedSeqId = AlignedSeq == null ? Qualara.Db.NumId.INVALID_ID : AlignedSeq.Id;
            AlignedSeq = Controller.GetSeqForSelectedHsp();
            var alignedSeqId = AlignedSeq == null ? Qualara.Db.NumId.INVALID_ID : AlignedSeq.Id;
            if (mapHsps != null) {
                var map = mapHsps.MapItem;
                this.mapName = map.MapName;
                // Missing map bounds default to start 0 and end start+1, so a map without
                // coordinates spans a single unit.
                var mapStart = (int)(map.Start ?? 0);
                var mapEnd = (int)(map.End ?? mapStart + 1);
                this.hsps = mapHsps.Hsps;
                // A new PlotImpl is made for every map, so the animator must be recreated against
                // it. The ruler reads GenomeCoords through GenomeModelToScreen at call time, so it follows the
                // replacement.
                GenomeCoords = new PlotImpl(new Interval(mapStart, mapEnd), 1, MIN_HSP_THICKNESS);
                GenomeCoords.ChangeMagnitudeScale(0, 100);
                ruler.ModelToScreen = GenomeModelToScreen;
                if (genomeAxisAnimator != null) genomeAxisAnimator.Dispose();
                genomeAxisAnimator = new AxisAnimator(GenomeCoords, this.genomeAxis_Tick, timerAnimation);
                // A map without HSPs leaves no builder, and PaintHSPs then draws nothing.
                if (this.hsps == null) {
                    DisposeBuilder();
                } else if (hspBuilder == null || hspBuilder.MapId != map.MapId || prevAlignedSeqId != alignedSeqId) {
                    if (hspBuilder != null) {
                        hspBuilder.ElementClick -= this.hsp_ElementClick;
                        hspBuilder.ElementMouseLeave -= this.hsp_ElementMouseLeave;
                    }
                    // The third value is the inclusive length; for example, a map over 100..199
                    // gives 100.
                    hspBuilder = new GenomeHspBuilder(map.MapId, new LightInterval<int>(mapStart, mapEnd, mapEnd - mapStart + 1), this);
                    var selectedHsps = mapHsps.Hsps.ToList();
                    selectedHsps.Sort((h1, h2) => h1.GenomeSpan.Left.CompareTo(h2.GenomeSpan.Left));
                    hspBuilder.ElementClick += this.hsp_ElementClick;
                    hspBuilder.ElementMouseLeave += this.hsp_ElementMouseLeave;
                    hspBuilder.Rebuild(selectedHsps);
                }
            } else {
                hsps = null;
                DisposeBuilder();
            }
            // Sets MaxMagnitudePix on the new GenomeCoords before it is used for zooming.
            AdjustBarPositions();
            FindVisibleHitIds();
            OrientAlignedSeq();
            ZoomToSelection(false);
            Refresh();
        }

        private Interval GetGenomeExtents() {
            return GenomeLayout.GetExtents(!IsHorizontal);
        }

        /// <summary>
        /// Builds a fresh aligned-sequence plot and counts the visible HSPs whose genome direction
        /// matches or opposes their aligned-sequence direction. If opposing HSPs are in the
        /// majority, the span and plot are inverted (2 matching and 3 opposing invert; a tie does
        /// not). It also moves the ruler labels to the matching side.
        /// </summary>
        private void OrientAlignedSeq() {
            if (AlignedSeq != null && AlignedSeq.Length.HasValue) {
                alignedSeqSpan = new Interval(0, AlignedSeq.Length.Value - 1);
                AlSeqCoords = new PlotImpl(alignedSeqSpan, 1, MIN_HSP_THICKNESS);
                AlSeqCoords.ChangeMagnitudeScale(0, 100);
                var posCount = 0;
                var negCount = 0;
                foreach (var hsp in GetAlignedSeqHsps(EMPTY_IDS)) {
                    if (hsp.GenomeSpan.IsDir == hsp.HspBase.AlignedSequenceSpan.IsDir) posCount++;
                    else negCount++;
                }
                if (posCount < negCount) {
                    alignedSeqSpan = alignedSeqSpan.Inverted();
                    AlSeqCoords.SetInverted(true);
                    ruler.LabelsAboveAxis = IsHorizontal;
                } else {
                    ruler.LabelsAboveAxis = !IsHorizontal;
                }
                var alSeqRect = AlSeqLayout.Bounds;
                // Magnitude is the cross size of the aligned-sequence box, with at least
                // MIN_HSP_THICKNESS.
                AlSeqCoords.MaxMagnitudePix = Math.Max(MIN_HSP_THICKNESS,
                        IsHorizontal ? alSeqRect.Height : alSeqRect.Width);
            } else {
                AlSeqCoords = null;
            }
            // Brushes are recreated because their colour follows the direction of alignedSeqSpan.
            CreateBrushes();
        }

        /// <summary>
        /// Returns HSPs of the current map whose hit is visible and whose id is not excluded, or
        /// nothing without HSPs or a controller. Where is deferred, so visibleHitIds is read when
        /// the result is enumerated.
        /// </summary>
        internal IEnumerable<BlastHspResult> GetAlignedSeqHsps(ICollection<Qualara.Db.NumId> excludedIds) {
            if (hsps == null || Controller == null) return Enumerable.Empty<BlastHspResult>();
            return hsps.Where(hsp => visibleHitIds.Contains(hsp.Parent.Hit.Id) &&
                                     !excludedIds.Contains(hsp.Id));
        }

        /// <summary>
        /// Green when the span is forward or unset, red when inverted. The pens are stock system
        /// pens, so only the two brushes are disposed when replaced.
        /// </summary>
        private void CreateBrushes() {
            if (alignedSeqBrush != null) alignedSeqBrush.Dispose();
            if (alignedSeqTextBrush != null) alignedSeqTextBrush.Dispose();
            if (alignedSeqSpan == null || alignedSeqSpan.IsDir) {
                alignedSeqBrush = new SolidBrush(Color.FromArgb(204, 255, 204));
                alignedSeqTextBrush = new SolidBrush(Color.DarkGreen);
                alignedSeqPen = Pens.DarkGreen;
            } else {
                alignedSeqBrush = new SolidBrush(Color.FromArgb(255, 204, 204));
                alignedSeqTextBrush = new SolidBrush(Color.DarkRed);
                alignedSeqPen = Pens.DarkRed;
            }
        }

        /// <summary>
        /// The scaling value is the control size along the HSP direction and the length value is
        /// the size across it. The genome axis bar is centered in the genome box.
        /// </summary>
        private void AdjustBarPositions() {
            if (GenomeLayout == null || AlSeqLayout == null) return;
            var size = this.Size;
            int scaling; int length;
            if (isHorizontal) {
                scaling = size.Width;
                length = size.Height;
            } else {
                scaling = size.Height;
                length = size.Width;
            }
            var genomeRect = GenomeLayout.LayOut(scaling, length, !isHorizontal);
            AlSeqLayout.LayOut(scaling, length, !isHorizontal);
            if (isHorizontal) {
                var by = (genomeRect.Top + genomeRect.Bottom) / 2;
                genomeAxisRect = new Rectangle(genomeRect.Left, by - GENOME_AXIS_THICKNESS / 2, genomeRect.Width, GENOME_AXIS_THICKNESS);
                if (GenomeCoords != null)
                    GenomeCoords.MaxMagnitudePix = Math.Max(MIN_HSP_THICKNESS, (genomeRect.Height - genomeAxisRect.Height) / 2);
            } else {
                var bx = (genomeRect.Left + genomeRect.Right) / 2;
                genomeAxisRect = new Rectangle(bx - GENOME_AXIS_THICKNESS / 2, genomeRect.Top, GENOME_AXIS_THICKNESS, genomeRect.Height);
                if (GenomeCoords != null)
                    GenomeCoords.MaxMagnitudePix = Math.Max(MIN_HSP_THICKNESS, (genomeRect.Width - genomeAxisRect.Width) / 2);
            }
            // Element screen geometry depends on the new layout, so it is recomputed.
            if (hspBuilder != null)
                hspBuilder.RefreshHspElements();
        }

        private void BlastHitPanel_SizeChanged(object sender, EventArgs e) {
            AdjustBarPositions();
            ResizeAlSeqCoords();
        }

        /// <summary>
        /// Reverse-strand HSPs are drawn before the genome axis and forward-strand ones after it,
        /// so the axis lies above the former and below the latter. The disabled overlay comes last
        /// so it covers everything.
        /// </summary>
        private void BlastHitPanel_Paint(object sender, PaintEventArgs e) {
            var g = e.Graphics;
            PaintAlignedSeqAxis(g);
            PaintHSPs(g, false);
            PaintGenomeAxis(g);
            PaintHSPs(g, true);
            if (!Enabled) {
                g.FillRectangle(DISABLED_BRUSH, g.VisibleClipBounds);
            }
        }

        /// <summary>
        /// Each animation step recomputes element geometry from the moving GenomeCoords and
        /// repaints.
        /// </summary>
        private void genomeAxis_Tick() {
            if (hspBuilder != null) {
                hspBuilder.RefreshHspElements();
                Invalidate();
            }
        }

        private void BlastHitPanel_MouseDown(object sender, MouseEventArgs e) {
            // Only the left button starts a drag.
            if (e.Button == MouseButtons.Left) {
                lastMousePosition = e.Location;
            } else {
                lastMousePosition = Point.Empty;
            }
        }

        private void BlastHitPanel_MouseUp(object sender, MouseEventArgs e) {
            lastMousePosition = Point.Empty;
        }

        private void BlastHitPanel_MouseMove(object sender, MouseEventArgs e) {
            // Mouse moves are ignored while an animation runs, so a drag does not fight the
            // animator.
            if (hspBuilder == null || (genomeAxisAnimator != null && genomeAxisAnimator.IsRunning)) return;
            if (e.Button == MouseButtons.Left) {
                // The drag scrolls by the pixel change along the genome direction since the last
                // event.
                var delta = IsHorizontal ? e.Location.X - lastMousePosition.X : e.Location.Y - lastMousePosition.Y;
                hspBuilder.ScrollBy(delta, GetGenomeExtents());
                lastMousePosition = e.Location;
                Invalidate();
            } else {
                // Without a drag, hover is handled and the alignment column under the pointer is
                // reported.
                hspBuilder.MouseMove(e);
                RaiseMouseOverAlignment(IsHorizontal ? e.X : e.Y);
            }
        }

        /// <summary>
        /// Reports a column only for a selected HSP under the mouse whose genome span contains the
        /// pointer's genome position. The offset is measured from the span start in the span's own
        /// direction and divided by GenomeStep. For example, a reverse span starting at 5000 with
        /// the pointer at 4994 in a protein run gives 6/3 = column 2. Otherwise it reports null and
        /// -1.
        /// </summary>
        private void RaiseMouseOverAlignment(int x) {
            if (hspBuilder == null || GenomeCoords == null) return;
            var el = hspBuilder.ElementUnderMouse;
            if (el == null) return;
            var hsp = el.Model;
            if (hsp != null && hsp.GenomeSpan != null && selectedHspIds.Contains(hsp.Hsp.Id)) {
                var genomeSpan = hsp.GenomeSpan;
                var genomePos = (int)GenomeCoords.ScreenToModel(x);
                if (genomeSpan.Contains(genomePos)) {
                    var dist = genomeSpan.IsDir ? genomePos - genomeSpan.Start : genomeSpan.Start - genomePos;
                    OnMouseOverAlignment(hsp.Hsp, dist / GenomeStep);
                    return;
                }
            }
            OnMouseOverAlignment(null, -1);
        }

        private void BlastHitPanel_MouseWheel(object sender, MouseEventArgs e) {
            if (hspBuilder != null && GenomeLayout != null && GenomeCoords != null) {
                // One notch of 120 gives 120/30 = 4 ticks, so the zoom is 2*4 = 8 times in or 1/8
                // out, and the zoom is never more than MAX_PIX_PER_NUC.
                var relTicks = Math.Max(1, Math.Abs(e.Delta / 30));
                var zoomFactor = e.Delta > 0 ? ZOOM_FACTOR * relTicks : 1 / (ZOOM_FACTOR * relTicks);
                var newPixPerUnit = GenomeCoords.PixPerUnit * zoomFactor;
                newPixPerUnit = Math.Min(MAX_PIX_PER_NUC, newPixPerUnit);
                ModelAxis.ViewState state;
                // The target is computed by zooming around the pointer and clipping to the genome
                // extents. The animator then moves there linearly over ZOOM_DURATION_MILLIS.
                using (GenomeCoords.CollectState()) {
                    GenomeCoords.ZoomAroundPix(IsHorizontal ? e.Location.X : e.Location.Y, newPixPerUnit);
                    GenomeCoords.ClipScrollAndZoom(GetGenomeExtents());
                    state = GenomeCoords.GetState();
                }
                genomeAxisAnimator.StartLinear(state, ZOOM_DURATION_MILLIS);
                Invalidate();
            }
        }

        private void BlastHitPanel_MouseLeave(object sender, EventArgs e) {
            // Leaving clears hover, drag and the reported column, and hands focus back to the
            // parent that MouseEnter took it from.
            if (hspBuilder != null) hspBuilder.MouseOut();
            lastMousePosition = Point.Empty;
            OnMouseOverAlignment(null, -1);
            if (Parent != null) Parent.Focus();
        }

        private void BlastHitPanel_MouseClick(object sender, MouseEventArgs e) {
            if (hspBuilder != null) hspBuilder.MouseClick(e);
        }

        /// <summary>
        /// Clicking an already selected HSP does nothing. Otherwise only this HSP is selected.
        /// reactToSelection is off while the controller notifies, so this handler updates the
        /// visible hits itself, and the finally block restores the flag even if Select throws.
        /// </summary>
        private void hsp_ElementClick(object sender, ElementEventArgs<GenomeHspElement, BlastHspResult> e) {
            var newId = e.Element.Model.Id;
            if (selectedHspIds.Contains(newId)) return;
            reactToSelection = false;
            try {
                if (Controller != null) {
                    Controller.Select(new BlastSelection {
                        SelectedHspIds = new[] {newId},
                    });
                    if (FindVisibleHitIds()) {
                        hspBuilder.RefreshHspElements();
                    }
                    Invalidate();
                }
            } finally {
                reactToSelection = true;
            }
        }

        private void hsp_ElementMouseLeave(object sender, ElementEventArgs<GenomeHspElement, BlastHspResult> e) {
            OnMouseOverAlignment(null, -1);
        }

        /// <summary>
        /// Draws only elements whose genome direction equals isDir. Nothing is drawn when the
        /// visible genome bounds are invalid or the builder does not create elements for them.
        /// </summary>
        private void PaintHSPs(Graphics g, bool isDir) {
            if (hspBuilder != null && GenomeCoords != null && AlSeqCoords != null) {
                var bounds = GenomeCoords.ScreenToModel(GetGenomeExtents());
                if (!bounds.IsValid || !hspBuilder.CreateElements((int)bounds.Left, (int)bounds.Right)) return;
                var count = 0;
                foreach (var el in hspBuilder.GetElements().Where(el => el.Model.GenomeSpan.IsDir == isDir)) {
                    RenderHsp(g, el);
                    count++;
                }
            }
        }

        /// <summary>
        /// HSPs of hits that are not visible use the FOREIGN_HSP set. Selected or hovered elements
        /// get outlined ribbon pieces from the builder, a hovered element gets the mouse-over
        /// overlay on all three parts, and a selected element gets triangles at both ends. Empty
        /// rectangles are skipped.
        /// </summary>
        private void RenderHsp(Graphics g, GenomeHspElement el) {
            var isSelected = selectedHspIds.Contains(el.Model.Hsp.Id);
            var isMouseOver = hspBuilder.IsHighlighted(el);
            BrushSet b;
            if (visibleHitIds.Contains(el.Model.Parent.Hit.Id))
                b = BrushSet.GetBrush(el.Model.GenomeSpan.Ori, el.ColorIndex);
            else
                b = BrushSet.FOREIGN_HSP;
            var fillBrush = b.FillBrush;
            var patternColor = b.Color;
            var ribbonBrush = b.RibbonBrush;
            var genomeOutlinePen = b.OutlinePen;
            var ribbonOutlinePen = b.OutlinePen;
            var ribbonPenAlt = b.ThinOutlinePen;
            var isOutlined = isMouseOver || isSelected;
            IList<GraphicsPath> pieces = null;
            if (isOutlined) {
                pieces = hspBuilder.GetRibbonPieces(el, isSelected, isMouseOver);
            }
            var r = el.ScreenRect;
            if (!r.IsEmpty) {
                using (g.TemporarilySwitchTo(SmoothingMode.HighQuality)) {
                    FillOriBox(g, el.ScreenRect, el.GenomePath, el.Model.GenomeSpan.IsDir, fillBrush, patternColor, genomeOutlinePen);
                    if (isMouseOver) g.FillRectangle(BrushSet.MouseOverBrush, el.ScreenRect);
                }
            }
            r = el.AlSeqScreenRect;
            if (!r.IsEmpty) {
                g.DrawFilledExactRectangle(ribbonOutlinePen, fillBrush, el.AlSeqScreenRect);
                if (isMouseOver) g.FillRectangle(BrushSet.MouseOverBrush, el.AlSeqScreenRect);
            }
            if (el.RibbonPath != null) {
                using (g.TemporarilySwitchTo(SmoothingMode.HighQuality)) {
                    if (pieces != null) {
                        foreach (var piece in pieces) {
                            g.FillPath(ribbonBrush, piece);
                            g.DrawPath(ribbonPenAlt, piece);
                        }
                    } else {
                        g.FillPath(ribbonBrush, el.RibbonPath);
                    }
                    if (isOutlined) g.DrawPath(genomeOutlinePen, el.RibbonPath);
                    if (isMouseOver) g.FillPath(BrushSet.MouseOverBrush, el.RibbonPath);
                }
            }
            if (isSelected) {
                DrawSelectionTriangles(g, TRIANGLE_BRUSH, el.AlSeqScreenRect, false);
                DrawSelectionTriangles(g, TRIANGLE_BRUSH, el.ScreenRect, true);
            }
        }

        /// <summary>
        /// Draws a pair of triangles on both sides of rect, at its center clamped to the control.
        /// On the genome side, the apexes are moved clear of the axis bar.
        /// </summary>
        private void DrawSelectionTriangles(Graphics g, Brush brush, Rectangle rect, bool avoiGenomeAxis) {
            if (IsHorizontal) {
                int rectCenterX = Math.Max(0, Math.Min(Width, rect.CenterX()));
                int topApex = rect.Top - 1;
                int bottomApex = rect.Bottom;
                if (avoiGenomeAxis) LevitateTriangleApex(ref topApex, ref bottomApex, genomeAxisRect.Top, genomeAxisRect.Bottom);
                g.FillTriangle(brush, new Point(rectCenterX, topApex), TRIANGLE_SIZE, DockStyle.Bottom, null, null);
                g.FillTriangle(brush, new Point(rectCenterX, bottomApex), TRIANGLE_SIZE, DockStyle.Top, null, null);
            } else {
                int rectCenterY = Math.Max(0, Math.Min(Height, rect.CenterY()));
                int leftApex = rect.Left;
                int rightApex = rect.Right + 1;
                if (avoiGenomeAxis) LevitateTriangleApex(ref leftApex, ref rightApex, genomeAxisRect.Left, genomeAxisRect.Right);
                g.FillTriangle(brush, new Point(leftApex, rectCenterY), TRIANGLE_SIZE, DockStyle.Right, null, null);
                g.FillTriangle(brush, new Point(rightApex + 1, rectCenterY), TRIANGLE_SIZE, DockStyle.Left, null, null);
            }
        }

        /// <summary>
        /// An apex outside the axis but within TRIANGLE_SIZE+1 of it is moved to the far edge of
        /// the axis, and both apexes are then pushed out by one pixel. For example, with the axis
        /// at 30..33, top 36 becomes 30 and then 29, and bottom 26 becomes 33 and then 34.
        /// </summary>
        private static void LevitateTriangleApex(ref int top, ref int bottom, int axisTop, int axisBottom) {
            if (top > axisBottom && top - TRIANGLE_SIZE - 1 <= axisBottom) {
                top = axisTop;
            }
            top = top - 1;
            if (bottom < axisTop && bottom + TRIANGLE_SIZE + 1 >= axisTop) {
                bottom = axisBottom;
            }
            bottom = bottom + 1;
        }

        private static void FillOriBox(Graphics gr, Rectangle rect, GraphicsPath path, bool isDir,
            Brush fillBrush, Color patternColor, Pen outlinePen) {
            // The clip is one pixel larger than rect so the outline's right and bottom edges are
            // not cut off.
            using (gr.TemporarilyClipTo(new Rectangle(rect.X, rect.Y, rect.Width + 1, rect.Height + 1))) {
                gr.FillPath(fillBrush, path);
                gr.DrawPath(outlinePen, path);
            }
        }

        /// <summary>
        /// The bar is shrunk by 5 pixels across its width. A square arrow as thick as the bar sits
        /// ARROW_GAP beyond the end the sequence points to; for example, a bar 20 thick gets a
        /// 20x20 arrow with a width of 5. The label names the sequence type and accession (or
        /// name), reads "Unknown" when both are absent, and sits at the arrow's end.
        /// </summary>
        private void PaintAlignedSeqAxis(Graphics g) {
            var box = AlSeqLayout.Bounds;
            var rect2 = new Rectangle(box.Location, box.Size);
            DockStyle dirGradientDirection;
            int arrowThickness;
            Rectangle arrowRect;
            if (isHorizontal) {
                box.Inflate(0, -5);
                arrowThickness = box.Height;
                if (alignedSeqSpan == null || alignedSeqSpan.IsDir) {
                    dirGradientDirection = DockStyle.Right;
                    arrowRect = new Rectangle(box.Right + ARROW_GAP, box.Top, arrowThickness, arrowThickness);
                } else {
                    dirGradientDirection = DockStyle.Left;
                    arrowRect = new Rectangle(box.Left - ARROW_GAP - arrowThickness, box.Top, arrowThickness, arrowThickness);
                }
            } else {
                box.Inflate(-5, 0);
                arrowThickness = box.Width;
                if (alignedSeqSpan == null || alignedSeqSpan.IsDir) {
                    dirGradientDirection = DockStyle.Bottom;
                    arrowRect = new Rectangle(box.Left, box.Bottom + ARROW_GAP, arrowThickness, arrowThickness);
                } else {
                    dirGradientDirection = DockStyle.Top;
                    arrowRect = new Rectangle(box.Left, box.Top - ARROW_GAP - arrowThickness, arrowThickness, arrowThickness);
                }
            }
            var arrowWidth = arrowThickness / 4;
            g.DrawFilledRectangle(alignedSeqPen, alignedSeqBrush, box);
            g.FillArrowRectangle(alignedSeqPen, alignedSeqBrush, arrowRect, Math.Max(1, arrowWidth),
                dirGradientDirection);
            var alignedSeqLabel = new StringBuilder();
            if (Controller != null && Controller.BlastRun != null) {
                switch (Controller.BlastRun.SequenceType) {
                    case SequenceType.Protein:
                        alignedSeqLabel.Append("Protein");
                        break;
                    case SequenceType.Nucleotide:
                        alignedSeqLabel.Append("Transcript");
                        break;
                }
            }
            if (AlignedSeq != null) {
                alignedSeqLabel.Append(": ");
                alignedSeqLabel.Append(AlignedSeq.Accession ?? AlignedSeq.Name);
            }
            var alignedSeqLabel2 = alignedSeqLabel.Length == 0 ? "Unknown" : alignedSeqLabel.ToString();
            var textSize = g.MeasureString(alignedSeqLabel2, Font);
            int textX, textY;
            bool rightDir = alignedSeqSpan == null || alignedSeqSpan.IsDir;
            if (isHorizontal) {
                textY = (int)(rect2.Top - textSize.Height - 5);
                if (rightDir) {
                    textX = (int)(rect2.Right - textSize.Width);
                } else {
                    textX = rect2.X;
                }
            } else {
                textX = rect2.Right + 5;
                if (rightDir) {
                    textY = (int)(rect2.Bottom - textSize.Height);
                } else {
                    textY = rect2.Top;
                }
            }
            g.DrawString(alignedSeqLabel2, Font, alignedSeqTextBrush, textX, textY);
        }

        private void PaintGenomeAxis(Graphics g) {
            // The map name is measured only once after each Rebuild and drawn on the side away
            // from the ruler labels.
            var labelsAligned = !string.IsNullOrEmpty(mapName);
            if (axisLabelSize.IsEmpty & labelsAligned) axisLabelSize = g.MeasureString(mapName, Font);
            DockStyle onSide;
            Point labelLocation;
            int singleLineWidth;
            if (isHorizontal) {
                onSide = DockStyle.Right;
                if (ruler.LabelsAboveAxis) {
                    labelLocation = new Point((int)(genomeAxisRect.Right - axisLabelSize.Width), genomeAxisRect.Bottom + AXIS_TEXT_PADDING);
                    singleLineWidth = genomeAxisRect.Top;
                } else {
                    labelLocation = new Point((int)(genomeAxisRect.Right - axisLabelSize.Width), genomeAxisRect.Top - AXIS_TEXT_PADDING - (int)axisLabelSize.Height);
                    singleLineWidth = genomeAxisRect.Bottom;
                }
            } else {
                onSide = DockStyle.Bottom;
                if (ruler.LabelsAboveAxis) {
                    labelLocation = new Point(genomeAxisRect.Right + AXIS_TEXT_PADDING, (int)(genomeAxisRect.Bottom - axisLabelSize.Height));
                    singleLineWidth = genomeAxisRect.Left;
                } else {
                    labelLocation = new Point((int)(genomeAxisRect.Left - AXIS_TEXT_PADDING - axisLabelSize.Width), (int)(genomeAxisRect.Bottom - axisLabelSize.Height));
                    singleLineWidth = genomeAxisRect.Right;
                }
            }
            g.FillArrowRectangle(null, GENOME_AXIS_BRUSH, genomeAxisRect, AXIS_ARROW_WIDTH, onSide);
            if (GenomeCoords != null) {
                Rectangle axisClipRect;
                if (IsHorizontal) {
                    // The tick clip is shortened by twice AXIS_ARROW_WIDTH along the axis
                    // direction.
                    axisClipRect = new Rectangle(genomeAxisRect.Left, AXIS_ARROW_WIDTH, Math.Max(1, genomeAxisRect.Width - AXIS_ARROW_WIDTH * 2), Height);
                } else {
                    axisClipRect = new Rectangle(AXIS_ARROW_WIDTH, genomeAxisRect.Top, Width, Math.Max(1, genomeAxisRect.Height - AXIS_ARROW_WIDTH * 2));
                }
                using (g.TemporarilyClipTo(axisClipRect)) {
                    ruler.RenderRulerTickMarks(g, GenomeCoords.ScreenToModelBounds(GetGenomeExtents()),
                        GenomeCoords.PixPerUnit, singleLineWidth);
                }
            }
            if (labelsAligned) {
                g.DrawString(mapName, Font, GENOME_AXIS_BRUSH, labelLocation);
            }
        }
        /// <summary>
        /// Reads the GenomeCoords field on every call, so the ruler follows each replacement made
        /// by Rebuild.
        /// </summary>
        private double GenomeModelToScreen(double c) {
            return GenomeCoords.ModelToScreen(c);
        }

        private void buttonRotate_Click(object sender, EventArgs e) {
            // Goes through the property, which rebuilds only when the value actually changes.
            IsHorizontal = !IsHorizontal;
        }

        private void DisposeBuilder() {
            if (hspBuilder != null) {
                hspBuilder.Dispose();
                hspBuilder = null;
            }
        }

        private void this_Disposed(object sender, EventArgs e) {
            // The handler removes itself before disposing the builder.
            Disposed -= this_Disposed;
            DisposeBuilder();
        }

        private void BlastHitPanel_MouseEnter(object sender, EventArgs e) {
            // Taking focus on enter lets the control receive mouse wheel messages.
            Focus();
        }

        /// <summary>
        /// A null HSP with column -1 tells listeners that no alignment column is under the mouse.
        /// </summary>
        protected virtual void OnMouseOverAlignment(IExonHsp hsp, int column) {
            var handler = MouseOverAlignment;
            if (handler != null) handler(this, new AlignmentMouseOverEventArgs(hsp, column));
        }
    }
}
