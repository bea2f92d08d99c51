/*
 * Abstract base for quant tracks made of several lanes plus one combined lane. Track-level
 * operations fan out over LaneModels and ComboModel. Load loads each lane and then the chromosome
 * scale. LoadNucRange gathers each lane's non-null result into a QuantNucRangeResult, loads the
 * scale if it is still empty, and lets the subclass fill the combined result through
 * UpdateComboModel. MergeNucRange hands each part back to its lane, and the combined part to
 * ComboModel. Discards and loaded-range notifications go to every lane and to ComboModel when it
 * is set.
 */
using System.Collections.Generic;
using System.Linq;
using EvvoLia;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.QuantModels;
using NorveRel.Tracks;
using LandaNor.Balloon;
using Garvanor.Tiles;

namespace Garvanor.Tracks.Quant {
    [TrackType(TrackType.QUANT_TRACK)]
    public abstract class QuantTrackModel: TrackModel {
        /// <summary>
        /// Scales start null, so LoadNucRange calls LoadChromosomeScale until a subclass supplies a
        /// scale.
        /// </summary>
        protected QuantTrackModel(MapModel mapModel, string name) {
            Name = name;
            MapModel = mapModel;
            LaneModels = new List<IQuantLaneModel>();
            ChromosomePeakScale = null;
            ChromosomeSumScale = null;
        }

        protected abstract void UpdateComboModel(Interval nucRange, QuantNucRangeResult result);

        public virtual IList<IQuantLaneModel> LaneModels { get; protected set; }
        public IQuantLaneModel ComboModel { get; protected internal set; }
        public virtual NormScale ChromosomePeakScale { get; protected internal set; }
        public virtual NormScale ChromosomeSumScale { get; protected internal set; }
        public virtual IQuantTileProvider TileProvider { get; protected internal set; }

        public override Balloon CreateBalloon(System.Drawing.Point mouseLocation, object dto, Balloon currentBalloon) {
            var qld = dto as CoverageBalloonDto;
            // Only a CoverageBalloonDto gets a message balloon, titled from the DTO and showing
            // its lane's name; any other DTO goes to the base.
            if (qld != null) {
                // The coverage balloon is shown and returned in place of the base balloon.
                return mouseLocation.CreateMessageBalloon(new MessageBalloonDto {
                    Title = qld.Title,
                    Message = qld.QuantLaneModel.Name
                }, currentBalloon);
            }
            return base.CreateBalloon(mouseLocation, dto, currentBalloon);
        }

        public virtual IQuantLaneModel GetLaneOrNull(NumId laneId) {
            // Returns the first lane with a matching id, or null when none matches.
            var lane = LaneModels.FirstOrDefault(l => l.LaneId == laneId);
            return lane;
        }

        public virtual bool Load() {
            // Lanes and the chromosome scale load as one step with respect to other SyncRoot
            // holders.
            lock (SyncRoot) {
                foreach (var lane in LaneModels) {
                    lane.Load();
                }
                LoadChromosomeScale();
            }
            return true;
        }

        public virtual object LoadNucRange(Interval nucRange) {
            var laneResults = new Dictionary<IQuantLaneModel, object>();
            foreach (var lane in LaneModels) {
                var laneResult = lane.LoadNucRange(nucRange);
                // Lanes returning null are left out of the result, so MergeNucRange later skips
                // them.
                if (laneResult != null) laneResults[lane] = laneResult;
            }
            var result = new QuantNucRangeResult(laneResults);
            if (ChromosomePeakScale == null || ChromosomePeakScale.IsEmpty) LoadChromosomeScale();
            UpdateComboModel(nucRange, result);
            return result;
        }

        public virtual void MergeNucRange(Interval nucRange, object loadedData) {
            // Null data returns early, while data of any other type throws InvalidCastException.
            var result = (QuantNucRangeResult) loadedData;
            if (result == null) return;
            foreach (var lane in LaneModels) {
                object laneResult;
                // Lookups use the lane instance as the key, so a lane added after the load finds
                // no entry and is skipped.
                if (result.LaneResults.TryGetValue(lane, out laneResult))
                    lane.MergeNucRange(nucRange, laneResult);
            }
            // A non-null combined result requires ComboModel to be set.
            if (result.ComboResult != null) ComboModel.MergeNucRange(nucRange, result.ComboResult);
        }

        public override void DiscardNucRangeChunks(Interval oldNucRange, Interval newNucRange) {
            lock (SyncRoot) {
                foreach (var lane in LaneModels) lane.DiscardNucRangeChunks(oldNucRange, newNucRange);
                if (ComboModel != null) ComboModel.DiscardNucRangeChunks(oldNucRange, newNucRange);
            }
        }

        /// <summary>
        /// Every non-null lane result must be an IEnumerable of position/value pairs of type T, or
        /// the cast throws. The asMax flag is passed to QuantUtils.CombineQuantNucs, which builds
        /// the combined result.
        /// </summary>
        protected virtual void DoUpdateComboModel<T>(Interval nucRange, QuantNucRangeResult result, bool asMax = true) {
            var maxLocalMagnitude = new NormScale();
            var combinedValue = QuantUtils.CombineQuantNucs<T>(result.LaneResults.Where(p => p.Value != null).Select(p => (IEnumerable<KeyValuePair<int, T>>) p.Value), maxLocalMagnitude, asMax);
            result.ComboResult = combinedValue;
        }

        /// <summary>
        /// No scale is loaded by default; subclasses override this.
        /// </summary>
        public virtual void LoadChromosomeScale() {
        }

        /// <summary>
        /// Lane results are keyed by lane instance. ComboResult stays null until UpdateComboModel
        /// sets it.
        /// </summary>
        public class QuantNucRangeResult {
            public readonly IDictionary<IQuantLaneModel, object> LaneResults;
            public object ComboResult;

            public QuantNucRangeResult(IDictionary<IQuantLaneModel, object> laneResults) {
                LaneResults = laneResults;
                ComboResult = null;
            }
        }

        /// <summary>
        /// Runs under SyncRoot like DiscardNucRangeChunks, discarding the combined lane before the
        /// individual lanes.
        /// </summary>
        public override void DiscardNucRange(Interval nucRange) {
            lock (SyncRoot) {
                // ComboModel may be null here, as in the other methods.
                if (ComboModel != null) ComboModel.DiscardNucRange(nucRange);
                foreach (var lane in LaneModels) {
                    lane.DiscardNucRange(nucRange);
                }
            }
        }

        /// <summary>
        /// The base handles the event first, then every lane, then the combined lane.
        /// </summary>
        public override void OnLoadedNucRangeChanged(LoadedNucRangeArgs e) {
            base.OnLoadedNucRangeChanged(e);
            foreach (var lane in LaneModels) lane.OnLoadedNucRangeChanged(e);
            if (ComboModel != null) ComboModel.OnLoadedNucRangeChanged(e);
        }
    }
}
