/*
 * Stores data read from VCF files in the database and keeps the schema that this data needs.
 * Loading walks the chromosomes of a VcfTiler. InsertOrSelectVcfRecord produces the vcf id.
 * InsertSnps writes one head row per tile and bulk-inserts the SNP blocks of each sample.
 * InsertCoverageTiles bulk-inserts coverage, and InsertSampleInfos sums the statistics of each
 * tile into VCF_SAMPLE_INFO. InsertSampleInfos does nothing until InsertSnps has set the ploid
 * number on the tiler. The select, update and delete helpers split long id lists with
 * QueryUtils.SplitInClause, and they change their SQL depending on whether VCF_LINE_HEAD.POS_END
 * exists, which UpdateSchema adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Db;
using Qualara.IO.TinyJson;
using Qualara.Exceptions;
using NorveRel.Snp;
using Dao.Ngs;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Threading;
using System.Runtime.Serialization;

namespace NorveRel.Ngs {
	public static class VariantDB {

		/// <summary>
		/// Per-sample distances, stored as JSON text in VCF_SAMPLE_INFO.DISTANCES.
		/// InsertSampleInfos fills them from non-reference counts.
		/// </summary>
		public struct DistancesData {
			[DataMember(Name = "ByDosage")]
			public float ByDosage;

			[DataMember(Name = "ByAlleles")]
			public float ByAlleles;

			/// <summary>
			/// Null or empty text returns a default value with both distances at zero, without
			/// calling the parser.
			/// </summary>
			public static DistancesData FromJsonString(string json) {
				if (string.IsNullOrEmpty(json))
					return new DistancesData();

				return JSONParser.FromJson<DistancesData>(json);
			}

			public string ToJsonString() {
				return JSONWriter.ToJson(this);
			}
		}

		/// <summary>
		/// Used as the column comment for POS_END by both the Oracle DDL and the MySQL DDL in
		/// CreateHeadPosEndColumn.
		/// </summary>
		private const string POS_END_COLUMN_DESCRIPTION = "End position which this head covers (included, 1 based)";

		/// <summary>
		/// Table with sample infos. Should be generic, without db vendor in the name.
		/// </summary>
		public const string DB_VCF_SAMPLE_INFO = "VCF_SAMPLE_INFO";
		/// <summary>
		/// These texts are placed inside single-quoted SQL literals in CreateSampleInfoTable, so
		/// none of them may contain a single quote.
		/// </summary>
		private const string DB_VCF_SAMPLE_INFO_COL_SAMPLEID_COMMENT = "Sample (dna library) id, foreign key from DNA_LIBRARY";
		private const string DB_VCF_SAMPLE_INFO_COL_MAPID_COMMENT = "Map id, foreign key from MK_MAP";
		private const string DB_VCF_SAMPLE_INFO_COL_SNPCOUNT_COMMENT = "Snp count in for this sample on this map";
		private const string DB_VCF_SAMPLE_INFO_COL_DISTANCES_COMMENT = "Distances (multiple values possible) calculated for a sample on a given map, saved in plain json format";
		private const string DB_VCF_SAMPLE_INFO_TABLE_COMMENT = "Table stores data for sample (dna library) on specific map";

		/// <summary>
		/// Each step first checks whether its column or table already exists, so calling this again
		/// makes no further changes.
		/// </summary>
		public static void UpdateSchema(QualaraDb db) {
			CreateHeadPosEndColumn(db);
			CreateSampleInfoTable(db);
		}

		/// <summary>
		/// Checks the same two changes that UpdateSchema makes. It is true only when both are
		/// present.
		/// </summary>
		public static bool IsSchemaUpToDate(QualaraDb db) {
			return HeadPosEndColumnExist(db)
				&& QualaraDbHelper.TablesExist(db, DB_VCF_SAMPLE_INFO);
		}

		/// <summary>
		/// The id is written to vi.VcfId and also returned. Any failure is rethrown as a
		/// QualaraException that carries only the text of the original message.
		/// </summary>
		public static NumId InsertOrSelectVcfRecord(QualaraDb db, VcfFileInfo vi) {
			try {
				vi.VcfId = db.InsertOrSelectScalarB<NumId>(@"INSERT INTO VCF_RECORD(RUN_ID,MAP_SET_ID,FILE_TIME,FULL_PATH,VERSION) 
                                               VALUES (:runId,:mapSetId,:fileTime,:fullPath,:version) returning vcf_id into :vcfId<numid,out>", "FULL_PATH",
					   new object[] {
										"runId", vi.RunId,
										"mapSetId", vi.MapSetId,
										"fileTime", vi.DateCreated,
										"fullPath",  vi.FullPath,
										"version", vi.Version
					   }
				);

				return vi.VcfId.Value;
			} catch (Exception e) {
				throw new QualaraException("Problem inserting VCF_RECORD." + e.FullMessage());
			}
		}

		/// <summary>
		/// Handles one chromosome at a time, in tiler.ChromOrderNos order. The chromosome name must
		/// map to a GENOME_DNA_ID, otherwise the method throws. For each tile it stores a head,
		/// then reads the SNP blocks of all samples and queues them for bulk insert. Rows are
		/// flushed and committed after each chromosome, so the chromosomes finished before a
		/// failure stay committed.
		/// </summary>
		public static void InsertSnps(QualaraDb db, VcfTiler tiler, NumId vcfId, IDictionary<string, NumId> samples,
			IDictionary<string, NumId> fileMapNameGenomeDnaIdMapping, CancellationToken token, Action<string> progress = null) {

			if (progress != null)
				progress("    Inserting sample blocks...");

			// Counts sample blocks across all chromosomes. Progress is reported every 1000 blocks.
			int rowCount = 0;
			var insertSqlOper = new SNP4BulkInsertSqlOperation(db);
			foreach (var kv in tiler.ChromOrderNos) {
				var chromName = kv.Key;
				var chromOrderNo = kv.Value;

				if (!fileMapNameGenomeDnaIdMapping.ContainsKey(chromName.ToString()))
					throw new QualaraException($"Cannot derive GENOME_DNA_ID from chromosome name {chromName}");

				var genomeDnaId = fileMapNameGenomeDnaIdMapping[chromName.ToString()];

				if (!tiler.AllSampleTileNos.ContainsKey(chromOrderNo))
					throw new QualaraProgrammerException($"Cannot get list of tiles for chromosome {chromName}");

				foreach (var tileN in tiler.AllSampleTileNos[chromOrderNo]) {
					// The tile start is 0-based. With a tile size of S, tile 2 starts at 2S and
					// its head ends at 3S-1, inclusive. InsertOrSelectVcfLineHead then stores both
					// values plus 1.
					var pos = tileN * VcfTiler.TILE_SNP_SIZE;
					var headBlock = tiler.ReadHeadBlockToMemory(chromOrderNo, tileN, false);

					var headV0 = VcfTilerCodec.DecodeHead(TileFileManager.DecompressBytes(headBlock));
					// The ploid number is found once, from the first sample's SNP block of the
					// first tile processed, and is kept on the tiler. Later tiles and
					// InsertSampleInfos depend on it, so a value that is still zero after the
					// lookup stops the load.
					if (tiler.PloidNumber == 0) {
						tiler.PloidNumber = tiler.GetPloidNumberFromSnpTileBlock(chromName, (ByteString) samples.First().Key, tileN);
						if (tiler.PloidNumber == 0)
							throw new QualaraException("Ploid number is not defined yet");
					}

					// The V0 head is converted to the new format for storage, and headBlock now
					// holds the new encoding. headV0 and the sampled indices, which are computed
					// once per tile, are still used when reading each sample's block.
					var headNew = VcfTileCodecNew.VcfTileHead.CreateFromV0TileHead(pos, (byte) tiler.PloidNumber, headV0);
					headBlock = headNew.EncodeToBytes();
					var headNewSampledIndices = headV0.GetSampledPosIndex().ToArray();

					var headId = InsertOrSelectVcfLineHead(db, vcfId, pos, (pos + VcfTiler.TILE_SNP_SIZE - 1), headBlock, genomeDnaId).Value;

					//do not open connection per sample uint when updating SNP blocks
					var blockPerSample = new ConcurrentDictionary<NumId, SnpTileBlock>();
					// Blocks are read in parallel, and all database work waits for the sequential
					// loop below. A null block means no row is written for that sample. On
					// cancellation the workers only stop reading, and the checks that follow
					// throw.
					Parallel.ForEach(samples, sample => {
						if (token.IsCancellationRequested)
							return;

						var snpBlock = tiler.ReadSnpBlockToMemory(chromName, new ByteString(sample.Key), tileN, headV0, headNew, headNewSampledIndices);
						if (snpBlock != null)
							blockPerSample.TryAdd(sample.Value, snpBlock);
					});

					// Rows are queued in dictionary enumeration order, not in the order of the
					// samples. The key of each entry is the sample's DNA library id.
					foreach (var kv2 in blockPerSample) {
						token.ThrowIfCancellationRequested();
						insertSqlOper.Add(kv2.Value, headId, kv2.Key);
						if (++rowCount % 1000 == 0 && progress != null)
							progress($"  {rowCount:N0} sample blocks are inserted.");
					}

					token.ThrowIfCancellationRequested();
				}

				// Flushing and committing here keeps each chromosome in its own transaction, and
				// starts the next chromosome with an empty batch.
				if (!insertSqlOper.IsEmpty) {
					insertSqlOper.Execute();
					if (progress != null)
						progress($"SNPs:commit. {chromName}");
					db.CommitAndBegin();
				}
			}
			if (!insertSqlOper.IsEmpty)
				insertSqlOper.Execute();

			if (progress != null)
				progress($"  Total: {rowCount:N0} sample blocks are inserted.");
		}

		/// <summary>
		/// Needs the ploid number that InsertSnps sets, and returns without writing anything while
		/// it is zero. For each chromosome and sample it sums the statistics of all tiles and
		/// writes one row holding the SNP count and the distances.
		/// </summary>
		public static void InsertSampleInfos(QualaraDb db, VcfTiler tiler, IDictionary<string, NumId> samples,
	   IDictionary<string, NumId> fileMapNameMapIdMapping, CancellationToken token, Action<string> progress = null) {

			if (tiler.PloidNumber == 0) // init VcfTiler.ChromSampleStatisctics
				return;

			// A stopwatch is created only when progress is reported. The final message reads sw
			// only in that same case.
			var sw = progress != null ? new Stopwatch() : null;
			sw?.Start();

			if (progress != null)
				progress("    Inserting sample infos...");

			int rowCount = 0;
			var insertSqlOper = new SampleInfoBulkInsertSqlOperation(db);
			foreach (var kv in tiler.ChromOrderNos) {
				var chromName = kv.Key;
				var chromOrderNo = kv.Value;

				// The chromosome name must map to a MAP_ID, not a genome DNA id as in InsertSnps.
				if (!fileMapNameMapIdMapping.ContainsKey(chromName.ToString()))
					throw new QualaraException($"Cannot derive MAP_ID from chromosome name {chromName}");

				var mapId = fileMapNameMapIdMapping[chromName.ToString()];

				if (!tiler.AllSampleTileNos.ContainsKey(chromOrderNo))
					throw new QualaraProgrammerException($"Cannot get list of tiles for chromosome {chromName}");

				foreach (var sampleInfo in samples) {
					var sampleId = sampleInfo.Value;
					var sampleName = sampleInfo.Key;
					int sampleSnpCount = 0;
					int sampleNonRefAllelesCount = 0;
					int sampleNonRefDosageCount = 0;

					foreach (var tileN in tiler.AllSampleTileNos[chromOrderNo]) {
						if (token.IsCancellationRequested) {
							token.ThrowIfCancellationRequested();

							return;
						}

						var tileStatistic = tiler.ChromSampleStatisctics[chromName][(ByteString) sampleName][tileN];
						sampleSnpCount += tileStatistic.SnpCount;
						sampleNonRefAllelesCount += tileStatistic.NonRefAllelesCount;
						sampleNonRefDosageCount += tileStatistic.NonRefDosageCount;
					}

					// A sample with no SNPs on this map gets no row, which also keeps both
					// divisions below from dividing by zero.
					if (sampleSnpCount == 0)
						continue;

					// The counts are cast to float first, to avoid integer division. For example,
					// with ploidy 2, 100 SNPs, 50 non-reference alleles and a dosage count of 40,
					// ByAlleles = 50/(2*100) = 0.25 and ByDosage = 40/100 = 0.4.
					var distances = new DistancesData {
						ByAlleles = (float) sampleNonRefAllelesCount / (tiler.PloidNumber * sampleSnpCount), 
						ByDosage  = (float) sampleNonRefDosageCount / (sampleSnpCount) 
					};
					insertSqlOper.AddRecord(sampleId, mapId, sampleSnpCount, distances);

					rowCount++;
				}
			}

			if (!insertSqlOper.IsEmpty)
				insertSqlOper.Execute();

			if (progress != null)
				progress($"  Total: {rowCount:N0} sample infos are inserted. Time spent {sw.Elapsed.TotalSeconds:N2} sec");
		}

		/// <summary>
		/// Writes a single VCF_COVERAGE row directly, without batching. The start is tileN * 64000
		/// in unsigned arithmetic, so tile 2 is stored at 128000.
		/// </summary>
		private static void InsertVcfCoverageTile(QualaraDb db, VcfTiler tiler, NumId vcfId, ByteString chromName, NumId genomeDnaId, KeyValuePair<string, NumId> sample, uint tileN) {
			try {
				var tile = tiler.ReadCoverageBlockToMemory(chromName, new ByteString(sample.Key), tileN);
				db.DmlB(@"INSERT INTO VCF_COVERAGE(VCF_ID,GENOME_DNA_ID,DNA_LIBRARY_ID,POS,BLOCK,MAX_VALUE,SUM_VALUE)
                                        VALUES(:vcfId,:genomeDnaId,:dnaLibId,:pos,:block,:max_value,:sum_value)", "vcfId", vcfId,
					"genomeDnaId", genomeDnaId,
					"dnaLibId", sample.Value,
					"pos", tileN * 64000u,
					"block", tile.CoverageTile,
					"max_value", tile.MaxCoverage,
					"sum_value", tile.SumCoverage);
			} catch (Exception e) {
				throw new QualaraException("Problem inserting VCF_COVERAGE. " + e.FullMessage());
			}
		}

		/// <summary>
		/// The loop order is chromosome, then tile, then sample. Every coverage tile returned for a
		/// sample and tile becomes one queued row. Note that the mapping argument comes before
		/// samples here, the reverse of InsertSnps. As in InsertSnps, each chromosome is flushed
		/// and committed on its own.
		/// </summary>
		public static void InsertCoverageTiles(QualaraDb db, VcfTiler tiler, NumId vcfId,
			IDictionary<string, NumId> fileMapNameGenomeDnaIdMapping, IDictionary<string, NumId> samples,
			CancellationToken token, Action<string> progress = null) {

			if (progress != null)
				progress("    Inserting coverage blocks...");

			int rowCount = 0;
			var insertSqlOper = new Coverage4BulkInsertSqlOperation(db);
			foreach (var kv in tiler.ChromOrderNos) {
				var chromName = kv.Key;
				var chromOrderNo = kv.Value;

				if (!fileMapNameGenomeDnaIdMapping.ContainsKey(chromName.ToString()))
					throw new QualaraException($"Cannot derive GENOME_DNA_ID from chromosome name {chromName}");

				var genomeDnaId = fileMapNameGenomeDnaIdMapping[chromName.ToString()];

				foreach (var tileN in tiler.AllSampleTileNos[chromOrderNo]) {
					foreach (var sample in samples) {
						if (token.IsCancellationRequested) {
							token.ThrowIfCancellationRequested();
							return;
						}

						foreach (var tile in tiler.ReadCoverageTile(chromName, new ByteString(sample.Key), tileN)) {
							insertSqlOper.AddIfCan(vcfId, genomeDnaId, sample, tile);
							// Progress is reported every 10000 coverage blocks, counted across all
							// chromosomes.
							if (++rowCount % 10000 == 0 && progress != null)
								progress($"  {rowCount:N0} coverage blocks are inserted.");
						}
					}
				}

				if (!insertSqlOper.IsEmpty) {
					insertSqlOper.Execute();
					db.CommitAndBegin();
				}
			}
			if (!insertSqlOper.IsEmpty)
				insertSqlOper.Execute();

			if (progress != null)
				progress($"  Total: {rowCount:N0} coverage blocks are inserted.");
		}

		/// <summary>
		/// Links heads to maps through genome_dna_id, so a head can appear under more than one map
		/// id. When POS_END exists, only heads whose pos_end is null are returned. Without the
		/// column every head is returned, which matches SelectHeadRecords treating all heads as V0
		/// in that case.
		/// </summary>
		public static IDictionary<NumId, IList<NumId>> SelectHeadIdWithoutEndPosGroupedByMapId(QualaraDb db) {
			var mapIdHeadIdDict = new Dictionary<NumId, IList<NumId>>();
			string q =
				@"SELECT mm.map_id, vh.head_id
FROM vcf_line_head vh
JOIN mk_map mm ON mm.genome_dna_id=vh.genome_dna_id";
			if (HeadPosEndColumnExist(db))
				q += " where vh.pos_end is null";
			using (var rs = db.SelectB(q)) {
				while (rs.NextRow()) {
					NumId mapId = rs.GetNumId("map_id");
					NumId headId = rs.GetNumId("head_id");
					// The list for a map id is created the first time that map id is seen.
					if (!mapIdHeadIdDict.TryGetValue(mapId, out var headIds)) {
						mapIdHeadIdDict.Add(mapId, headIds = new List<NumId>());
					}
					headIds.Add(headId);
				}
			}
			return mapIdHeadIdDict;
		}

		/// <summary>
		/// Adds up the vcf_tile row counts from each chunk of the id list.
		/// </summary>
		public static int SelectNumberOfTilesForHeads(QualaraDb db, IList<NumId> headIds) {
			int tilesCount = 0;

			foreach (var headIdList in QueryUtils.SplitInClause(headIds)) {
				tilesCount += db.SelectScalarB<int>(
					@"SELECT COUNT(1) FROM vcf_tile WHERE head_id IN (:idList<list(numid)>)",
					"idList", headIdList.ToList());
			}

			return tilesCount;
		}

		/// <summary>
		/// The select list includes pos_end only when that column exists. V0Format is true whenever
		/// pos_end is null or the column is missing. The head ids must be distinct, because
		/// Dictionary.Add throws if the same head_id comes back twice.
		/// </summary>
		public static IDictionary<NumId, VcfHeadRecord> SelectHeadRecords(QualaraDb db, IList<NumId> headIds) {
			var recordsDict = new Dictionary<NumId, VcfHeadRecord>();
			bool posEndExist = HeadPosEndColumnExist(db);

			string fields = "head_id, vcf_id, genome_dna_id, pos, block";
			if (posEndExist)
				fields += ", pos_end";
			string q = $@"SELECT {fields} FROM vcf_line_head WHERE head_id IN (:idList<list(numid)>)";

			foreach (var headIdList in QueryUtils.SplitInClause(headIds)) {


				using (var rs = db.SelectB(new CommandOptions {
					InitialLobFetchSize = -1
				}, q, "idList", headIdList.ToList())) {
					while (rs.NextRow()) {
						var headId = rs.GetNumId("head_id");
						var posEnd = posEndExist ? rs.GetInt32Nullable("pos_end") : null;
						recordsDict.Add(headId, new VcfHeadRecord {
							HeadId = headId,
							GdnaId = rs.GetNumId("genome_dna_id"),
							VcfId = rs.GetNumId("vcf_id"),
							Pos = rs.GetInt32("pos"),
							PosEnd = posEnd,
							Block = rs.GetBytes("block"),
							V0Format = !posEnd.HasValue
						});
					}
				}
			}

			return recordsDict;
		}

		/// <summary>
		/// Pos and PosEnd hold the stored 1-based values. V0Format is derived from PosEnd and is
		/// not read from a column.
		/// </summary>
		public class VcfHeadRecord {
			public NumId HeadId;
			public NumId GdnaId;
			public NumId VcfId;
			public int Pos;
			public int? PosEnd;
			public byte[] Block;
			public bool V0Format;
		}

		/// <summary>
		/// Returns null when no head with this id exists.
		/// </summary>
		public static VcfHeadRecord SelectHeadRecord(QualaraDb db, NumId headId) {
			var records = SelectHeadRecords(db, new[] { headId });

			return records.Count == 0 ? null : records.First().Value;
		}

		/// <summary>
		/// SelectTileRecords does not read sampled_block, so SampledBlock stays null in the records
		/// it returns.
		/// </summary>
		public class VcfTileRecord {
			public NumId HeadId;
			public NumId DnaLibId;
			public byte[] Block;
			public byte[] SampledBlock;
			public int SnpCount; // statistics
		}

		public static IList<VcfTileRecord> SelectTileRecords(QualaraDb db, IList<NumId> headIds) {
			var tiles = new List<VcfTileRecord>();

			foreach (var headIdList in QueryUtils.SplitInClause(headIds)) {
				using (var rs = db.SelectB(
					@"SELECT head_id, dna_library_id, block, snp_count FROM vcf_tile WHERE head_id IN (:idList<list(numid)>)",
					"idList", headIdList.ToList())) {
					while (rs.NextRow()) {
						tiles.Add(new VcfTileRecord {
							HeadId = rs.GetNumId("head_id"),
							DnaLibId = rs.GetNumId("dna_library_id"),
							Block = rs.GetBytes("block"),
							SnpCount = rs.GetInt32("snp_count")
						});
					}
				}
			}

			return tiles;
		}

		/// <summary>
		/// posEnd is stored exactly as passed, unlike the +1 added on insert, so callers must pass
		/// the 1-based inclusive end.
		/// </summary>
		public static void UpdateHeadRecord(QualaraDb db, NumId headId, byte[] block, int posEnd) {
			db.DmlB("UPDATE vcf_line_head SET block=:block, pos_end=:posEnd WHERE head_id=:headId",
				"headId", headId, "block", block, "posEnd", posEnd);
		}

		public static void UpdateTileBlocks(QualaraDb db, NumId headId, NumId dnaLibId, byte[] block, byte[] sampledBlock) {
			db.DmlB("UPDATE vcf_tile SET block=:block, sampled_block=:sampledBlock WHERE head_id=:headId AND dna_library_id=:dnaLibId",
				"headId", headId, "dnaLibId", dnaLibId, "block", block, "sampledBlock", sampledBlock);
		}

		/// <summary>
		/// Within each chunk, tiles are deleted before their heads so that no vcf_tile row is left
		/// pointing at a removed head. Only deleted heads are counted.
		/// </summary>
		public static int DeleteHeadRecords(QualaraDb db, ICollection<NumId> headIds) {
			int headsCount = 0;

			foreach (var headIdList in QueryUtils.SplitInClause(headIds)) {
				var headIdListList = headIdList.ToList();
				db.DmlB("DELETE FROM vcf_tile WHERE head_id IN (:headIds<list(numid)>)", "headIds", headIdListList);
				headsCount +=
					db.DmlB("DELETE FROM vcf_line_head WHERE head_id IN (:headIds<list(numid)>)", "headIds", headIdListList);
			}

			return headsCount;
		}

		/// <summary>
		/// Returns the number of vcf_tile rows deleted for this head, summed over the chunks of
		/// library ids.
		/// </summary>
		public static int DeleteTileRecords(QualaraDb db, NumId headId, ICollection<NumId> dnaLibIds) {
			int tilesCount = 0;

			foreach (var dnaLibIdList in QueryUtils.SplitInClause(dnaLibIds)) {
				tilesCount += db.DmlB(@"DELETE FROM vcf_tile 
WHERE head_id=:headId AND dna_library_id IN (:dnaLibIds<list(numid)>)",
					"headId", headId, "dnaLibIds", dnaLibIdList.ToList());
			}

			return tilesCount;
		}

		/// <summary>
		/// Looks the head up by vcf, genome DNA and 1-based start. If a head is found, its id is
		/// returned and the new head block is not stored. Otherwise a head is inserted with start
		/// and end both shifted to 1-based; for example, pos 0 and posEnd S-1 become POS 1 and
		/// POS_END S.
		/// </summary>
		private static NumId InsertOrSelectVcfLineHead(QualaraDb db, NumId vcfId, int pos, int posEnd, byte[] head, NumId genomeDnaId) {
			try {
				using (var rs = QualaraDbHelper.SelectB(db, @"
SELECT
   HEAD_ID
FROM
   VCF_LINE_HEAD
WHERE
   VCF_ID = :vcfId
   AND GENOME_DNA_ID = :genomeDnaId
   AND POS = :pos
",
					"vcfId", vcfId,
					"genomeDnaId", genomeDnaId,
					"pos", (pos + 1) // tile numbers max 0x10000000 so this should fit into int
				)) {
					if (rs.NextRow())
						return rs.GetNumId(0);
				}

				return (NumId) QualaraDbHelper.InsertReturningB(db, @"
INSERT INTO VCF_LINE_HEAD(VCF_ID,GENOME_DNA_ID,POS, POS_END,BLOCK)
VALUES(:vcfId,:genomeDnaId,:pos, :posEnd,:head)
returning head_id into :headId<numid,out>", "headId",
					"vcfId", vcfId,
					"genomeDnaId", genomeDnaId,
					"pos", (pos + 1), // tile numbers max 0x10000000 so this should fit into int
					"posEnd", (posEnd + 1),
					"head", head
				);
			} catch (Exception e) {
				throw new QualaraException("Problem inserting VCF_LINE_HEAD." + e.FullMessage());
			}
		}

		private static bool HeadPosEndColumnExist(QualaraDb db) {
			return QualaraDbHelper.ColumnsExist(db, "VCF_LINE_HEAD", "POS_END");
		}

		/// <summary>
		/// Only Oracle and MySQL get DDL. For any other provider no command runs, but the command
		/// text cache is still flushed.
		/// </summary>
		private static void CreateHeadPosEndColumn(QualaraDb db) {
			if (HeadPosEndColumnExist(db))
				return;

			var cmds = new List<string>();
			switch (db.DbProvider) {
				case QualaraDbProvider.Oracle:
					cmds.Add("ALTER TABLE VCF_LINE_HEAD ADD POS_END NUMBER NULL");
					cmds.Add($"COMMENT on column VCF_LINE_HEAD.POS_END is '{POS_END_COLUMN_DESCRIPTION}'");
					break;

				case QualaraDbProvider.MySQL:
					cmds.Add($"ALTER TABLE VCF_LINE_HEAD ADD COLUMN POS_END INT(10) NULL DEFAULT NULL COMMENT '{POS_END_COLUMN_DESCRIPTION}'");
					break;
			}

			foreach (string cmd in cmds) {
				db.DmlB(cmd);
			}

			db.CommandTextCache.FlushAll();
		}

		/// <summary>
		/// Oracle needs separate COMMENT and CREATE INDEX statements, while MySQL declares these
		/// inside CREATE TABLE. Under both providers (DNA_LIBRARY_ID, MAP_ID) is unique, so a
		/// second InsertSampleInfos run for the same sample and map would violate that constraint.
		/// Rows are deleted together with their library or map through the cascading foreign keys.
		/// </summary>
		private static void CreateSampleInfoTable(QualaraDb db) {
			if (QualaraDbHelper.TablesExist(db, DB_VCF_SAMPLE_INFO))
				return;

			var cmds = new List<string>();
			switch (db.DbProvider) {
				case QualaraDbProvider.Oracle:
					cmds.Add($@"
CREATE TABLE VCF_SAMPLE_INFO (
  DNA_LIBRARY_ID NUMBER(20) NOT NULL,
  MAP_ID NUMBER(20) NOT NULL,
  SNP_COUNT NUMBER(20) NOT NULL,
  DISTANCES VARCHAR2(4000 BYTE) NULL,
  CONSTRAINT VCF_SAMPLE_INFO_DNALIB_ID_FK FOREIGN KEY (DNA_LIBRARY_ID) REFERENCES DNA_LIBRARY (DNA_LIBRARY_ID) on delete cascade,
  CONSTRAINT VCF_SAMPLE_INFO_MAP_ID_FK FOREIGN KEY (MAP_ID) REFERENCES MK_MAP (MAP_ID) on delete cascade)");
					cmds.Add($"COMMENT ON TABLE VCF_SAMPLE_INFO IS '{DB_VCF_SAMPLE_INFO_TABLE_COMMENT}'");
					cmds.Add($"COMMENT ON COLUMN VCF_SAMPLE_INFO.DNA_LIBRARY_ID IS '{DB_VCF_SAMPLE_INFO_COL_SAMPLEID_COMMENT}'");
					cmds.Add($"COMMENT ON COLUMN VCF_SAMPLE_INFO.MAP_ID IS '{DB_VCF_SAMPLE_INFO_COL_MAPID_COMMENT}'");
					cmds.Add($"COMMENT ON COLUMN VCF_SAMPLE_INFO.SNP_COUNT IS '{DB_VCF_SAMPLE_INFO_COL_SNPCOUNT_COMMENT}'");
					cmds.Add($"COMMENT ON COLUMN VCF_SAMPLE_INFO.DISTANCES IS '{DB_VCF_SAMPLE_INFO_COL_DISTANCES_COMMENT}'");
					cmds.Add("CREATE UNIQUE INDEX VCF_SAMPLE_INFO_DNALIB_MAP_UN ON VCF_SAMPLE_INFO(DNA_LIBRARY_ID, MAP_ID)");
					cmds.Add("CREATE INDEX VCF_SAMPLE_INFO_DNALIB_ID_IX ON VCF_SAMPLE_INFO(DNA_LIBRARY_ID)");
					break;

				case QualaraDbProvider.MySQL:
					cmds.Add($@"
CREATE TABLE `VCF_SAMPLE_INFO` (
  DNA_LIBRARY_ID BIGINT NOT NULL COMMENT '{DB_VCF_SAMPLE_INFO_COL_SAMPLEID_COMMENT}',
  MAP_ID BIGINT NOT NULL COMMENT '{DB_VCF_SAMPLE_INFO_COL_MAPID_COMMENT}',
  SNP_COUNT BIGINT NOT NULL COMMENT '{DB_VCF_SAMPLE_INFO_COL_SNPCOUNT_COMMENT}',
  DISTANCES VARCHAR(4000) NULL DEFAULT NULL COMMENT '{DB_VCF_SAMPLE_INFO_COL_DISTANCES_COMMENT}',
  CONSTRAINT VCF_SAMPLE_INFO_DNALIB_MAP_UN UNIQUE KEY (DNA_LIBRARY_ID, MAP_ID),
  INDEX VCF_SAMPLE_INFO_DNA_LIBRARY_ID_IX (DNA_LIBRARY_ID),
  CONSTRAINT VCF_SAMPLE_INFO_DNA_LIBRARY_ID_FK FOREIGN KEY (DNA_LIBRARY_ID) REFERENCES DNA_LIBRARY (DNA_LIBRARY_ID) on delete cascade,
  CONSTRAINT VCF_SAMPLE_INFO_MAP_ID_FK FOREIGN KEY (MAP_ID) REFERENCES MK_MAP (MAP_ID) on delete cascade
)
Engine = InnoDB,
COMMENT = '{DB_VCF_SAMPLE_INFO_TABLE_COMMENT}';");
					break;
			}

			foreach (string cmd in cmds) {
				db.DmlB(cmd);
			}

			db.CommandTextCache.FlushAll();
		}
	}
}
