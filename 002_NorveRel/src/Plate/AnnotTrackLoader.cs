/*
 * Loads annotation (gene) track data for a map item. When the database supports loading by track
 * id, gene coordinates are built from that track's fragment rows; otherwise they come from
 * chromosome annotations filtered by method and map. Meanwhile a background task on its own
 * connection reads each annotation's start, end, optional CDS bounds and optional JSON colour and
 * name, keyed by annotation id. LoadHighRes waits for that task, copies CDS span, colour and name
 * onto each gene, and marks the result wrong if any gene has no entry or a different span.
 * LoadOrfs decides whether CDS columns are requested and read, and a non-null DataStore caches the
 * annotation method list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Threading.Tasks;
using EvvoLia.Annotation;
using Qualara.Cache;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.Db.Query;
using NorveRel.CommonModels;

namespace NorveRel.Plate {
	public class AnnotTrackLoader : ITrackLoader {
		public IDataStore DataStore { get; set; }
		public CrsDbDao ParentDao { get; set; }

		public bool LoadOrfs { get; set; }

		public void Validate(IMapItem mapItem, TrackInfo trackInfo) {
			if (!mapItem.GenomeDnaId.IsValid) {
				throw new ArgumentException("mapItem.GenomeDnaId is invalid", nameof(mapItem));
			}
			if (string.IsNullOrEmpty(trackInfo.Method)) {
				throw new ArgumentException("trackInfo.Method is null or empty", nameof(trackInfo));
			}
		}

		public ITrackData LoadHighRes(Qualara.Db.IQualaraDbConnection conn, IQualaraDbFactory connFactory, IMapItem mapItem, TrackInfo trackInfo, Interval nucRange = null) {
			IList<GeneCoords> genCoordsList = null;
			// Checked once and passed to the background query, so the SELECT list and
			// ReadAnnotInterval agree on whether a JSON column is read.
			bool loadJson = AnnotDb.JsonColumnExist(conn.Db);

			IDictionary<NumId, AnnotInfo> dictInfos = null;
			bool canLoadByTrackId = AnnotDb.CanLoadByTrackId(conn.Db);
			Task<IDictionary<NumId, AnnotInfo>> loadAnnotsStartEndTask = null;
			if (trackInfo.TrackId.HasValue && canLoadByTrackId) {
				var trackId = trackInfo.TrackId.Value;
				// The task opens its own connection from ParentDao instead of using conn, so this
				// query can run while the fragment query below uses conn.
				loadAnnotsStartEndTask = Task.Factory.StartNew(() => { using (var nonTrackSpecificConnection = ParentDao.OpenConnection(true)) return RetrieveAnnotsStartEnd(trackId, nonTrackSpecificConnection, loadJson); });

				var exonGroups = new MultiDictionary<NumId, Interval>();
				// Stored positions are shifted down by one, so a fragment stored as 1..100 becomes
				// the interval 0..99.
				var qb = new SimpleQueryBuilder(@"SELECT gaf.start_pos - 1 st, gaf.end_pos - 1 en, gaf.annot_id annot_id
FROM gdna_annot ga 
JOIN gdna_annot_frag gaf ON GAF.ANNOT_ID = GA.ANNOT_Id");
				qb.AddWhere("track_id = :trackId", "trackId", trackId);
				if (nucRange != null && nucRange.IsValid) {
					// An annotation matches if either of its ends lies in the range or the range
					// start lies inside it. The range is shifted up by one to stored positions, so
					// nucRange 0..99 binds 1..100.
					qb.AddWhere("(ga.annot_start between :startPos and :endPos or ga.annot_end between :startPos and :endPos or :startPos between ga.annot_start and ga.annot_end)");
					qb.BindVars["startPos"] = nucRange.Left + 1;
					qb.BindVars["endPos"] = nucRange.Right + 1;
				}
				using (var result = conn.Db.SelectB(qb.BuildSql(), qb.BuildBindVars())) {
					while (result.NextRow()) {
						// Fragments are grouped by annotation id (column 2), so CollectExonGroups
						// receives all intervals of one annotation together.
						exonGroups.Add(result.GetNumId(2), new Interval(result.GetInt32(0), result.GetInt32(1)));
					}
				}

				if (exonGroups.Count > 0) {
					genCoordsList = AnnotDb.CollectExonGroups(exonGroups);
				}
			}
			// Fallback when track-id loading is unavailable or found no fragments. The task
			// reference is replaced by a method and map query, and only that newer task's result
			// is used.
			if (genCoordsList == null || genCoordsList.Count == 0) {
				loadAnnotsStartEndTask = Task.Factory.StartNew(() => { using (var nonTrackSpecificConnection = ParentDao.OpenConnection(true)) return RetrieveAnnotsStartEnd(mapItem.MapId, trackInfo.Method, nonTrackSpecificConnection, loadJson); });
				genCoordsList = AnnotDb.GetChromosomeAnnots(conn.Db, trackInfo.Method, NumId.INVALID_ID, mapItem.MapId, NumId.INVALID_ID, nucRange);
			}
			// Blocks until the background read ends; a failure in it surfaces here through Result
			// as an AggregateException.
			dictInfos = loadAnnotsStartEndTask?.Result;

			// Once any gene is missing from dictInfos or disagrees on span, the flag stays true;
			// missing genes keep their colour and name unchanged.
			bool isWrong = false;
			foreach (var gene in genCoordsList) {
				AnnotInfo info;
				if (!dictInfos.TryGetValue(gene.GeneNo, out info)) {
					isWrong = true;
					continue;
				}

				// Left and Right are the min and max of start and end, so a reversed annotation
				// still matches a span with Left below Right.
				if (gene.Span.Left != info.Left || gene.Span.Right != info.Right) {
					isWrong = true;
				}
				// -1 marks absent CDS bounds, which ReadAnnotInterval leaves when LoadOrfs is off
				// or either column is null.
				if (info.CdsStart != -1 && info.CdsEnd != -1)
					gene.CdsSpan = new Interval(info.CdsStart, info.CdsEnd);
				gene.Color = info.Color;
				gene.Span.Name = info.Name;
			}

			var atd = new AnnotTrackData {
				CacheCategory = trackInfo.ToCacheCategory(),
				Annots = genCoordsList,
				NucRange = nucRange,
				IsWrong = isWrong,
				IncludesOrfs = LoadOrfs
			};
			// Only computed when AnnotTrackData does not already provide a value.
			if (!atd.IsCdsMethod.HasValue) {
				atd.IsCdsMethod = IsCdsMethod(conn.Db, trackInfo.Method);
			}
			return atd;
		}

		/// <summary>
		/// Without a DataStore the database is asked on every call. With one, the method list is
		/// loaded once under the key "AnnotMethod" and reused. Returns null for an unknown method
		/// and otherwise the inverse of IsCdna.
		/// </summary>
		private bool? IsCdsMethod(QualaraDb db, string methodName) {
			if (DataStore == null) {
				return AnnotDb.IsCdsMethod(db, methodName);
			} else {
				IList<AnnotMethod> methods;
				if (!DataStore.TryGetValue(nameof(AnnotMethod), out methods)) {
					methods = AnnotDb.LoadAnnotMethods(db);
					DataStore.Set(nameof(AnnotMethod), methods);
				}
				var method = methods?.FirstOrDefault(m => Equals(m.Method, methodName));
				return method != null ? !method.IsCdna : null;
			}
		}

		/// <summary>
		/// Equality and hash use only AnnotId, so two keys with the same id but different intervals
		/// count as the same key in sets and dictionaries.
		/// </summary>
		public struct AnnotKeyData {
			public readonly NumId AnnotId;
			public readonly Interval Interval;
			public AnnotKeyData(NumId annotId, Interval interval) {
				AnnotId = annotId;
				Interval = interval;
			}

			public override bool Equals(object obj) {
				return obj is AnnotKeyData && Equals((AnnotKeyData)obj);
			}

			public bool Equals(AnnotKeyData other) {
				return AnnotId.Equals(other.AnnotId);
			}

			public override int GetHashCode() {
				return AnnotId.GetHashCode();
			}
		}

		/// <summary>
		/// Positions are zero-based and Start may exceed End; Left and Right give the ordered
		/// bounds.
		/// </summary>
		private struct AnnotInfo {
			public readonly int Start;
			public readonly int End;
			public readonly int CdsStart;
			public readonly int CdsEnd;
			public readonly string Name;
			public readonly Color Color;

			public int Left => Math.Min(Start, End);
			public int Right => Math.Max(Start, End);

			public AnnotInfo(int start, int end, int cdsStart, int cdsEnd, Color color, string name) {
				Start = start;
				End = end;
				CdsStart = cdsStart;
				CdsEnd = cdsEnd;
				Color = color;
				Name = name;
			}
		}

		/// <summary>
		/// Builds the optional column list for placeholder {0}; with both flags set it inserts ",
		/// cds_start, cds_end , JSON". Trim removes the surrounding newlines of the verbatim SQL.
		/// </summary>
		private string FormatOrfClause(string format, bool loadJson) {
			string orfClause = "";
			if (LoadOrfs)
				orfClause += ", cds_start, cds_end ";
			if (loadJson)
				orfClause += ", JSON";
			return string.Format(format, orfClause).Trim();
		}
		private IDictionary<NumId, AnnotInfo> RetrieveAnnotsStartEnd(NumId trackId, IQualaraDbConnection conn, bool loadJson) {
			string query = FormatOrfClause(@"
select annot_id, annot_start, annot_end {0}
from gdna_annot
where track_id = :trackId", loadJson);
			var annots = new Dictionary<NumId, AnnotInfo>();

			using (var result = conn.Db.SelectB(query, "trackId", trackId)) {
				while (result.MoveNext()) {
					var pair = ReadAnnotInterval(result, loadJson);
					// Dictionary.Add throws if the query returns the same annot_id twice.
					annots.Add(pair.Key, pair.Value);
				}
			}
			return annots;
		}
		private IDictionary<NumId, AnnotInfo> RetrieveAnnotsStartEnd(NumId mapId, string method, IQualaraDbConnection conn, bool loadJson) {
			string query = FormatOrfClause(@"
select annot_id, annot_start, annot_end {0}
FROM   gdna_annot ga
JOIN mk_map mm ON MM.GENOME_DNA_ID = GA.genome_dna_id
WHERE   method = :method
AND MM.MAP_ID = :mapId", loadJson);
			var annots = new Dictionary<NumId, AnnotInfo>();

			using (var result = conn.Db.SelectB(query, "method", method, "mapId", mapId)) {
				while (result.MoveNext()) {
					var pair = ReadAnnotInterval(result, loadJson);
					annots.Add(pair.Key, pair.Value);
				}
			}
			return annots;
		}

		private KeyValuePair<NumId, AnnotInfo> ReadAnnotInterval(QualaraResultSet resultSet, bool loadJson) {
			// Converts stored positions to zero-based, matching the fragment intervals.
			var start = resultSet.GetInt32("annot_start") - 1;
			var end = resultSet.GetInt32("annot_end") - 1;
			var orfStart = -1;
			var orfEnd = -1;
			Color color = Color.Empty;
			string name = null;

			// CDS bounds are kept only when both columns are non-null; otherwise both stay -1.
			if (LoadOrfs) {
				var cdsStart = resultSet.GetInt32Nullable("cds_start");
				if (cdsStart.HasValue) {
					var cdsEnd = resultSet.GetInt32Nullable("cds_end");
					if (cdsEnd.HasValue) {
						orfStart = cdsStart.Value - 1;
						orfEnd = cdsEnd.Value - 1;
					}
				}
			}

			if (loadJson) {
				var misc = AnnotDb.AnnotMiscData.FromJsonString(resultSet.GetString("JSON"));
				if (misc != null) {
					// A stored colour of 0 means no colour and maps to Color.Empty rather than
					// transparent black.
					color = misc.Color != 0 ? Color.FromArgb(misc.Color) : Color.Empty;
					name = misc.Name;
				}
			}

			return new KeyValuePair<NumId, AnnotInfo>(resultSet.GetNumId("annot_id"), new AnnotInfo(start, end, orfStart, orfEnd, color, name));
		}
	}
}
