/*
 * Writes rows of one map track as a GenBank flat file. WriteRows resets the per-export fields, and
 * Initialize picks annotation or marker mode, loads map and track data, and writes the header.
 * Each row then becomes a feature. In annotation mode, genes are buffered in geneList and written
 * as loci once a locus is known to be complete. WriteSequence flushes the remaining genes, streams
 * the map's DNA in fragments for the clamped region, and closes the record. Export state lives in
 * instance fields, so calls on one instance must not overlap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvvoLia.Annotation;
using EvvoLia.Slim;
using Qualara.Common;
using Qualara.Db;
using Qualara.GenBank;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Annot;
using NorveRel.Export;
using NorveRel.Marker;
using NorveRel.Plate;
using NorveRel.Sequence;
using NorveRel.Session;
using NorveRel.Tree;
using static NorveRel.CommonModels.Maps;
using NorveRel.DataStore;
using Qualara.Collections.Generic;

namespace NorveRel.ExportEngine.IO
{
	public class GenbankExportWriter : ExportWriterImpl<GenbankExportFileOptions>
	{
		private enum ExportTrackType
		{
			UNKNOWN,
			ANNOT,
			MARKER
		}

		#region -- stores (injected) --

		public TreeStore TreeStore { get; set; }

		public PlateStore PlateStore { get; set; }

		public PropertyStore PropertyStore { get; set; }

		public SequenceStore SequenceStore { get; set; }

		public IAnnotDao AnnotDao { get; set; }

		public IMarkerDao MarkerDao { get; set; }

		public ISessionLogger Logger { get; set; }

		#endregion

		/// <summary>
		/// Set by Initialize from options.TrackType and used by WriteRow to choose the annotation
		/// or marker path.
		/// </summary>
		private ExportTrackType exportTrackType;
		private GenbankWriter genbankWriter;
		/// <summary>
		/// Genes read but not yet written because their locus may still gain members from later
		/// rows.
		/// </summary>
		private List<GeneSlim> geneList;
		private NumId genomeDnaId;
		/// <summary>
		/// The exported region in 0-based coordinates, clamped to the map sequence; it limits
		/// marker features, annotation lookups and the emitted sequence.
		/// </summary>
		private IntervalStruct sourceSpan;
		private Func<ExportRow, NumId> IdGetterFunc;
		private Func<ExportRow, List<KeyValuePair<string, string>>> qualifiersGetter;
		/// <summary>
		/// Exon and CDS coordinates keyed by the track's GeneNo; WriteAnnotRow looks up each row's
		/// annotation id here.
		/// </summary>
		private Dictionary<NumId, GeneCoordsSlim> coordsByAnnotId;
		private IDictionary<NumId, string> namesByAnnotId;
		private GenbankExportStatus exportStatus;

		public override void WriteRows(TextWriter writer, GenbankExportFileOptions options, IList<IExportDataColumn> columns,
			IEnumerable<ExportRow> rows, int expectedRowCount = -1, bool writeIdColumn = true, ICancellableTask status = null)
		{
			// A zero map id produces no output at all, not even a header.
			if (options.MapId.Value == 0) return;

			genbankWriter = new GenbankWriter(writer);
			geneList = new List<GeneSlim>();
			exportStatus = new GenbankExportStatus(status);

			Initialize(options, columns);

			int featureCount = 0;

			if (exportTrackType == ExportTrackType.MARKER)
			{
				using (Logger?.BeginTrack("Export.Genbank.Load", expectedRowCount))
				{
					// Marker rows are sorted by start position only when the start column is
					// present. ToList pulls the whole row sequence into memory before any row is
					// written.
					int markerStartIndex = columns.IndexOf(RowExporter.START_FIELD_INT);
					if (markerStartIndex >= 0)
					{
						var rowList = rows.ToList();

						rowList.Sort((a, b) => (int) a.ColumnValues[markerStartIndex] -
						                       (int) b.ColumnValues[markerStartIndex]);
						rows = rowList;
					}
				}
			}

			using (Logger?.BeginTrack("Export.Genbank.Write", expectedRowCount))
			{
				foreach (var row in rows)
				{
					// Cancelling returns at once, so neither the buffered genes, the sequence nor
					// the record end are written.
					if (exportStatus.IsCanceled()) return;

					if (row.ColumnValues.Count != columns.Count) throw new ArgumentException("row.ColumnValues.Count != columns.Count");

					WriteRow(row, columns);

					// Passing expectedRowCount -1 makes the progress fall back to the arctangent
					// estimate.
					exportStatus.SetFeatureProgress(++featureCount, expectedRowCount);
				}
			}

			// Called even when there are no rows, so a header-only record still gets its sequence
			// and end.
			WriteSequence();
		}

		private void Initialize(GenbankExportFileOptions options,
			IList<IExportDataColumn> columns)
		{
			exportTrackType = ExportTrackType.UNKNOWN;

			if (options.TrackType == TrackType.ANNOT_TRACK)
			{
				exportTrackType = ExportTrackType.ANNOT;
			}
			else if (options.TrackType == TrackType.MARKER_TRACK
			         || options.TrackType == TrackType.DENSE_BP_MARKER_TRACK
			         || options.TrackType == TrackType.HEAT_TRACK
			         || options.TrackType == TrackType.GENERIC_BP_TRACK
			         || options.TrackType == TrackType.CYTOBAND_TRACK)
			{
				exportTrackType = ExportTrackType.MARKER;
			}

			// Track types outside the annotation and marker groups are rejected before any data is
			// loaded.
			if (exportTrackType == ExportTrackType.UNKNOWN) throw new InvalidDataException("Track type is invalid.");

			NumId mapId = options.MapId;
			NumId trackId = options.TrackId;
			string trackName = options.TrackName;

			var mapItem = GetMapItem(mapId);

			exportStatus.SetInitProgress(0.25);

			string mapName = mapItem.MapName;
			string mapsetName = mapItem.MapSetName;
			string organismName = mapItem.MapSet.OrganismName;
			genomeDnaId = mapItem.GenomeDnaId;
			int sequenceLength = mapItem.SequenceInfo.SequenceLength;
			// Clamps and rounds the requested region to the sequence. For example, region -5..1e9
			// on a 1000-base map becomes 0..999.
			int left = (int)Math.Round(Math.Max(options.MapRegion.Left, 0));
			int right = (int)Math.Round(Math.Min(options.MapRegion.Right, sequenceLength - 1));

			sourceSpan = new IntervalStruct(left, right);

			if (exportTrackType == ExportTrackType.ANNOT)
			{
				IdGetterFunc = CreateAnnotIdGetter(columns);
				namesByAnnotId = GetNamesByAnnotId(trackId, sourceSpan);
				qualifiersGetter = CreateQualifiersGetter(columns);
				// A cancel here returns before the coordinates load and before the header is
				// written.
				if (exportStatus.IsCanceled()) return;

				exportStatus.SetInitProgress(0.5);

				coordsByAnnotId = GetCoordsByAnnotId(mapId, trackId, sourceSpan);

				exportStatus.SetInitProgress(0.75);
			}

			string definition = string.Format("Organism: {0}; Mapset: {1}; Map: {2}; Track: {3}; Region: {4}..{5}",
				organismName, mapsetName, mapName, trackName, sourceSpan.Left + 1, sourceSpan.Right + 1);

			var header = new GenbankHeader()
			{
				DivisionCode = "PER",
				Definition = definition,
				OrganismName = organismName,
				ChromosomeType = "linear",
				SourceSpan = sourceSpan
			};

			genbankWriter.WriteHeader(header);

			exportStatus.SetInitProgress(1);
		}

		private Func<ExportRow, NumId> CreateAnnotIdGetter(IList<IExportDataColumn> columns)
		{
			int annotIdIndex = columns.IndexOf(AnnotRowExporter.ANNOT_ID_FIELD);
			if (annotIdIndex >= 0)
			{
				// Takes the explicit annotation id column when present.
				return row => (NumId)row.ColumnValues[annotIdIndex];
			}

			// Otherwise column 0 must hold an AnnotExportRowKey. The check runs per row, so a bad
			// key throws only when the first row is written.
			return row =>
			{
				if (!(row.ColumnValues[0] is AnnotExportRowKey key))
				{
					throw new InvalidDataException("The ID column either does not exist or is invalid.");
				}

				return key.AnnotId;
			};
		}

		private Func<ExportRow, List<KeyValuePair<string, string>>> CreateQualifiersGetter(IList<IExportDataColumn> columns)
		{
			// Column indexes and trimmed names are computed once, and the returned function reuses
			// them for every row.
			var qualifierIndexes = columns.IndexesWhere(c => c.Category == ExportDataColumnCategory.QUALIFIER).ToList();
			var qualifierNames = qualifierIndexes.Select(i => TrimQualifierName(columns[i].Name)).ToList();
			int proteinIndex = columns.IndexOf(AnnotRowExporter.PROTEIN_FIELD);

			// Creates tuples of qualifier names and values for the given row
			// ("cleaned" format name, value). If the column is aa.seq, the asterisk is removed.
			return row =>
			{
				// Null values become empty strings and are then dropped with the other empty
				// values, so a qualifier appears only when it has text.
				var values = qualifierIndexes.Select(i => row.ColumnValues[i]?.ToString() ?? string.Empty).ToList();
				var qualifiers = qualifierNames.Zip(values, (k, v) =>
				                               new KeyValuePair<string, string>(k, v)
				                               ).Where(q => !string.IsNullOrEmpty(q.Value)).ToList();

				if (proteinIndex < 0) return qualifiers;

				string value = row.ColumnValues[proteinIndex]?.ToString();

				// "Translation" qualifier must not include the stop '*'
				if (string.IsNullOrEmpty(value)) return qualifiers;
				// For example, "MKV*" becomes "MKV".
				if (value.Last() == '*') value = value.Substring(0, value.Length - 1);

				qualifiers.Add(new KeyValuePair<string, string>("translation", value));

				return qualifiers;
			};
		}

		private MapGridViewItem GetMapItem(NumId mapId)
		{
			var mapItem = TreeStore.GetMapsById(new[] { mapId })?.FirstOrDefault();
			if (mapItem == null)
			{
				throw new InvalidDataException($"Failed to load map for MapId = {mapId}");
			}

			return mapItem;
		}

		private static string TrimQualifierName(string name)
		{
			// Trim name to maximum of 20 characters (spaces are replaced with underlines)
			// https://www.ncbi.nlm.nih.gov/Sitemap/samplerecord.html#QualifiersB
			if (name.Length > 20) name = name.Substring(0, 20);

			return name.Replace(' ', '_');
		}

		private IDictionary<NumId, string> GetNamesByAnnotId(NumId trackId, IntervalStruct sourceSpan)
		{
			// Locus names for the track inside the region; WriteAnnotRow groups genes into loci by
			// these names.
			return AnnotDao.GetLocusNames(trackId, sourceSpan.ToInterval());
		}

		private Dictionary<NumId, GeneCoordsSlim> GetCoordsByAnnotId(NumId mapId, NumId trackId, IntervalStruct sourceSpan)
		{
			// To calculate CDS/UTR spans we rely on low-level track data: first load the track
			// (high-density, in our case) and then extract necessary low-level coords from it
			// and put them into GeneCoords entities.

			var options = new MapItem(mapId, null);
			// High-resolution track data is requested because the exon coordinates come from it.
			var result = PlateStore.LoadPlateData(options, new[] { trackId }, LoadPlateOptions.HighResTracks, LoadPlateOptions.None, null, null);
			if (result?.TrackData == null)
			{
				throw new InvalidDataException($"Failed to load plate data for TrackId = {trackId}");
			}

			if (!result.TrackData.TryGetValue(trackId, out var td))
			{
				throw new InvalidDataException($"Failed to load track data for TrackId = {trackId}");
			}

			var trackData = td as AnnotTrackData;
			if (trackData == null || !trackData.HasHighRes)
			{
				throw new InvalidDataException($"Failed to load high-res track data for TrackId = {trackId}");
			}

			// Decompress is called before the Annots collection is read below.
			trackData.Decompress();

			// For UTR method we get additional ORF info (CDS spans)
			IDictionary<NumId, OrfInfo> orfInfoByGeneNo = null;
			// When the track does not use the CDS method, CDS spans come from a separate ORF
			// lookup for the region.
			if (trackData.IsCdsMethod != true)
			{
				orfInfoByGeneNo = AnnotDao.GetOrfs(mapId, trackId, sourceSpan.ToInterval());
			}

			var result_ = new Dictionary<NumId, GeneCoordsSlim>();
			foreach (var annot in trackData.Annots)
			{
				var exons = annot.Exons.Select(e => e.ToStruct());

				// If neither branch assigns it, a gene keeps the default interval as its CDS.
				var cds = new IntervalStruct();

				if (trackData.IsCdsMethod == true)
				{
					// For CDS method the gene span itself is the CDS
					cds = annot.Span.ToStruct();
				}
				else if (orfInfoByGeneNo != null && orfInfoByGeneNo.TryGetValue(annot.GeneNo, out var orf))
				{
					cds = new IntervalStruct(orf.Start, orf.End);
				}

				// Add throws if two annotations share a GeneNo.
				result_.Add(annot.GeneNo, new GeneCoordsSlim(exons, cds));
			}

			return result_;
		}

		private void WriteAnnotRow(ExportRow row)
		{
			NumId annotId = IdGetterFunc(row);
			var qualifiers = qualifiersGetter(row);

			string name = null;
			namesByAnnotId?.TryGetValue(annotId, out name);

			coordsByAnnotId.TryGetValue(annotId, out var coords);
			if (coords == null)
			{
				// Every annotation row must have coordinates loaded for its id, or the export
				// stops.
				throw new InvalidDataException($"Unable to load exons for annotId = {annotId}");
			}

			geneList.Add(new GeneSlim(coords, qualifiers, name));

			// Write features from accumulated genes

			while (true)
			{
				// 1. Find genes from the same locus

				var genes = FindGenesFromSameLocus(geneList, true);
				// FindGenesFromSameLocus returns null until a gene with a different name follows
				// on the same strand, so loci stay buffered until complete.
				if (genes == null) break;

				// 2. Remove these genes from the list

				geneList.RemoveAll(g => genes.Contains(g));

				// 3. Write the locus to the output

				var locus = new LocusSlim(genes);
				genbankWriter.WriteFeature(locus);
			}
		}

		private void WriteMarkerRow(ExportRow row, IList<IExportDataColumn> columns)
		{
			int startIndex = columns.IndexOf(RowExporter.START_FIELD_INT);
			int endIndex = columns.IndexOf(RowExporter.END_FIELD_INT);

			// Rows are silently skipped when the columns lack a start or end field.
			if (startIndex < 0 || endIndex < 0) return;

			// Converts the 1-based row values to 0-based and clamps them at zero.
			int start = Math.Max((int) row.ColumnValues[startIndex] - 1, 0);
			int end = Math.Max((int) row.ColumnValues[endIndex] - 1, 0);

			// Only features lying wholly outside the region are dropped. With a span of 100..200,
			// a marker at 50..80 is skipped, while 150..250 is kept.
			if (start < sourceSpan.Start && end < sourceSpan.Start) return;
			if (start > sourceSpan.End && end > sourceSpan.End) return;

			// The feature is always labelled "feature", and the primary name becomes its first
			// qualifier.
			genbankWriter.WriteFeature("feature", new[]{new IntervalStruct(start, end)}, sourceSpan);

			int primaryNameIndex = columns.IndexOf(MarkerRowExporter.PRIMARY_NAME_FIELD);

			if (primaryNameIndex >= 0)
			{
				object val = row.ColumnValues[primaryNameIndex];
				if (val != null)
				{
					string displayName = columns[primaryNameIndex].DisplayName ?? columns[primaryNameIndex].Name;
					genbankWriter.WriteQualifier(displayName, val.ToString());
				}
			}

			var standardCols = new List<IExportDataColumn>
			{
				MarkerRowExporter.PRIMARY_NAME_FIELD,
				RowExporter.START_FIELD_INT,
				RowExporter.END_FIELD_INT,
				RowExporter.ID_FIELD,
				MarkerRowExporter.MARKER_ID_FIELD,
				MarkerRowExporter.MARKER_MAPPING_ID_FIELD
			};

			for (int i = 0; i < columns.Count; ++i)
			{
				var column = columns[i];
				// Columns already used for position, identity or the primary name are not repeated
				// as qualifiers.
				if (standardCols.IndexOf(column) >= 0) continue;

				string displayName = column.DisplayName ?? column.Name;
				object val = row.ColumnValues[i];
				if (val != null && displayName != null)
				{
					genbankWriter.WriteQualifier(displayName, val.ToString());
				}
			}
		}

		private void WriteRow(ExportRow row, IList<IExportDataColumn> columns)
		{
			if (exportTrackType == ExportTrackType.ANNOT)
			{
				WriteAnnotRow(row);
			}
			else if (exportTrackType == ExportTrackType.MARKER)
			{
				WriteMarkerRow(row, columns);
			}
		}

		private static List<GeneSlim> FindGenesFromSameLocus(List<GeneSlim> geneList, bool isListOpen)
		{
			// Groups genes starting from the oldest buffered gene, collecting later genes with the
			// same strand and the same non-null name. Genes on the other strand are skipped and do
			// not end the group. A null-named first gene forms a locus on its own as soon as any
			// later gene on the same strand arrives.
			var first = geneList.FirstOrDefault();
			if (first == null) return null;

			bool isClosed = false;
			var genes = new List<GeneSlim> { first };

			for (int i = 1; i < geneList.Count; ++i)
			{
				var gene = geneList[i];

				if (gene.Coords.Span.IsDirect != first.Coords.Span.IsDirect) continue;
				if (gene.Name != first.Name || gene.Name == null)
				{
					// The gene belongs to another locus (annot name does not match)
					isClosed = true;
					break;
				}

				genes.Add(gene);
			}

			// We require that the locus is complete: we should find at least once object
			// after our list, i.e. isClosed must be true. However, once we have finished our export
			// procedure we call this method again and set isListOpen to false. In that case we do accept
			// the partial aggregation done above.

			if (isListOpen && !isClosed) return null;

			return genes;
		}

		private void WriteSequence()
		{
			// write remaining features

			while (true)
			{
				// 1. Find genes from the same locus

				var genes = FindGenesFromSameLocus(geneList, false);
				if (genes == null) break;

				// 2. Remove these genes from the list

				geneList.RemoveAll(g => genes.Contains(g));

				// 3. Write the locus to the output

				var locus = new LocusSlim(genes);
				genbankWriter.WriteFeature(locus);
			}

			const int fragmentLength = 1200000;
			// Streams the sequence in blocks of at most 1,200,000 bases. For Left 0, Right
			// 2,999,999 and a Length of 3,000,000, the blocks are 0..1,199,999,
			// 1,200,000..2,399,999 and 2,400,000..2,999,999.
			for (int offset = 0; offset < sourceSpan.Length; offset += fragmentLength)
			{
				if (exportStatus.IsCanceled()) return;

				exportStatus.SetSequenceProgress(offset, sourceSpan.Length);

				int start = sourceSpan.Left + offset;
				int end = Math.Min(start + fragmentLength - 1, sourceSpan.Right);

				var result = SequenceStore.GetSequenceFragment(genomeDnaId, new Interval(start, end));
				if (result.Exception != null)
				{
					// A fragment load failure is rethrown as is, leaving the record without an
					// end.
					throw result.Exception;
				}

				genbankWriter.WriteSequence(result.Sequence);
			}

			exportStatus.SetDone();

			// Ends the record after the last sequence fragment.
			genbankWriter.WriteEnd();
		}
	}
}
