/*
 * Draws one row per transcript annotation under a SNP translation view and animates the exon
 * layout when the user picks a row. Init must run before the other members are used, since it
 * stores the parent form, builds the row elements and asks an executor to fetch transcript names,
 * which later replace each row's span name. On resize, every row's exons are pooled into shared
 * pseudo exons and each row's pixel span is measured in that full-width layout. The selected row's
 * span is then stretched to the translation width and pushed into the form's model, from which
 * every row re-projects its exons. A click changes the selection and starts a background worker
 * whose progress steps move the layout toward the new target before a final exact step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.DataStore;
using NorveRel.Qualifier;
using DevExpress.XtraEditors;
using LandaNor.Balloon;
using Garvanor.Elements.SnpTranslation;
using Garvanor.Forms;
using Garvanor.IoC;

namespace Garvanor.Controls.NGS
{
    public partial class SnpTranAnnotControl : XtraUserControl
    {
        /// <summary>
        /// Number of animation steps; it is also the sleep in milliseconds between steps and the
        /// divisor that turns a step index into a blend factor.
        /// </summary>
        private const int N_BLOWS = 20;
        private const int BETWEEN_ANNOT_Y = 5;
        /// <summary>
        /// Height in pixels of one annotation row; rows are stacked at this pitch from y = 0.
        /// </summary>
        private const int ANNOT_PITCH = 15;
        /// <summary>
        /// Pixel start of the full-width layout; the selected span is shifted by this amount when
        /// stretched.
        /// </summary>
        private const int OFFSET = 150;
        private SnpTranslationForm form;
        private List<SnpTranAnnotElement> annotElements;
        /// <summary>
        /// Reads through the form, so it is only usable after Init.
        /// </summary>
        private SnpTranslationModel SnpTranModel { get { return form.Model; } }
        private PropertyStore PropertyStore { get; set; }
        private Balloon balloon;
        private SingleTaskExecutor<IList<NumId>, IDictionary<NumId, string>> executor;
        private int translationWidth;
        private IList<Interval> pseudoExons;
        /// <summary>
        /// Per gene number, the pixel span of that row's exons in the full-width layout built at
        /// OFFSET.
        /// </summary>
        private Dictionary<NumId, Interval> pseudoExonsAnnotDict;
        /// <summary>
        /// Selection as it was before the last click; CalculateExonIntervals compares it with the
        /// current selection to decide whether to move.
        /// </summary>
        private GeneCoords prevGeneCoords;
        /// <summary>
        /// Last applied layout start; each animation step blends from here toward the new target.
        /// </summary>
        private int prevStart;
        private int prevWidth;
        private BackgroundWorker exonScrollWorker;

        public SnpTranAnnotControl()
        {
            InitializeComponent();
            SetStyle(ControlStyles.UserPaint | ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            // Resolved from Hades for this control and used for the transcript-name lookups.
            PropertyStore = Hades.Get<PropertyStore>(this);
        }

        public void Init(IEnumerable<GeneCoordsInfo> annots, SnpTranslationForm parentForm)
        {
            form = parentForm;
            annotElements = new List<SnpTranAnnotElement>();
            var y = 0;
            // GetTranscriptNames produces the names and GotTranscriptNames applies them, with a
            // spinner overlay on this control.
            executor = new SingleTaskExecutor<IList<NumId>, IDictionary<NumId, string>>(GetTranscriptNames, GotTranscriptNames, this.CreateLargeSpinnerOverlay());
            var annotList = annots as IList<GeneCoordsInfo> ?? annots.ToList();
            executor.Execute(annotList.Select(s => s.Annot.GeneNo).ToList());
            foreach (var annot in annotList)
            {
                var element = new SnpTranAnnotElement(annot, form.Model, new Rectangle(0, y, Width, ANNOT_PITCH), this);
                annotElements.Add(element);
                y += ANNOT_PITCH;
            }

            // Example: three annotations give y = 45 and a control height of 55.
            Height = y + 10;
            prevGeneCoords = SnpTranModel.SelectedAnnot;
        }

        private void CalculatePseudoExonIntervals()
        {
            if (annotElements == null || !annotElements.Any()) return;
            // Example: a 1000-nucleotide region at 0.5 pixels per nucleotide gives 501 pixels.
            translationWidth = (int)(SnpTranModel.TranslationRegion.Length * SnpTranModel.PixPerNuc) + 1;
            pseudoExons = GetPseudoExons(annotElements);
            var exonPixelIntervals = GeneRendering.ExonsToPixelIntervals(pseudoExons, OFFSET, translationWidth); // full length pixel intervals
            pseudoExonsAnnotDict = new Dictionary<NumId, Interval>();
            foreach (var element in annotElements)
            {
                // Starts empty so Min and Max widen the span over every exon that crosses a pseudo
                // interval.
                var left = int.MaxValue;
                var right = 0;
                foreach(var pseudoPixelInterval in exonPixelIntervals)
                    foreach (var exon in element.Annot.Exons)
                    {
                        if (GeneRendering.IsCrossing(exon, pseudoPixelInterval.NucInterval))
                        {
                            var start = (int)GeneRendering.ConvertNucPositionToPixel(exonPixelIntervals, exon.Left);
                            var end = (int)GeneRendering.ConvertNucPositionToPixel(exonPixelIntervals, exon.Right);
                            left = Math.Min(left, start);
                            right = Math.Max(right, end);
                        }
                    }

                pseudoExonsAnnotDict[element.Annot.Annot.GeneNo] = new Interval(left, right);
            }

            // Passing false skips the unchanged-selection check, so a resize always applies the
            // layout at once.
            CalculateExonIntervals(1, false);
        }

        private void CalculateExonIntervals(double coef, bool force = true)
        {
            // During animation nothing moves when the click left the selection unchanged.
            if (force && prevGeneCoords == SnpTranModel.SelectedAnnot) return;
            if (prevGeneCoords == null) prevGeneCoords = SnpTranModel.SelectedAnnot;
            var exonPixelIntervals = GetPixelIntervals(form.Model.SelectedAnnot, coef);
            SnpTranModel.UpdatePixIntervals(exonPixelIntervals, translationWidth);

            // An empty HighlightedTransNuc clears any exon highlight, since pixel positions are
            // about to change.
            SnpTranModel.HighlightExonByPos(new HighlightedTransNuc());
            foreach (var element in annotElements)
                DoHorizontalScroll(element);
        }

        #region Transcript Names
        private IDictionary<NumId, string> GetTranscriptNames(IList<NumId> annotIds)
        {
            var configItems = PropertyStore.GetOrganismConfigItems("TRANSCRIPT_NAME", new OrganismConfigKey(null, null, null));
            var configItem = configItems?.FirstOrDefault();
            // Without a TRANSCRIPT_NAME config item the result is null and GotTranscriptNames
            // leaves the names as they are.
            if (configItem == null) return null;
            return PropertyStore.GetQualifierValuesByAnnotIds(configItem.ConfigValue, annotIds);
        }

        private void GotTranscriptNames(IList<NumId> annotList, IDictionary<NumId, string> transcriptNames)
        {
            if (transcriptNames == null) return;
            foreach (var element in annotElements)
                if (transcriptNames.TryGetValue(element.Annot.Annot.GeneNo, out var name))
                    element.Annot.Span.Name = name;
            Invalidate();
        }
        #endregion

        #region Exon Pixel Intervals
        #region Common
        private IList<GeneRendering.ExonPixelInterval> GetPixelIntervals(GeneCoords selectedGene, double coef = 1)
        {
            if (selectedGene == null) return new List<GeneRendering.ExonPixelInterval>();

            var annotId = selectedGene.GeneNo;
            // The selected gene must be one of the rows given to Init, or this dictionary lookup
            // throws.
            var width = pseudoExonsAnnotDict[annotId].Right - pseudoExonsAnnotDict[annotId].Left;
            // Stretches the selected span to the full width. Example: translation width 500 and
            // span 250 to 350 give width 100 and newWidth 2500.
            int newWidth = (int)((double)translationWidth * translationWidth / width);
            // Continuing the example: -(250 - 150) * 500 / 100 = -500, then +150 for a forward
            // gene gives -350, or -650 otherwise.
            int newStart = -(int)((double)(pseudoExonsAnnotDict[annotId].Left - OFFSET) * translationWidth / width);
            if (selectedGene.Span.IsDir) newStart += OFFSET; else newStart -= OFFSET;
            // Blends from the last applied values by coef; each step covers a fraction of the
            // remaining distance, so coef 1 lands exactly on the target.
            newStart = (int)((newStart - prevStart) * coef) + prevStart;
            newWidth = (int)((newWidth - prevWidth) * coef) + prevWidth;
            var pixIntervalts = GeneRendering.ExonsToPixelIntervals(pseudoExons, newStart, newWidth);
            prevStart = newStart;
            prevWidth = newWidth;
            return pixIntervalts;
        }

        private static IList<Interval> GetPseudoExons(List<SnpTranAnnotElement> elements)
        {
            var exons = new List<Exon>();
            foreach (var element in elements)
                foreach (var exon in element.Annot.Exons)
                    exons.Add(exon);
            // All rows' exons go in together so every row shares one set of pseudo intervals.
            return GeneRendering.GetPseudoExons(exons, true);
        }
        #endregion

        private void DoHorizontalScroll(SnpTranAnnotElement annot)
        {
            var exonPixelIntervals = new List<GeneRendering.ExonPixelInterval>();
            if (SnpTranModel.PixIntervals != null)
                foreach (var pixInterval in SnpTranModel.PixIntervals) // full length pixel intervals
                    foreach (var exon in annot.Annot.Exons)
                    {
                        if (GeneRendering.IsCrossing(exon, pixInterval.NucInterval))
                        {
                            // The one-shifted positions here match the NucInterval stored below.
                            var start = SnpTranModel.GetExonPixelPositionByNucPosition(exon.Left + 1);
                            var end = SnpTranModel.GetExonPixelPositionByNucPosition(exon.Right + 1);
                            // Min and Max keep the interval ordered whichever way the mapping
                            // runs.
                            var left = Math.Min(start, end);
                            var right = Math.Max(start, end);
                            // Keeps an exon longer than one nucleotide at least one pixel wide
                            // when both ends land on the same pixel.
                            if (start == end && exon.Length > 1) right++;
                            var exonPixInterval = new GeneRendering.ExonPixelInterval
                            {
                                PreviousIntronIsTrimmed = pixInterval.PreviousIntronIsTrimmed,
                                NucInterval = new IntLightInterval(exon.Left + 1, exon.Right + 1),
                                PixelInterval = new DoubleLightInterval(left, right)
                            };
                            exonPixelIntervals.Add(exonPixInterval);
                        }
                    }

            annot.UpdateExonPixelIntervals(exonPixelIntervals);
        }
        #endregion

        // Scroll
        #region Scroll Events
        private void snpTranSnpControl_SnpClicked(object sender, EventArgs e)
        {
            // A running animation is cancelled so only the newest click drives the layout.
            if (exonScrollWorker != null && exonScrollWorker.IsBusy)
            {
                exonScrollWorker.CancelAsync();
                exonScrollWorker = null;
            }
            exonScrollWorker = new BackgroundWorker{WorkerReportsProgress = true, WorkerSupportsCancellation = true};
            exonScrollWorker.DoWork += exonScrollWorker_DoWork;
            exonScrollWorker.ProgressChanged += exonScrollWorker_ProgressChanged;
            exonScrollWorker.RunWorkerCompleted += exonScrollWorker_RunWorkerCompleted;
            exonScrollWorker.RunWorkerAsync(e);
        }

        private void exonScrollWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (sender is BackgroundWorker worker)
            {
                // Reports steps 1 to 19; with N_BLOWS of 20 the blend factors run from 0.05 to
                // 0.95.
                for (var i = 1; i < N_BLOWS; i++)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    worker.ReportProgress(i, e.Argument);
                    System.Threading.Thread.Sleep(N_BLOWS);
                }
            }

            // A non-null result tells the completion handler to apply the final exact step.
            e.Result = e.Argument;
        }

        private void exonScrollWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage != 0)
            {
                // Runs on the UI thread, so layout and model updates happen there.
                CalculateExonIntervals(e.ProgressPercentage / (double)N_BLOWS);
                RefreshScrolling();
            }
        }

        private void exonScrollWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled && e.Result != null)
            {
                // Coef 1 snaps start and width to the target, whatever the earlier steps reached.
                CalculateExonIntervals(1);
                RefreshScrolling();
            }
        }

        private void RefreshScrolling()
        {
            form.RefreshView();
            Invalidate();
        }
        #endregion

        // Events
        #region Mouse Events

        private void SnpAnnotControl_MouseLeave(object sender, EventArgs e)
        {
            annotElements.ForEach(ae => ae.IsHighlighted = false);
            Invalidate();
        }

        private void SnpAnnotPanel_MouseClick(object sender, MouseEventArgs e)
        {
            // Recorded before the selection changes so the animation can tell whether anything
            // moved.
            prevGeneCoords = form.Model.SelectedAnnot;
            foreach(var annot in annotElements)
                if (annot.IsHit(e.Location))
                {
                    form.Model.SelectedAnnot = annot.Annot.Annot;
                    Invalidate();
                    break;
                }

            // Starts the animation even when the click hit no row; CalculateExonIntervals then
            // returns early at each step.
            snpTranSnpControl_SnpClicked(this, new EventArgs());
            Invalidate();
        }
        #endregion

        // Pictures
        #region Normal Events
        private void SnpAnnotPanel_SizeChanged(object sender, EventArgs e)
        {
            // Form is null before Init, so resizing during designer layout only sets widths and
            // returns from the layout step.
            form?.RecalculateScale();
            annotElements?.ForEach(a => a.RectInParent.Width = Width);
            // The form rescales first, then the layout is rebuilt from the model's PixPerNuc.
            CalculatePseudoExonIntervals();
            Invalidate();
        }

        private void SnpAnnotPanel_Paint(object sender, PaintEventArgs e)
        {
            if (annotElements != null)
                foreach (var annot in annotElements)
                    annot.Render(e);
            else e.Graphics.DrawString("annots", Globals.FontTrack, Brushes.Gray, 2, 2);
        }

        private void SnpAnnotPanel_MouseMove(object sender, MouseEventArgs e)
        {
            foreach (var annot in annotElements)
            {
                if (annot.IsHit(e.Location))
                {
                    // Enter and leave fire only when the hit state differs from the row's
                    // IsHighlighted flag, not on every move.
                    if (!annot.IsHighlighted) annot.RaiseMouseEnter(this, e);
                }
                else
                {
                    if (annot.IsHighlighted) annot.RaiseMouseLeave(this, e);
                }
            }
        }
        #endregion
    }
}
