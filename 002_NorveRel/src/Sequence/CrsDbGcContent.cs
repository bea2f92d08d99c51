/*
 * Reads and writes serialized GC-content histograms in a blob column on the genome DNA table or
 * view, and keeps a mapset's total N-count as a mapset qualifier string. Every histogram path
 * first resolves the table name through GetGcTableName, which caches its schema check in a static
 * field, and then checks that the histogram column exists; storing creates the column when it is
 * missing. Loads decode through ReadWholeStreamAndCreateGcHistogram, which falls back to the V0
 * reader when the current decoder rejects a blob. LoadGcHistogramsForMapSet can read just each
 * blob's header and then re-query full blobs for genome DNA ids whose header lacks an exact total
 * N-count.
 */
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace NorveRel.Sequence
{
	/// <summary>
	/// Methods for saving/loading GC contents histograms, stored either in the
	/// 'GENOME_DNA' table or in the 'GENOME_DNA_VW' view, depending on the schema.
	/// </summary>
	public static class CrsDbGcContent
	{
		#region "Constants"

		public const string DB_GENOMEDNAVW_TABLE = "GENOME_DNA_VW";
		public const string DB_GENOMEDNA_TABLE  =  "GENOME_DNA";

		public const string DB_GC_HISTOGRAM_COLUMN = "DNA_GC_HISTOGRAM";

		public const string MAPSET_NCOUNT_QUALIFIER = "N_COUNT";

		/// <summary>
		/// Number of leading blob bytes fetched when only headers are requested; it is also the
		/// size of the buffer reused for every row in LoadGcHistogramsForMapSet.
		/// </summary>
		private const int HISTOGRAM_HEADER_LENGTH = 32;

		#endregion

		#region "Fields"

		/// <summary>
		/// Null until GetGcTableName first runs; after that, the answer from the first database
		/// checked is reused for every later call in the process, whatever db is passed.
		/// </summary>
		private static bool? isNorritorSchema = null;
		#endregion

		/// <summary>
		/// Load GC Histogram for a map set
		/// </summary>
		/// <param name="db">Database backend.</param>
		/// <param name="genomeDnaId">Genome DNA ID.</param>
		public static GcHistogram LoadGcHistogram(QualaraDb db, NumId genomeDnaId)
		{
			// Returns null both when the column is missing and when no row matches genomeDnaId.
			if (!GcContentColumnExist(db)) {
				return null;
			}
			using (
				QualaraResultSet rs = db.SelectB(new CommandOptions { InitialLobFetchSize = -1 },
					"select DNA_GC_HISTOGRAM\r\n" +
					"from " + GetGcTableName(db) + "\r\n" +
					"where genome_dna_id=:genomeDnaId",
					"genomeDnaId", genomeDnaId
				)
			) {
				// Only the first matching row is read, and it is decoded in strict mode, so some
				// undecodable blobs throw here instead of yielding null.
				if (rs.NextRow())
					return ReadWholeStreamAndCreateGcHistogram(rs.GetBlob(0), false);
			}
			return null;
		}

		/// <summary>
		/// Save GC Histogram for a map
		/// </summary>
		/// <param name="db">Database backend.</param>
		/// <param name="genomeDnaId">Genome DNA ID.</param>
		/// <param name="gcHistogram">GC Histogram.</param>
		public static void StoreGcHistogram(QualaraDb db, NumId genomeDnaId, GcHistogram gcHistogram)
		{
			// Tries to add the column when it is missing; if that DDL fails, the histogram is not
			// stored and no error is raised.
			if (!GcContentColumnExist(db) && !CreateGcContentColumn(db)) {
				return;
			}
			byte[] histogram;
			// A serialization failure is swallowed and nothing is written.
			try {
				using (MemoryStream ms = new MemoryStream()) {
					gcHistogram.SaveToStream(ms);
					ms.Flush();
					histogram = ms.ToArray();
				}
			} catch (Exception) {
				return;
			}

			// A plain UPDATE: if no row has this genome_dna_id, nothing is written, and database
			// errors from this call reach the caller.
			db.DmlB("\r\n" +
				"update " + GetGcTableName(db) + "\r\n" +
				"set DNA_GC_HISTOGRAM=:GCContentHistogram\r\n" +
				"where genome_dna_id=:genomeDnaId",
				"GCContentHistogram", histogram,
				"genomeDnaId", genomeDnaId
			);
		}

		/// <summary>Cache table name (view or table)</summary>
		public static string GetGcTableName(QualaraDb db)
		{
			// If the GDNA table exists, GENOME_DNA is used; otherwise the GENOME_DNA_VW view is
			// used.
			if (!isNorritorSchema.HasValue) {
				isNorritorSchema = QualaraDbHelper.TablesExist( db, "GDNA");
			}
			return (isNorritorSchema.Value) ? DB_GENOMEDNA_TABLE : DB_GENOMEDNAVW_TABLE;
		}

		/// <summary>
		/// The column is checked on every call, unlike the cached table name, so a column created
		/// later is seen.
		/// </summary>
		public static bool GcContentColumnExist(QualaraDb db)
		{
			return QualaraDbHelper.ColumnsExist(db, GetGcTableName(db), DB_GC_HISTOGRAM_COLUMN);
		}

		/// <summary>Create the column </summary>
		/// <param name="db">Database backend.</param>
		public static bool CreateGcContentColumn(QualaraDb db)
		{
			var tableName = GetGcTableName(db);
			var dmlCommands = new List<string>();
			// Only Oracle and MySQL get DDL; for any other provider the list stays empty, nothing
			// runs, and the method still returns true.
			switch (db.DbProvider) {
				case QualaraDbProvider.Oracle:
					dmlCommands.Add("ALTER TABLE " + tableName + " ADD " + DB_GC_HISTOGRAM_COLUMN + " BLOB NULL");
					dmlCommands.Add("COMMENT on column " + tableName + "." + DB_GC_HISTOGRAM_COLUMN +
							" is 'Histogram for GC-Content'");
					break;
				case QualaraDbProvider.MySQL:
					dmlCommands.Add("ALTER TABLE " + tableName +
						" ADD COLUMN " + DB_GC_HISTOGRAM_COLUMN + " LONGBLOB NULL DEFAULT NULL COMMENT 'Histogram for GC-Content'");
					break;
			}
			// The first failing statement ends the loop with false; on Oracle, a failed COMMENT
			// leaves the column already added.
			try {
				foreach (var dmlCommand in dmlCommands)
					db.DmlB(dmlCommand);
			} catch (Exception) {
				return false;
			}
			db.CommandTextCache.FlushAll();
			return true;
		}

		/// <summary>
		/// Returns true if the MAPSET_QUALIFIER table exists.
		/// </summary>
		/// <returns></returns>
		public static bool CanSaveMapSetTotalNCount(QualaraDb db)
		{
			return MapDb.MapSetQualifierTableExists(db);
		}

		/// <summary>
		/// Saves total N-count by setting a mapset qualifier value
		/// </summary>
		/// <returns>true if succeeded</returns>
		public static bool SaveMapSetTotalNCount(QualaraDb db, NumId mapSetId, long totalNCount)
		{
			// The count is stored as its decimal string, the form LoadMapSetTotalNCount parses
			// back.
			return MapDb.SaveMapSetQualifier(db, mapSetId, MAPSET_NCOUNT_QUALIFIER, totalNCount.ToString());
		}

		/// <summary>
		/// Loads mapset's total N-count form a mapset qualifier value.
		/// </summary>
		public static bool LoadMapSetTotalNCount(QualaraDb db, NumId mapSetId, out long nCount)
		{
			// Succeeds only for a non-empty value that parses as a 64-bit integer: "12345" gives
			// 12345 and true, while "12a" or a missing qualifier gives 0 and false.
			string strNCount = MapDb.LoadMapSetQualifier(db, mapSetId, MAPSET_NCOUNT_QUALIFIER);
			if (!String.IsNullOrEmpty(strNCount) && Int64.TryParse(strNCount, out nCount))
				return true;
			nCount = 0;
			return false;
		}

		/// <summary>
		/// Returns one entry per map, keyed by map_id, or null when the histogram column is
		/// missing; a map whose blob is null gets an entry with a null Histogram. With
		/// loadHeadersOnly, each row yields only its first HISTOGRAM_HEADER_LENGTH bytes, and rows
		/// whose header lacks an exact total N-count are set aside for a full reload.
		/// </summary>
		public static ICollection<NorveRel.CommonModels.GcHistogramWithIds> LoadGcHistogramsForMapSet(
			QualaraDb db, NumId mapSetId, bool loadHeadersOnly
		)
		{
			if (!GcContentColumnExist(db)) {
				return null;
			}
			var dummyHistogramBuffer = new byte[HISTOGRAM_HEADER_LENGTH];
			var commandOpts = new CommandOptions { InitialLobFetchSize = loadHeadersOnly ? HISTOGRAM_HEADER_LENGTH : -1 };
			var genomeDnaIdWithUnknownTotalNCount = new HashSet<NumId>();
			var result = new Dictionary<NumId, NorveRel.CommonModels.GcHistogramWithIds>(); // by mapId
			using (var rs = db.SelectB(commandOpts,
				"select mm.map_id, t.genome_dna_id, t.DNA_GC_HISTOGRAM\r\n" +
				"from " + GetGcTableName(db) + " t join mk_map mm on t.genome_dna_id=mm.genome_dna_id\r\n" +
				"where mm.map_set_id=:mapSetId",
				"mapSetId", mapSetId
			)) {
				while (rs.NextRow()) {
					var mapId = rs.GetNumId("map_id");
					var genomeDnaId = rs.GetNumId("genome_dna_id");
					GcHistogram histogram = null;
					if (!rs.IsDBNull(DB_GC_HISTOGRAM_COLUMN)) {
						if (loadHeadersOnly) {
							// The shared buffer is parsed at once, so it is safe for the next row
							// to overwrite it.
							rs.GetBytes(DB_GC_HISTOGRAM_COLUMN, 0, dummyHistogramBuffer, 0, HISTOGRAM_HEADER_LENGTH);
							using (var ms = new MemoryStream(dummyHistogramBuffer)) {
								histogram = GcHistogram.CreateHeaderOnlyFromStream(ms, true);
							}
							// These rows are not added yet; their genome DNA ids are reloaded in
							// full below.
							if (!histogram.HasExactTotalNCount) {
								genomeDnaIdWithUnknownTotalNCount.Add(genomeDnaId);
								continue;
							}
						} else {
							// Full loads are lenient, so an undecodable blob gives a null
							// Histogram instead of throwing.
							histogram = ReadWholeStreamAndCreateGcHistogram(rs.GetBlob(DB_GC_HISTOGRAM_COLUMN), true);
						}
					}
					result[mapId] = new NorveRel.CommonModels.GcHistogramWithIds {
						GenomeDnaId = genomeDnaId, MapId = mapId, Histogram = histogram
					};
				}
			}

			// QueryUtils.SplitInClause splits the ids into chunks, with one query per chunk. The
			// query filters only on genome_dna_id, so every map joined to these ids is added to
			// result or overwrites its entry there, keyed by map_id.
			if (genomeDnaIdWithUnknownTotalNCount.Count > 0) {
				foreach (var ids in QueryUtils.SplitInClause(genomeDnaIdWithUnknownTotalNCount)) {
					using (
						var rs = db.SelectB( new CommandOptions { InitialLobFetchSize = -1 },
							"select mm.map_id, t.genome_dna_id, t.DNA_GC_HISTOGRAM\r\n" +
							"from " + GetGcTableName(db) + " t join mk_map mm on t.genome_dna_id=mm.genome_dna_id\r\n" +
							"where t.genome_dna_id in (:ids<list(numid)>)",
							"ids", QualaraUtil.CastList<NumId>(ids)
						)
					) {
						while (rs.NextRow()) {
							var mapId = rs.GetNumId("map_id");
							var genomeDnaId = rs.GetNumId("genome_dna_id");
							var histogram = ReadWholeStreamAndCreateGcHistogram(rs.GetBlob(DB_GC_HISTOGRAM_COLUMN), true);
							result[mapId] = new NorveRel.CommonModels.GcHistogramWithIds {
								GenomeDnaId = genomeDnaId, MapId = mapId, Histogram = histogram
							};
						}
					}
				}
			}

			return result.Values;
		}

		/// <summary>
		/// On fallback the stream is read again from position 0, so a non-seekable stream is first
		/// copied into memory; the copy is disposed in finally, and the caller's stream is never
		/// disposed here. With lenient false, a wrong-version error whose version is at most 0x0a
		/// is rethrown, and a V0 result that fails the length check throws. With lenient true, the
		/// first case falls through to the V0 reader and the second returns null.
		/// </summary>
		private static GcHistogram ReadWholeStreamAndCreateGcHistogram(Stream stream, bool lenient)
		{
			Stream msCopy = null;
			try {
				if (!stream.CanSeek) {
					// since we might read histogram twice, seek is critical parameter,
					// on non-seekable streams we make a copy
					msCopy = new MemoryStream();
					stream.CopyTo(msCopy);
					msCopy.Position = 0;
					stream = msCopy;
				}
				try {
					return GcHistogram.CreateFromStream(stream, false);
				} catch (EncoderDecoderFormatException e) {
					// we don't want to throw an exception when stream has outdated version
					// instead return null in this case and proceed normally
					var ew = e as EncoderDecoderWrongVersionException;
					if (ew != null) {
						var version = ew.Version;
						if (!lenient && version <= 0x0a) // 0A is obsolete
							throw;
					}
					var histogram = new GcHistogram();
					stream.Position = 0;
					GcHistogram.ReadFromStreamV0(stream, histogram, 0);
					// Limits the V0 result so that the bin count is at most 1,000,000,000 divided
					// by Step; with Step 1000, up to 1,000,000 bins pass and 1,000,001 is
					// rejected.
					if (histogram.Histogram.Length > 1000000000 / histogram.Step) {
						if (lenient)
							return null;
						throw new Exception(
							string.Format(
								"Cannot decode GC content, stream is in wrong format" +
								" (histogram length read from stream: {0}, step={1})",
								histogram.Histogram.Length, histogram.Step
							)
						);
					}
					return histogram;
				}
			} finally {
				if (msCopy != null)
					msCopy.Dispose();
			}
		}
	}
}
