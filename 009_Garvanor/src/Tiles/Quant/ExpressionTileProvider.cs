/*
 * Serves ExpressionTile instances for one genome, keeping ordered control and treatment lane
 * models and the local control and treatment scales for a visible range. Lane changes from
 * SetLanes or MarkDirty only set a dirty flag. The next GetGeneExpression or GetLocalPeakScale
 * call then rebuilds every tile from itself as prototype, under SyncRoot, and drops the cached
 * range. Values are compared by magnitude, so negative expression ranks as strongly as positive.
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
using Garvanor.Tracks.Quant;

namespace Garvanor.Tiles.Quant
{
    public class ExpressionTileProvider : QuantTileProvider<ExpressionTile>
    {
        public const int DEFAULT_TILE_SIZE = 250000;

        /// <summary>
        /// Orders values by absolute size; e.g. Compare(-5, 3) is sign(5 - 3) = 1, so -5 ranks
        /// above 3, and equal magnitudes compare as 0.
        /// </summary>
        internal class ExpressionComparer : IComparer<double>
        {
            public int Compare(double x, double y)
            {
                return Math.Sign(Math.Abs(x) - Math.Abs(y));
            }
        }

        public static readonly IComparer<double> EXPRESSION_COMPARER = new ExpressionComparer();

        public NumId GenomeDnaId { get; private set; }

        private readonly LinkedDictionary<NumId, ExprChromLaneModel> controlLanes;
        private readonly LinkedDictionary<NumId, ExprChromLaneModel> treatmentLanes;

        private Interval localScaleRange;
        private NormScale controlPeakScale;
        private NormScale treatmentPeakScale;
        private bool isDirty;

        public ExpressionTileProvider(NumId genomeDnaId, int tileSize = DEFAULT_TILE_SIZE)
            : base(tileSize, EXPRESSION_COMPARER)
        {
            GenomeDnaId = genomeDnaId;
            controlLanes = new LinkedDictionary<NumId, ExprChromLaneModel>();
            treatmentLanes = new LinkedDictionary<NumId, ExprChromLaneModel>();
            localScaleRange = null;
            controlPeakScale = null;
            treatmentPeakScale = null;
            isDirty = false;
            // Any newly ready tile can widen the local scales, so the cached range is dropped and
            // the scales rebuilt on the next request.
            AnyTileReady += (s, e) => { localScaleRange = null; };
        }

        /// <summary>
        /// Returns null for a sample in neither group; the model is loaded lazily after the
        /// provider lock is released.
        /// </summary>
        internal IEnumerable<GeneExpressionFeature> GetGeneExpression(NumId sampleId)
        {
            ExprChromLaneModel model;
            lock (SyncRoot)
            {
                CheckDirtyFlag();
                if (!controlLanes.TryGetValue(sampleId, out model) &&
                    !treatmentLanes.TryGetValue(sampleId, out model))
                    return null;
            }
            if (!model.IsLoaded)
                model.Load();
            return model.GeneExpression;
        }

        //Note that this must be multi-thread safe and work even while user is actively interacting with the view
        public void SetLanes(IList<ExprChromLaneModel> newControlLanes, IList<ExprChromLaneModel> newTreatmentLanes)
        {
            lock (SyncRoot)
            {
                // Each group is replaced only when its sequence of models differs in order or
                // content, so an identical call leaves the tiles alone.
                bool match = controlLanes.Values.SequenceEqual(newControlLanes);
                if (!match)
                {
                    controlLanes.Clear();
                    AddLanes(controlLanes, newControlLanes);
                    isDirty = true;
                }
                match = treatmentLanes.Values.SequenceEqual(newTreatmentLanes);
                if (!match)
                {
                    treatmentLanes.Clear();
                    AddLanes(treatmentLanes, newTreatmentLanes);
                    isDirty = true;
                }
            }
        }

        private void AddLanes(LinkedDictionary<NumId, ExprChromLaneModel> to, IEnumerable<ExprChromLaneModel> from)
        {
            // A later model with the same sample id overwrites an earlier one.
            foreach (ExprChromLaneModel model in from)
                to[model.SampleId] = model;
        }

        protected internal override ExpressionTile CreateTile(Interval nucRange, ExpressionTile prototype)
        {
            return new ExpressionTile(nucRange, controlLanes.Values, treatmentLanes.Values, prototype);
        }

        public ScaleInfo GetLocalPeakScale(Interval nucRange)
        {
            lock (SyncRoot)
            {
                CheckDirtyFlag();
                if (nucRange == null || !nucRange.IsValid)
                    return null;

                Interval clipRange = ClipRange(nucRange);
                // Recomputed when the clipped range changes, a tile becomes ready or the lanes
                // change.
                if (localScaleRange == null || !localScaleRange.Equals(clipRange))
                {
                    localScaleRange = clipRange;
                    controlPeakScale = new NormScale(0, 0);
                    treatmentPeakScale = new NormScale(0, 0);
                    for (int i = localScaleRange.Left; i < localScaleRange.Right; i += TileSize)
                    {
                        ExpressionTile tile;
                        if (!Tiles.TryGetValue(i, out tile))
                            continue;
                        // The tile lock keeps a tile's scales from changing while they are read.
                        lock (tile.SyncRoot)
                        {
                            UpdateScale(controlPeakScale, tile.ControlPeakScale);
                            UpdateScale(treatmentPeakScale, tile.TreatmentPeakScale);
                        }
                    }
                }
                // The returned ScaleInfo wraps the cached scale objects; a recomputation assigns
                // new objects rather than changing these.
                return new ScaleInfo(controlPeakScale, treatmentPeakScale);
            }
        }

        /// <summary>
        /// Feeds both Min and Max into the cumulative scale because normalized expression can be
        /// negative; null or empty tile scales are skipped.
        /// </summary>
        private void UpdateScale(NormScale cumulative, NormScale current)
        {
            if (current == null || current.IsEmpty)
                return;
            cumulative.Update(current.Min);
            cumulative.Update(current.Max);
        }

        /// <summary>
        /// Must be called with SyncRoot held; the flag is cleared only after the tiles are
        /// replaced.
        /// </summary>
        private void CheckDirtyFlag()
        {
            if (!isDirty)
                return;
            ReplaceTiles();
            localScaleRange = null;
            isDirty = false;
        }

        /// <summary>
        /// Invalidate cached data when underlying model has changed
        /// </summary>
        public void MarkDirty()
        {
            lock (SyncRoot)
                isDirty = true;
        }

        private void ReplaceTiles()
        {
            lock (SyncRoot)
            {
                // Unlike the coverage provider, this replaces every tile, loaded or not, each
                // rebuilt from itself so matching lanes keep their data; ToList allows the
                // dictionary to be written during the loop.
                foreach (ExpressionTile tile in Tiles.Values.ToList())
                {
                    lock (tile.SyncRoot)
                        Tiles[GetTileStart(tile.NucRange)] = CreateTile(tile.NucRange, tile);
                }
            }
        }
    }
}
