/*
 * Exports QTL mappings from a QTL track as rows, one per mapping in the track's QTL map model.
 * Each row reports the mapping's span, its QTL identity, its flanking markers, its confidence
 * bounds and descriptive fields. Every position value, including the confidence bounds, is shifted
 * by Bias, which is 1 on bp maps and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using Garvanor.Tracks;
using NorveRel.Export;
using NorveRel.QtlModels;
using NorveRel.Tracks;
using static NorveRel.CommonModels.Maps;

namespace Garvanor.Export
{
    [TrackType(TrackType.QTL_TRACK)]
    public class QtlTrackModelRowExporter : SimpleTrackModelRowExporter<QtlTrackModel, QtlMappingModel>
    {
        /// <summary>
        /// The rows come from the QTL map model nested in the track, not from a list held directly
        /// on the track.
        /// </summary>
        protected override IList<QtlMappingModel> GetTrackElements()
        {
            return trackModel.QtlMapModel.Qtls;
        }

        /// <summary>
        /// The unshifted span is used for interval handling. The bp offset is applied only in the
        /// column values.
        /// </summary>
        protected override IntervalD GetInterval(QtlMappingModel element)
        {
            return element.Span;
        }
        /// <summary>
        /// The id is the QTL's own id, so several mappings of one QTL share it. The mapping id is
        /// added only in the row key below.
        /// </summary>
        protected override NumId GetElementId(QtlMappingModel model)
        {
            return model.Qtl.QtlId;
        }

        protected override string GetName(QtlMappingModel model)
        {
            return model.Qtl.QtlName;
        }

        protected override CompositeExportRowKey GetElementKey(QtlMappingModel element, TrackModel model)
        {
            return new QtlExportRowKey(element.Qtl.QtlId, element.MappingId);
        }

        /// <summary>
        /// As in the generic exporter, positions shift up by one on bp maps (QtlDb loads them one
        /// lower). The int columns truncate, so a span starting at 12.8 exports 12 (13 on bp).
        /// </summary>
        protected override IDictionary<IExportDataColumn, Func<TrackModel, QtlMappingModel, object>> GetColumnValueExtractors()
        {
            // Each confidence bound is checked on its own. For example, on a bp map, an extension
            // span with a valid start of 40 and an invalid end exports 41 and null. If the
            // extension span is missing, both bounds are null. The double? cast gives the
            // conditional a type that can hold null.
            return new Dictionary<IExportDataColumn, Func<TrackModel, QtlMappingModel, object>>()
            {
                {RowExporter.ID_FIELD, (tm, qmm) => GetElementKey(qmm, tm)},
                {RowExporter.START_FIELD_INT, (tm, qmm) => (int)qmm.Span.Start + Bias(tm)},
                {RowExporter.END_FIELD_INT, (tm, qmm) => (int)qmm.Span.End + Bias(tm)},
                {RowExporter.START_FIELD_DOUBLE, (tm, qmm) => qmm.Span.Start + Bias(tm) },
                {RowExporter.END_FIELD_DOUBLE, (tm, qmm) => qmm.Span.End + Bias(tm)},
                {QtlRowExporter.QTL_ID_FIELD, (tm, qmm) => qmm.Qtl.QtlId},
                {QtlRowExporter.QTL_MAPPING_ID_FIELD, (tm, qmm) => qmm.MappingId},
                {QtlRowExporter.LEFT_MARKER_FIELD, (tm, qmm) => qmm.Qtl.LeftMarkerName},
                {QtlRowExporter.RIGHT_MARKER_FIELD, (tm, qmm) => qmm.Qtl.RightMarkerName},
                {QtlRowExporter.START_CONFIDENCE_FIELD, (tm, qmm) => qmm.ExtensionSpan?.IsStartValid == true ? qmm.ExtensionSpan.Start + Bias(tm) : (double?)null},
                {QtlRowExporter.END_CONFIDENCE_FIELD, (tm, qmm) => qmm.ExtensionSpan?.IsEndValid == true ? qmm.ExtensionSpan.End + Bias(tm) : (double?)null},
                {QtlRowExporter.DESCRIPTION_FIELD, (tm, qmm) => qmm.Qtl.Description},
                {QtlRowExporter.AVERAGE_LOD_SCORE_FIELD, (tm, qmm) => qmm.Qtl.AvgLod},
                {QtlRowExporter.PEAK_POSITION_FIELD, (tm, qmm) => qmm.Qtl.PeakPos},
                {QtlRowExporter.QTL_NAME_FIELD, (tm, qmm) => qmm.Qtl.QtlName},
                {QtlRowExporter.TRAIT_FIELD, (tm, qmm) => qmm.Qtl.TraitName}
            };
        }

        /// <summary>
        /// If MapModel is null, the bias is 0, just as for non-bp maps.
        /// </summary>
        private static int Bias(TrackModel tm) => tm.MapModel?.DistanceUnitType == DistanceUnitTypes.BP_DU ? 1 : 0;
    }
}
