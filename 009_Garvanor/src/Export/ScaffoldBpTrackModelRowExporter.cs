/*
 * Exports scaffold placements from a scaffold bp track as rows, one per ScaffoldBpMapping. The
 * mapping id serves as the element id, the row key and an exported column. Only the name and
 * integer start and end columns are offered. The start and end are raised by one with no check of
 * the map's unit type.
 */
using System;
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Garvanor.Tracks;
using NorveRel.Export;
using NorveRel.CommonModels;
using NorveRel.Tracks;
using static NorveRel.CommonModels.Maps;

namespace Garvanor.Export
{
    [TrackType(TrackType.SCAFFOLD_BP_TRACK)]
    public class ScaffoldBpTrackModelRowExporter : SimpleTrackModelRowExporter<ScaffoldBpTrackModel, ScaffoldBpMapping>
    {
        protected override IList<ScaffoldBpMapping> GetTrackElements()
        {
            return trackModel.ScaffoldsBp;
        }

        /// <summary>
        /// The interval is built from the integer start and end accessors. It carries no one-based
        /// shift, unlike the exported columns.
        /// </summary>
        protected override IntervalD GetInterval(ScaffoldBpMapping model)
        {
            return new IntervalD(model.GetIntStart(), model.GetIntEnd());
        }

        /// <summary>
        /// The zero-based positions are written one-based, as stored. Only integer position
        /// columns are offered.
        /// </summary>
        protected override IDictionary<IExportDataColumn, Func<TrackModel, ScaffoldBpMapping, object>> GetColumnValueExtractors()
        {

            // A mapping with Start 0 and End 499 exports 1 and 500.
            return new Dictionary<IExportDataColumn, Func<TrackModel, ScaffoldBpMapping, object>>()
            {
                {RowExporter.ID_FIELD, (tm, s) => GetElementKey(s, tm)},
                {ScaffoldBpRowExporter.SCAFFOLD_MAP_ID_COLUMN, (tm, s) => s.MappingId},
                {ScaffoldBpRowExporter.SCAFFOLD_MAP_NAME_COLUMN, (tm, s) => s.Name},
                {RowExporter.START_FIELD_INT, (tm, s) => s.Start + 1},
                {RowExporter.END_FIELD_INT, (tm, s) => s.End + 1}
            };
        }
        protected override NumId GetElementId(ScaffoldBpMapping model)
        {
            return model.MappingId;
        }

        /// <summary>
        /// The key uses only MappingId and ignores the track model, so a scaffold placement is
        /// identified by its mapping alone.
        /// </summary>
        protected override CompositeExportRowKey GetElementKey(ScaffoldBpMapping element, TrackModel model)
        {
            return new ScaffoldExportRowKey(element.MappingId);
        }

        protected override string GetName(ScaffoldBpMapping model)
        {
            return model.Name;
        }
    }
}
