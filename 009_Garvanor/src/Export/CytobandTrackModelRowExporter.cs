/*
 * Exports the cytobands of a cytoband track as marker-style rows by filling the hooks of
 * SimpleTrackModelRowExporter: the element list, each band's interval, id, key and name, and
 * per-column value functions.
 */
using System;
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Export;
using NorveRel.Tracks;
using Garvanor.Tracks;

namespace Garvanor.Export
{
    [TrackType(TrackType.CYTOBAND_TRACK)]
    public class CytobandTrackModelRowExporter : SimpleTrackModelRowExporter<CytobandTrackModel, Cytoband>
    {
        protected override IList<Cytoband> GetTrackElements()
        {
            return trackModel.Cytobands;
        }

        protected override IntervalD GetInterval(Cytoband element)
        {
            return new IntervalD(element);
        }

        protected override NumId GetElementId(Cytoband model)
        {
            return model.MarkerId;
        }

        /// <summary>
        /// Keys each row by marker id plus mapping id; the Id column returns this same key.
        /// </summary>
        protected override CompositeExportRowKey GetElementKey(Cytoband element, TrackModel model)
        {
            return new MarkerExportRowKey(element.MarkerId, element.MappingId);
        }

        protected override string GetName(Cytoband model)
        {
            return model.MarkerName;
        }

        protected override IDictionary<IExportDataColumn, Func<TrackModel, Cytoband, object>> GetColumnValueExtractors()
        {
            return new Dictionary<IExportDataColumn, Func<TrackModel, Cytoband, object>>
            {
                { RowExporter.ID_FIELD, (tm, c) => GetElementKey(c, tm) },
                { RowExporter.START_FIELD_INT, (tm, mim) => tm.MapModel?.DistanceUnitType == DistanceUnitTypes.BP_DU ? mim.Start + 1 : mim.Start },
                { RowExporter.END_FIELD_INT, (tm, mim) => tm.MapModel?.DistanceUnitType == DistanceUnitTypes.BP_DU ? mim.End + 1 : mim.End },
                { RowExporter.START_FIELD_DOUBLE, (tm, mim) => tm.MapModel?.DistanceUnitType == DistanceUnitTypes.BP_DU ? mim.Start + 1 : mim.Start },
                { RowExporter.END_FIELD_DOUBLE, (tm, mim) => tm.MapModel?.DistanceUnitType == DistanceUnitTypes.BP_DU ? mim.End + 1 : mim.End },
                { MarkerRowExporter.MARKER_ID_FIELD, (tm, c) => c.MarkerId },
                { MarkerRowExporter.MARKER_MAPPING_ID_FIELD, (tm, c) => c.MappingId },
                { MarkerRowExporter.PRIMARY_NAME_FIELD, (tm, c) => c.MarkerName },
            };
        }
    }
}
