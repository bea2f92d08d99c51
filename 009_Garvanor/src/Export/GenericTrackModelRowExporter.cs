/*
 * Turns the intervals of a marker, generic bp or heat track into export rows. The track's interval
 * list supplies the elements. Each element gives its own interval, its MarkerId and its name to
 * the base exporter. A table of per-column functions produces the cell values. On bp maps, every
 * position column is shifted up by one.
 */
using System;
using System.Collections.Generic;
using Garvanor.Tracks;
using NorveRel.Export;
using NorveRel.Tracks;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;

namespace Garvanor.Export
{
    [TrackType(TrackType.GENERIC_BP_TRACK,
         TrackType.MARKER_TRACK,
         TrackType.HEAT_TRACK)]
    public class GenericTrackModelRowExporter : SimpleTrackModelRowExporter<TrackModel, MarkerIntervalModel>
    {
        /// <summary>
        /// Every MarkerIntervalModel in the track becomes one candidate row.
        /// </summary>
        protected override IList<MarkerIntervalModel> GetTrackElements()
        {
            return trackModel.Intervals;
        }
        protected override Qualara.Common.IntervalD GetInterval(MarkerIntervalModel model)
        {
            // The element itself is returned as its interval, with no copy or offset, so unshifted
            // positions are used for range handling.
            return model;
        }

        protected override Qualara.Db.NumId GetElementId(MarkerIntervalModel model)
        {
            return model.MarkerId;
        }
        
        /// <summary>
        /// The key pairs MarkerId with MappingId. This keeps two placements of the same marker
        /// distinct, which the plain element id does not.
        /// </summary>
        protected override CompositeExportRowKey GetElementKey(MarkerIntervalModel element, TrackModel model)
        {
            return new MarkerExportRowKey(element.MarkerId, element.MappingId);
        }

        protected override string GetName(MarkerIntervalModel model)
        {
            return model.Name;
        }

        /// <summary>
        /// If MapModel is null, the map is treated as non-bp, so no shift is applied. On a bp map,
        /// Start 99.6 becomes 100 in the int column (truncated to 99, then plus 1) and 100.6 in the
        /// double column.
        /// </summary>
        protected override IDictionary<IExportDataColumn, Func<TrackModel, MarkerIntervalModel, object>> GetColumnValueExtractors()
        {
            return new Dictionary<IExportDataColumn, Func<TrackModel, MarkerIntervalModel, object>>()
            {
                {RowExporter.ID_FIELD, (tm, mim) => GetElementKey(mim, tm)},
                {RowExporter.START_FIELD_INT, (tm, mim) => tm.MapModel?.DistanceUnitType == DistanceUnitTypes.BP_DU ? (int) mim.Start + 1 : (int) mim.Start},
                {RowExporter.END_FIELD_INT, (tm, mim) => tm.MapModel?.DistanceUnitType == DistanceUnitTypes.BP_DU ? (int) mim.End + 1 : (int) mim.End},
                {RowExporter.START_FIELD_DOUBLE,(tm, mim) => tm.MapModel?.DistanceUnitType == DistanceUnitTypes.BP_DU ? mim.Start + 1 : mim.Start},
                {RowExporter.END_FIELD_DOUBLE, (tm, mim) => tm.MapModel?.DistanceUnitType == DistanceUnitTypes.BP_DU ? mim.End + 1 : mim.End},
                {MarkerRowExporter.MARKER_ID_FIELD, (tm, mim) => mim.MarkerId},
                {MarkerRowExporter.MARKER_MAPPING_ID_FIELD, (tm, mim) => mim.MappingId },
                {MarkerRowExporter.SCORE_FIELD, (tm, mim) => mim.Score },
                {MarkerRowExporter.PRIMARY_NAME_FIELD, (tm, mim) => mim.Name }
            };
        }
    }
}
