/*
 * Exports the genes of an annotation track model as rows by supplying the generic track exporter
 * with each gene's interval, id, key and a table of per-column value extractors. When the map's
 * distance unit is BP_DU, the row key and the start and end columns all add one to the span
 * coordinates; in any other unit they are used as they are. Rows are produced only while the track
 * model is not flagged as wrong.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;
using static NorveRel.CommonModels.Maps;
using NorveRel.Export;
using NorveRel.Tracks;
using Garvanor.Tracks;
using Garvanor.Tracks.Annot;

namespace Garvanor.Export
{
	[TrackType(TrackType.ANNOT_TRACK)]
	public class AnnotTrackModelRowExporter : SimpleTrackModelRowExporter<AnnotTrackModel, GeneCoords>
	{
		protected override IList<GeneCoords> GetTrackElements()
		{
			return trackModel.Genes;
		}


		protected override IntervalD GetInterval(GeneCoords element)
		{
			return new IntervalD(element.Span);
		}


		protected override NumId GetElementId(GeneCoords model)
		{
			return model.GeneNo;
		}


		protected override string GetName(GeneCoords model)
		{
			// Genes give no name here; the exporter always receives null for this value.
			return null;
		}

		protected override bool CanExportRows()
		{
			// A track flagged IsWrong yields no rows at all, however many genes it holds.
			return !trackModel.IsWrong;
		}


		protected override CompositeExportRowKey GetElementKey(GeneCoords element, TrackModel model)
		{
			// The key uses Span.Left: with BP_DU units a gene whose Left is 100 gets start 101,
			// otherwise 100; a null MapModel also means no shift.
			int start = model.MapModel?.DistanceUnitType == DistanceUnitTypes.BP_DU ? element.Span.Left + 1 : element.Span.Left;
			return new AnnotExportRowKey(
				trackModel.MapModel.MapItem.GenomeDnaId,
				start,
				element.GeneNo
			);
		}

		/// <summary>
		/// The ID column calls GetElementKey, so row ids match the keys built above; the int and
		/// double start and end columns share the same shift-by-one rule.
		/// </summary>
		protected override IDictionary<IExportDataColumn, Func<TrackModel, GeneCoords, object>> GetColumnValueExtractors()
		{
			// Strand is '+' when End >= Start, so a one-base span with equal ends counts as '+';
			// spliced length sums exon lengths and is 0 when Exons is null, while unspliced length
			// is the whole Span.Length.
			return new Dictionary<IExportDataColumn, Func<TrackModel, GeneCoords, object>>
			{
				{
					RowExporter.ID_FIELD,
					(tm, gc) => GetElementKey(gc, tm)
				},
				{
					RowExporter.START_FIELD_INT,
					(tm, gc) => tm.MapModel?.DistanceUnitType == DistanceUnitTypes.BP_DU ? gc.Span.Start + 1 : gc.Span.Start
				},
				{
					RowExporter.END_FIELD_INT,
					(tm, gc) => tm.MapModel?.DistanceUnitType == DistanceUnitTypes.BP_DU ? gc.Span.End + 1 : gc.Span.End
				},
				{
					RowExporter.START_FIELD_DOUBLE,
					(tm, gc) => tm.MapModel?.DistanceUnitType == DistanceUnitTypes.BP_DU ? gc.Span.Start + 1 : gc.Span.Start
				},
				{
					RowExporter.END_FIELD_DOUBLE,
					(tm, gc) => tm.MapModel?.DistanceUnitType == DistanceUnitTypes.BP_DU ? gc.Span.End + 1 : gc.Span.End
				},
				{
					AnnotRowExporter.STRAND_FIELD,
					(tm, gc) => gc.Span.End >= gc.Span.Start ? '+' : '-'
				},
				{
					AnnotRowExporter.ANNOT_ID_FIELD,
					(tm, gc) => gc.GeneNo
				},
				{
					AnnotRowExporter.EXON_COUNT_FIELD,
					(tm, gc) => gc.Exons?.Count ?? 0
				},
				{
					AnnotRowExporter.UNSPLICED_SEQ_LENGTH_FIELD,
					(tm, gc) => gc.Span.Length
				},
				{
					AnnotRowExporter.SPLICED_SEQ_LENGTH_FIELD,
					(tm, gc) => gc.Exons?.Sum(e => e.Length) ?? 0
				}
			};
		}
	}
}
