/*
 * Holds expression values for one nucleotide range in control and treatment sample lanes, plus
 * derived lanes: a control mean used to normalize treatments, and a peak lane with its scale for
 * each group. The constructor reuses lanes and derived data from a prototype where the sample sets
 * still match, and null scales mark which group Load must recompute. Load fills the controls
 * first, because treatment values are stored as their difference from the control mean at each
 * nucleotide. It checks the cancellation token between the two groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.Threading;
using NorveRel.Expression;
using NorveRel.QuantModels;
using NorveRel.SnpModels;
using JetBrains.Annotations;
using Garvanor.Tracks.Quant;
using static NorveRel.QuantModels.QuantUtils;

namespace Garvanor.Tiles.Quant
{
    public class ExpressionTile : TrackTile
    {
        public IDictionary<NumId, ExpressionSubLane> ControlLanes { get; private set; }
        public IDictionary<NumId, ExpressionSubLane> TreatementLanes { get; private set; }
        public ExpressionSubLane ControlMeanLane { get; private set; }
        public ExpressionSubLane ControlPeakLane { get; private set; }
        public NormScale ControlPeakScale { get; private set; }
        public NormScale TreatmentPeakScale { get; private set; }
        public ExpressionSubLane TreatmentPeakLane { get; private set; }

        public ExpressionTile(Interval nucRange, ICollection<ExprChromLaneModel> controls,
            ICollection<ExprChromLaneModel> treatments, [CanBeNull] ExpressionTile prototype)
            : base(nucRange, prototype, TileStatus.EMPTY)
        {
            ControlLanes = new Dictionary<NumId, ExpressionSubLane>();
            TreatementLanes = new Dictionary<NumId, ExpressionSubLane>();

            // Without a prototype both scales stay null, so Load computes everything.
            if (prototype == null)
            {
                AddNewLanes(ControlLanes, controls);
                AddNewLanes(TreatementLanes, treatments);
                return;
            }

            // A true result means the control samples changed, so nothing derived from the
            // controls, and no treatment scale, is taken from the prototype.
            bool template = MergeLanes(ControlLanes, controls, prototype.ControlLanes);
            if (!template)
            {
                ControlMeanLane = prototype.ControlMeanLane;
                ControlPeakScale = prototype.ControlPeakScale;
                ControlPeakLane = prototype.ControlPeakLane;

                template = MergeLanes(TreatementLanes, treatments, prototype.TreatementLanes);
                // Treatments depend on the control mean; if the prototype had no mean but
                // treatments now exist, clearing ControlPeakScale makes Load rebuild the controls
                // and create the mean.
                if (ControlMeanLane == null && TreatementLanes.Count > 0)
                    ControlPeakScale = null;
            }
            if (!template)
                TreatmentPeakScale = prototype.TreatmentPeakScale;
        }

        private void AddNewLanes(IDictionary<NumId, ExpressionSubLane> lanes, IEnumerable<ExprChromLaneModel> models)
        {
            foreach (ExprChromLaneModel model in models)
                lanes[model.SampleId] = new ExpressionSubLane(model.SampleItem);
        }

        private bool MergeLanes(IDictionary<NumId, ExpressionSubLane> subLanes, ICollection<ExprChromLaneModel> models,
            IDictionary<NumId, ExpressionSubLane> oldLanes)
        {
            // Starts true when the counts differ and is also set when any sample is missing from
            // the old lanes; matching lanes are still copied in both cases.
            bool template = models.Count != oldLanes.Count;
            foreach (ExprChromLaneModel model in models)
            {
                ExpressionSubLane newLane = new ExpressionSubLane(model.SampleItem);
                subLanes[model.SampleId] = newLane;

                ExpressionSubLane oldLane;
                if (oldLanes.TryGetValue(model.SampleId, out oldLane))
                    CopyLane(newLane, oldLane);
                else
                    template = true;
            }
            return template;
        }

        private void CopyLane(ExpressionSubLane newLane, ExpressionSubLane oldLane)
        {
            if (oldLane == null)
                return;
            newLane.Coverage = oldLane.Coverage;
            newLane.QuantMaps = oldLane.QuantMaps;
            // A copied lane counts as loaded only if it actually has coverage to reuse.
            newLane.IsLoaded = oldLane.IsLoaded && newLane.Coverage != null;
        }

        public override void Load<T>(ITileProvider<T> provider, object userData, ICancellableTask token)
        {
            ExpressionTileProvider exprProvider = provider as ExpressionTileProvider;
            if (exprProvider == null)
                throw new QualaraProgrammerException("Expected an ExpressionTileProvider but got " + provider);

            // A null scale means the control data was not taken from a prototype and must be
            // computed here.
            if (ControlPeakScale == null)
            {
                PopulateLanes(exprProvider, ControlLanes.Values, null);
                if (token.IsCancelled())
                    return;
                if (TreatementLanes.Count > 0)
                {
                    // Only the combined values are needed for the mean; this scale is thrown away.
                    NormScale dummyScale = new NormScale();
                    ControlMeanLane = CreateComboLane(ControlLanes.Values, dummyScale, false);
                }
                ControlPeakScale = new NormScale();
                ControlPeakLane = CreateComboLane(ControlLanes.Values, ControlPeakScale, true);
            }
            if (token.IsCancelled())
                return;
            if (TreatmentPeakScale == null)
            {
                PopulateLanes(exprProvider, TreatementLanes.Values, ControlMeanLane);
                TreatmentPeakScale = new NormScale();
                TreatmentPeakLane = CreateComboLane(TreatementLanes.Values, TreatmentPeakScale, true);
            }
        }

        private void PopulateLanes(ExpressionTileProvider parent, IEnumerable<ExpressionSubLane> lanes,
            ExpressionSubLane mean)
        {
            // With a mean lane, each value is reduced by the mean at that nucleotide; e.g. a
            // feature value of 5.0 with a mean of 1.5 stores 3.5.
            INucQuantCollection normalizer = mean == null ? null : mean.Coverage;
            foreach (ExpressionSubLane lane in lanes)
            {
                // Lanes already loaded from a prototype keep their copied coverage and maps.
                if (!lane.IsLoaded)
                {
                    lane.Coverage = new SortedNucExpression();
                    SparseSortedList<float> coverage =
                        (SparseSortedList<float>)lane.Coverage.RawCoverage;
                    // Start may come after End, so the min and max are taken; overlap and clipping
                    // include both ends of the range.
                    foreach (GeneExpressionFeature feature in parent.GetGeneExpression(lane.SampleItem.SampleId)
                        .Where(f => Math.Min(f.Start, f.End) <= NucRange.Right && Math.Max(f.Start, f.End) >= NucRange.Left))
                    {
                        float value = feature.Expression;
                        int minNuc = Math.Max(NucRange.Left, Math.Min(feature.Start, feature.End));
                        int maxNuc = Math.Min(NucRange.Right, Math.Max(feature.Start, feature.End));
                        for (int i = minNuc; i <= maxNuc; i++)
                        {
                            float nuc = value;
                            float delta;
                            if (normalizer != null && normalizer.TryGetValue(i, out delta))
                                nuc -= delta;

                            float val;
                            // Where features overlap, the value with the largest magnitude wins;
                            // e.g. 2.0 followed by -3.5 at the same nucleotide keeps -3.5.
                            if (!coverage.TryGetValue(i, out val) || Math.Abs(val) < Math.Abs(nuc))
                                coverage[i] = nuc;
                        }
                    }
                    BuildQuantMaps(lane);
                }
            }
        }

        /// <summary>
        /// Combines the lanes position by position into a new lane, filling scale along the way;
        /// asMax true gives the lane named Peak and false the one named Mean.
        /// </summary>
        private ExpressionSubLane CreateComboLane(IEnumerable<ExpressionSubLane> lanes, NormScale scale, bool asMax)
        {
            IEnumerable<KeyValuePair<int, float>> peaks = CombineQuantNucs(
                lanes.Select(lane => (IEnumerable<KeyValuePair<int, float>>)lane.Coverage.RawCoverage), scale, asMax);
            ExpressionSubLane result = new ExpressionSubLane(asMax ? "Peak" : "Mean");
            result.Coverage = new SortedNucExpression();
            result.Coverage.Merge(NucRange, peaks);
            BuildQuantMaps(result);
            return result;
        }
        
        private void BuildQuantMaps(ExpressionSubLane lane)
        {
            // Uses a fixed nucleotides-per-pixel value rather than a fraction of the tile length,
            // as coverage tiles use.
            lane.BuildQuantMaps<float>(3, QuantTrackTile.DEFAULT_NUC_PER_PIX, NucRange, lane.Coverage);
        }

        /// <summary>
        /// An invalid lane id selects the group's peak lane, and unknown ids return null; reads
        /// happen under the tile lock.
        /// </summary>
        public ExpressionSubLane GetLane(NumId laneId, bool isControl)
        {
            lock (SyncRoot)
            {
                ExpressionSubLane ret;
                if (isControl)
                {
                    if (!laneId.IsValid)
                        ret = ControlPeakLane;
                    else
                        ControlLanes.TryGetValue(laneId, out ret);
                }
                else if (!laneId.IsValid)
                    ret = TreatmentPeakLane;
                else
                    TreatementLanes.TryGetValue(laneId, out ret);
                return ret;
            }
        }
    }
}
