/*
 * Draws a genome overview: a vertical megabase ruler, one filled bar per chromosome scaled to its
 * length, and BLAST hits as coloured outlines on their chromosome's bar. SetOrganismId takes
 * chromosome info from a static cache or loads it through a background executor backed by MapDao,
 * and ShowOrganism then picks the ruler step and repaints. SetResult replaces the hits and gives
 * them score-based shades of yellow. Paint runs DrawRuler first because it returns the
 * pixels-per-base scale that the bars and hits use, and the drawing steps rebuild the rectangle
 * maps that mouse move and click use for hit testing. A click selects the hit under the cursor,
 * highlights it and passes it to the owning results form.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.Db;
using Qualara.DataStore;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Search;
using NorveRel.Tree;
using Garvanor.Forms;
using Garvanor.IoC;

#endregion

namespace Garvanor.Controls
{
    public partial class BlastResultViewControl : UserControl
    {
        /// <summary>
        /// Value-type key holding both ids, so the cache and the executor tell apart the same
        /// organism loaded with different genome DNA runs.
        /// </summary>
        private struct OrganismArgs : IEquatable<OrganismArgs>
        {
            public readonly NumId GenomeDnaRunId;

            public readonly NumId OrganismId;

            public OrganismArgs(NumId organismId, NumId genomeDnaRunId)
            {
                this.OrganismId = organismId;
                this.GenomeDnaRunId = genomeDnaRunId;
            }

            public bool Equals(OrganismArgs other)
            {
                return this.OrganismId.Equals(other.OrganismId) && this.GenomeDnaRunId.Equals(other.GenomeDnaRunId);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }

                // A boxed value of any other type fails the type test before the cast, so it
                // returns false instead of throwing.
                return obj.GetType() == this.GetType() && this.Equals((OrganismArgs)obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Combines the two hashes; unchecked lets the multiplication wrap on overflow
                    // instead of throwing in a checked build.
                    return this.OrganismId.GetHashCode() * 397 ^ this.GenomeDnaRunId.GetHashCode();
                }
            }
        }

        /// <summary>
        /// The ids currently shown; SetOrganismId compares against them to skip a reload.
        /// </summary>
        private NumId organismId;

        private NumId genomeDnaRunId;

        private const int MARGIN = 15;

        private readonly StringFormat chromTextFormat = new StringFormat();

        private IList<ChromosomeInfo> chromInfoList = new List<ChromosomeInfo>();

        /// <summary>
        /// Chromosome name to bar rectangle, rebuilt on every paint and used as the first stage of
        /// mouse hit testing.
        /// </summary>
        private Dictionary<string, RectangleF> chromRectDictionary = new Dictionary<string, RectangleF>();

        /// <summary>
        /// Static, so every instance of the control shares loaded chromosome lists and can show a
        /// previously loaded organism without a database call.
        /// </summary>
        private readonly static ObjectCache<OrganismArgs, IList<ChromosomeInfo>> ChromosomeCache =
            ObjectCacheManager.Instance.GetCache<OrganismArgs, IList<ChromosomeInfo>>(
                "BlastResultViewControl.ChromosomeCache", 10);

        /// <summary>
        /// Base pairs per ruler tick: 5, 10 or 20 million, set by ShowOrganism.
        /// </summary>
        private int rulerIncrement;

        private readonly StringFormat rulerTextFormat = new StringFormat();

        /// <summary>
        /// Chromosome name to per-hit hit-test rectangles; SetResult clears it and DrawBlastResults
        /// refills it during paint.
        /// </summary>
        private Dictionary<string, Dictionary<BlastResult, RectangleF>> searchDictionary =
            new Dictionary<string, Dictionary<BlastResult, RectangleF>>();

        private SingleTaskExecutor<OrganismArgs, IList<ChromosomeInfo>> organismExecutor;

        private int maxChromLength;

        private BlastResult selectedBlastResult;

        private IList<BlastResult> resultList = new List<BlastResult>();

        private readonly TransparentSpinnerOverlay spinner;

        /// <summary>
        /// MapDao is resolved from the container only outside design mode, so the designer can
        /// create the control without it; the executor pairs the fetch callback with the completion
        /// callback and shows the spinner while loading.
        /// </summary>
        public BlastResultViewControl()
        {
            this.InitializeComponent();

            if (!GuiUtils.IsDesignMode(this))
            {
                this.MapDao = Hades.Get<IMapDao>();
            }

            this.chromTextFormat.Alignment = StringAlignment.Center;
            this.chromTextFormat.LineAlignment = StringAlignment.Center;
            this.rulerTextFormat.Alignment = StringAlignment.Near;
            this.rulerTextFormat.LineAlignment = StringAlignment.Center;

            this.spinner = GuiUtils.CreateLargeSpinnerOverlay(this, null);
            this.organismExecutor = new SingleTaskExecutor<OrganismArgs, IList<ChromosomeInfo>>(
                this.setOrganism_execute, this.setOrganism_complete, this.spinner, this, null);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BlastResult SelectedBlastResult
        {
            get
            {
                return this.selectedBlastResult;
            }
            set
            {
                // Setting the selection repaints so the cyan highlight moves to the new hit.
                this.selectedBlastResult = value;
                this.Invalidate();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BlastResultsForm BlastResultsForm { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMapDao MapDao { get; set; }

        [Description("Text of the prompt label that overlays the control")]
        public string PromptText
        {
            get
            {
                return this.labelPrompt.Text;
            }
            set
            {
                this.labelPrompt.Text = value;
            }
        }

        [Description("If true, shows the prompt label on top of the control")]
        [DefaultValue(false)]
        public bool PromptVisible
        {
            get
            {
                return this.labelPrompt.Visible;
            }
            set
            {
                this.labelPrompt.Visible = value;
            }
        }

        /// <summary>
        /// Called by organismExecutor to fetch the chromosomes for the requested organism and run.
        /// </summary>
        private IList<ChromosomeInfo> setOrganism_execute(OrganismArgs args)
        {
            return this.MapDao.GetChromosomes(args.OrganismId, args.GenomeDnaRunId);
        }

        /// <summary>
        /// Stores the fetched list in the shared cache before showing it, so a later request with
        /// the same ids skips the database.
        /// </summary>
        private void setOrganism_complete(OrganismArgs args, IList<ChromosomeInfo> results)
        {
            ChromosomeCache[args] = results;
            this.ShowOrganism(results);
        }

        /// <summary>
        /// Replaces the hits and colours them by score: higher scores give brighter yellow, from
        /// 180 to 255 in red and green. The objects in the list are changed in place.
        /// </summary>
        public void SetResult(IList<BlastResult> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            this.resultList = list;
            this.searchDictionary = new Dictionary<string, Dictionary<BlastResult, RectangleF>>();
            this.Invalidate();

            int count = this.resultList.Count;
            if (count == 0)
            {
                return;
            }

            if (count == 1)
            {
                this.resultList[0].Color = Color.FromArgb(255, 255, 0);
                return;
            }

            // Only reached with two or more hits, so Min and Max never see an empty list.
            double minScore = list.Min(br => br.Score);
            double maxScore = list.Max(br => br.Score);

            // range 75, 0 to 75
            double scale = 75.0 / (maxScore - minScore);
            // When every score is equal, max minus min is zero and 75/0 is infinity, so all hits
            // get pure yellow. Otherwise, for scores 10 to 40 the scale is 2.5: a score of 22
            // gives (int)(12*2.5)+180 = 210, or RGB(210,210,0).
            if (double.IsInfinity(scale))
            {
                foreach (BlastResult result in this.resultList)
                {
                    result.Color = Color.FromArgb(255, 255, 0);
                }
            }
            else
            {
                foreach (BlastResult result in this.resultList)
                {
                    int val = (int)((result.Score - minScore) * scale) + 180;
                    result.Color = Color.FromArgb(val, val, 0);
                }
            }
        }

        public void SetOrganismId(NumId id, NumId genomeDnaRunId)
        {
            // Returns early when both the organism id and the genome DNA run id match the current
            // ones.
            if (id == this.organismId && genomeDnaRunId == this.genomeDnaRunId)
            {
                return;
            }

            this.organismId = id;
            this.genomeDnaRunId = genomeDnaRunId;
            var args = new OrganismArgs(this.organismId, genomeDnaRunId);
            // On a cache hit the organism is shown at once. On a miss the out argument has
            // overwritten the field, so it is reset to an empty list, and Paint draws nothing
            // until the executor completes.
            if (ChromosomeCache.TryGetValue(args, out this.chromInfoList))
            {
                this.ShowOrganism(this.chromInfoList);
            }
            else
            {
                this.chromInfoList = new List<ChromosomeInfo>();
                // keep the spinner centered
                this.spinner.AutoCenterIfNeeded();
                this.organismExecutor.Execute(args, false, null);
            }

            this.Invalidate();
        }

        /// <summary>
        /// An empty list shows the prompt label and returns before maxChromLength is touched; Paint
        /// then stops early because the list is empty. For example, a longest chromosome of
        /// 150,000,000 bases gives 10M ticks, 250,000,000 gives 20M, and anything under 100,000,000
        /// keeps 5M.
        /// </summary>
        private void ShowOrganism(IList<ChromosomeInfo> chroms)
        {
            this.chromInfoList = chroms;
            if (chroms.Count == 0)
            {
                this.labelPrompt.Visible = true;
                return;
            }
            this.labelPrompt.Visible = false;

            this.maxChromLength = this.chromInfoList.Distinct().Max(c => c.Length);
            this.rulerIncrement = 5000000;
            if (this.maxChromLength >= 200000000)
            {
                this.rulerIncrement *= 4;
            }
            else if (this.maxChromLength >= 100000000)
            {
                this.rulerIncrement *= 2;
            }

            this.Invalidate();
        }

        /// <summary>
        /// Spreads count+1 ticks evenly from top to bottom and returns pixels per base. For a
        /// 368-pixel-high control (15 to 353), a 150M maximum and 10M ticks: count is 16, ticks are
        /// 21.125 px apart and labelled 0M to 160M, and the scale is 21.125/10,000,000.
        /// </summary>
        private float DrawRuler(Graphics g, int top, int bottom)
        {
            if (g == null)
            {
                throw new ArgumentNullException();
            }

            // The extra step keeps the longest chromosome inside the ruler when its length is not
            // a whole number of ticks.
            int count = (this.maxChromLength / this.rulerIncrement) + 1;
            float increment = (float)(bottom - top) / count;

            g.DrawLine(Pens.Black, MARGIN, top, MARGIN, bottom);
            float curYPos = top;
            int label = this.rulerIncrement / 1000000;
            for (int i = 0; i <= count; i++)
            {
                g.DrawLine(Pens.Black, 15, curYPos, 19, curYPos);
                g.DrawString(
                    string.Format("{0}M", i * label), this.Font, Brushes.Black, 23, curYPos, this.rulerTextFormat);
                curYPos += increment;
            }

            return increment / this.rulerIncrement;
        }

        /// <summary>
        /// Places the bar for chromosome i at 30 + spacing*(i+1), starting at top, with a height of
        /// length*scale, and records each rectangle by name for hit testing. A repeated chromosome
        /// name makes Add throw.
        /// </summary>
        private void DrawChromosomeBars(Graphics g, int top, int width, int spacing, float scale)
        {
            if (g == null)
            {
                throw new ArgumentNullException();
            }

            int left = 30 + spacing;
            this.chromRectDictionary = new Dictionary<string, RectangleF>();

            // draw template
            using (var b = new SolidBrush(Color.FromArgb(100, 0, 100)))
            {
                foreach (ChromosomeInfo ci in this.chromInfoList)
                {
                    float height = ci.Length * scale;
                    var rect = new RectangleF(left, top, width, height);
                    this.chromRectDictionary.Add(ci.Name, rect);
                    g.FillRectangle(b, rect);
                    g.DrawRectangle(Pens.Black, rect.X, rect.Y, rect.Width, rect.Height);

                    float centerTitle = left + (width / 2);
                    // Each bar's title is centred horizontally over it, 8 pixels above the top;
                    // width/2 uses integer division.
                    g.DrawString(ci.ToString(), this.Font, Brushes.Black, centerTitle, top - 8, this.chromTextFormat);

                    left += spacing;
                }
            }
        }

        /// <summary>
        /// Draws lowest scores first so higher-scoring hits end up on top. Hits with no chromosome
        /// name, or whose chromosome is not in the current list, are skipped.
        /// </summary>
        private void DrawBlastResults(Graphics g, int left, int top, int width, float scale, int spacing)
        {
            if (g == null)
            {
                throw new ArgumentNullException();
            }

            foreach (BlastResult br in this.resultList.OrderBy(br => br.Score))
            {
                string chromName;
                if ((chromName = br.ChromosomeName) != null)
                {
                    // FindIndex gives -1 when nothing matches, so after adding 1, zero means not
                    // found and other values equal the bar's 1-based slot.
                    int chromIndex = new List<ChromosomeInfo>(this.chromInfoList).FindIndex(
                        c => c.Name == chromName) + 1;
                    if (chromIndex == 0)
                    {
                        continue;
                    }

                    // Sits one pixel left of the bar, whose left edge is 30 + spacing*index.
                    int brLeft = (spacing * chromIndex) + left - 1;

                    // draw result
                    float brTop = top + Math.Min(br.GenomeDnaStart, br.GenomeDnaEnd) * scale;
                    float brHeight = Math.Abs(br.GenomeDnaEnd - br.GenomeDnaStart) * scale;

                    using (var p = new Pen(br.Color))
                    {
                        p.Width = 3;
                        // Hits one pixel tall or less are drawn as a horizontal line across the
                        // bar so they stay visible.
                        if (brHeight <= 1)
                        {
                            g.DrawLine(p, brLeft, brTop, brLeft + width + 1, brTop);
                        }
                        else
                        {
                            g.DrawRectangle(p, brLeft, brTop, width, brHeight);
                        }
                    }

                    // store in dictionary for mouse event
                    brTop = brTop - 3;
                    brHeight += 6;
                    Dictionary<BlastResult, RectangleF> brCollection;
                    this.searchDictionary.TryGetValue(br.ChromosomeName, out brCollection);
                    if (brCollection == null)
                    {
                        brCollection = new Dictionary<BlastResult, RectangleF>();
                        this.searchDictionary[br.ChromosomeName] = brCollection;
                    }

                    brCollection[br] = new RectangleF(brLeft, brTop, width + 1, brHeight);
                }
            }
        }

        /// <summary>
        /// Bars are 15 wide and hits 17. For example, with a width of 509 and 23 chromosomes,
        /// spacing is (509-45)/24 = 19 pixels. The highlight is drawn last so it lies over the
        /// hits.
        /// </summary>
        private void BlastResultViewControl_Paint(object sender, PaintEventArgs e)
        {
            if (this.chromInfoList.Count == 0)
            {
                return;
            }

            int height = this.Height - MARGIN;
            float scale = this.DrawRuler(e.Graphics, MARGIN, height);
            int spacing = (this.Width - 45) / (this.chromInfoList.Count + 1);
            this.DrawChromosomeBars(e.Graphics, MARGIN, MARGIN, spacing, scale);
            this.DrawBlastResults(e.Graphics, 30, MARGIN, 17, scale, spacing);
            this.HighlightBlastResult(e.Graphics, this.selectedBlastResult);
        }

        /// <summary>
        /// Fills the selected hit's stored rectangle with semi-transparent cyan and returns whether
        /// anything was drawn. If there is no entry, the lookup gives an empty default rectangle,
        /// which the IsEmpty test catches.
        /// </summary>
        private bool HighlightBlastResult(Graphics g, BlastResult br)
        {
            if (g == null)
            {
                throw new ArgumentNullException("g");
            }

            if (br == null)
            {
                return false;
            }

            if (String.IsNullOrEmpty(br.ChromosomeName))
            {
                return false;
            }

            using (var b = new SolidBrush(Color.FromArgb(150, Color.Cyan)))
            {
                RectangleF rect;
                Dictionary<BlastResult, RectangleF> brCollection;
                this.searchDictionary.TryGetValue(br.ChromosomeName, out brCollection);
                if (brCollection == null)
                {
                    return false;
                }
                brCollection.TryGetValue(this.selectedBlastResult, out rect);
                if (rect.IsEmpty)
                {
                    return false;
                }

                g.FillRectangle(b, rect);
            }
            return true;
        }

        /// <summary>
        /// Ignores the event position and re-reads the mouse, showing a hand cursor only over a
        /// hit.
        /// </summary>
        private void BlastResultViewControl_MouseMove(object sender, MouseEventArgs e)
        {
            BlastResult br = this.GetSelectedBlastResult();
            if (br == null)
            {
                this.Cursor = Cursors.Arrow;
                return;
            }

            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Works in two stages: it finds a chromosome bar containing the pointer, then searches
        /// that chromosome's hit rectangles. The point must lie inside both, so padding that
        /// reaches past the bar does not count. When hits overlap, the first match found is
        /// returned.
        /// </summary>
        private BlastResult GetSelectedBlastResult()
        {
            // detect block location
            Point p = this.PointToClient(Control.MousePosition);
            foreach (var kvp in this.chromRectDictionary)
            {
                RectangleF rect = kvp.Value;
                if (!rect.Contains(p))
                {
                    continue;
                }

                Dictionary<BlastResult, RectangleF> brCollection;
                this.searchDictionary.TryGetValue(kvp.Key, out brCollection);
                if (brCollection == null || brCollection.Count == 0)
                {
                    continue;
                }

                foreach (var ckvp in brCollection)
                {
                    if (!ckvp.Value.Contains(p))
                    {
                        continue;
                    }

                    return ckvp.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Clicking empty space only resets the cursor and keeps the current selection. A hit is
        /// selected through the field and repainted, then passed to the results form if one is
        /// attached.
        /// </summary>
        private void BlastResultViewControl_MouseClick(object sender, MouseEventArgs e)
        {
            BlastResult br = this.GetSelectedBlastResult();
            if (br == null)
            {
                this.Cursor = Cursors.Arrow;
                return;
            }

            this.Cursor = Cursors.Hand;
            this.selectedBlastResult = br;
            this.Invalidate();

            if (this.BlastResultsForm == null)
            {
                return;
            }

            this.BlastResultsForm.SelectDisplaySearchHit(br);
        }
    }
}
