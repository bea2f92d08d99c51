/*
 * Stores parsed VCF data in the database and reads back summaries of the stored tiles. Sample
 * names become DNA_LIBRARY rows, each library is paired with a genome DNA record per chromosome in
 * LIB_GENOME_PAIR, and SNP and coverage tiles are written to SNP_BIN and COVERAGE_BIN under those
 * pair IDs. Every lookup-or-insert step reuses a matching row when one is found and inserts only
 * otherwise. CreateGenotypes must run before CreateAllPairs, because CreateAllPairs reads the
 * library IDs that CreateGenotypes stores on the Vcf object. Stored positions are one greater than
 * a tile's TileStart or BinStart.
 */
using System.Collections.Generic;
using System.Linq;
using NorveRel.SnpModels.Vcf;
using NorveRel.SQLite;

namespace NorveRel.Snp
{
    public static class VcfDao
    {
        public static void DeleteEmptyPairs(Qualara.Db.QualaraDb db)
        {
            // A pair counts as empty only when no SNP_BIN row references it; COVERAGE_BIN is not
            // consulted.
            db.DmlB(@"DELETE FROM LIB_GENOME_PAIR WHERE LIB_GENOME_PAIR_ID IN (SELECT LIB_GENOME_PAIR_ID FROM LIB_GENOME_PAIR LGP WHERE NOT EXISTS (SELECT 1 FROM SNP_BIN SB WHERE SB.LIB_GENOME_PAIR_ID = LGP.LIB_GENOME_PAIR_ID))");
        }

        /// <summary>
        /// POS is stored exactly as given, so callers pass the already shifted position;
        /// sampledBytes may be null and is passed through as the SAMPLED_BLOCK value.
        /// </summary>
        public static void SaveSnpTile(Qualara.Db.QualaraDb db, long libGenomePairId, byte[] tileBytes, [JetBrains.Annotations.CanBeNull] byte[] sampledBytes, int snpCount, int tileStart)
        {
            db.DmlB(
                @"INSERT INTO SNP_BIN(LIB_GENOME_PAIR_ID, POS, BLOCK, SNP_COUNT, SAMPLED_BLOCK) VALUES (:libGenomePairId, :pos, :block, :snpCount, :sampledBlock)",
                "libGenomePairId", libGenomePairId, "pos", tileStart, "block", tileBytes, "snpCount", snpCount, "sampledBlock", sampledBytes);
        }

        public static void SaveSnpTile(Qualara.Db.QualaraDb db, long libGenomePairId, CrsDbVcfParseHandler.SnpTileInfo tile)
        {
            // Shifts the start by one, so a TileStart of 0 is stored as POS 1, the same as in the
            // bulk path.
            SaveSnpTile(db, libGenomePairId, tile.Block.HighResBlock, tile.Block.SampledBlock, tile.SnpCount, tile.Block.TileStart + 1);
        }

        /// <summary>
        /// Writes all tiles in one bulk statement: each named list parameter is filled by applying
        /// its selector to every element of snpBlocks. Unlike SaveSnpTile, the pair ID comes from
        /// each tile, so one call can mix tiles from different pairs.
        /// </summary>
        public static void BulkSaveSnpBin(Qualara.Db.QualaraDb db, ICollection<CrsDbVcfParseHandler.SnpTileInfo> snpBlocks)
        {
            db.BulkInsertB(
                "INSERT INTO SNP_BIN(LIB_GENOME_PAIR_ID, POS, BLOCK, SNP_COUNT, SAMPLED_BLOCK) VALUES (:libGenomePairId<list(long)>, :pos<list(int)>, :block<list(byte[])>, :snpCount<list(int)>, :sampledBlock<list(byte[])>)", snpBlocks,
                new KeyValuePair<string, System.Func<CrsDbVcfParseHandler.SnpTileInfo, object>>("libGenomePairId", info => info.LibGenomePairId),
                new KeyValuePair<string, System.Func<CrsDbVcfParseHandler.SnpTileInfo, object>>("pos", info => info.Block.TileStart + 1),
                new KeyValuePair<string, System.Func<CrsDbVcfParseHandler.SnpTileInfo, object>>("block", info => info.Block.HighResBlock),
                new KeyValuePair<string, System.Func<CrsDbVcfParseHandler.SnpTileInfo, object>>("snpCount", info => info.SnpCount),
                new KeyValuePair<string, System.Func<CrsDbVcfParseHandler.SnpTileInfo, object>>("sampledBlock", info => info.Block.SampledBlock));
        }

        /// <summary>
        /// Maps each VCF sample to a DNA_LIBRARY row of the organism and records the ID in
        /// vcf.OrderToDnaLibId, keyed by the sample's zero-based position; for example, the third
        /// sample gets key 2.
        /// </summary>
        public static void CreateGenotypes(Qualara.Db.QualaraDb db, long organismId, long runId, Vcf vcf)
        {
            int i = 0;
            // The check runs before any database work, so nothing is written for a file without
            // sample names.
            if (vcf.SampleIds == null)
                throw new System.FormatException("No genotype names were found in the VCF file; make sure it contains a line starts with #CHROM");
            foreach (var genotypeName in vcf.SampleIds)
            {
                long dnaLibraryId;
                // A library with the same name under the same organism is reused as it is, and its
                // RUN_ID is not changed.
                if (!db.TrySelectScalarB("SELECT DNA_LIBRARY_ID FROM DNA_LIBRARY WHERE LIB_NAME=:libName AND ORGANISM_ID=:organismId", out dnaLibraryId, "libName", genotypeName, "organismId", organismId))
                {
                    dnaLibraryId = db.InsertScalarB<long>(
                        @"INSERT INTO DNA_LIBRARY(LIB_NAME, ORGANISM_ID, RUN_ID) VALUES (:libName, :organismId, :runId) RETURNING DNA_LIBRARY_ID INTO :dnaLibraryId<long,out>",
                        "libName", genotypeName, "organismId", organismId, "runId", runId);
                }
                // If two samples share a name, both positions end up with the same library ID.
                vcf.OrderToDnaLibId[i++] = dnaLibraryId;
            }
        }

        /// <summary>
        /// Returns a map from library ID to pair ID for one genome DNA record and creates any
        /// missing pairs. Empty input returns an empty map and runs no queries. A repeated library
        /// ID is looked up again and writes the same key.
        /// </summary>
        public static IDictionary<long, long> CreatePairs(Qualara.Db.QualaraDb db, long genomeDnaId, IEnumerable<long> dnaLibraryIds)
        {
            var pairIdsByLibrary = new Dictionary<long, long>();
            foreach (long dnaLibraryId in dnaLibraryIds)
            {
                long libGenomePairId;
                if (!db.TrySelectScalarB<long>("SELECT LIB_GENOME_PAIR_ID FROM LIB_GENOME_PAIR WHERE DNA_LIBRARY_ID=:dnaLibraryId AND GENOME_DNA_ID=:genomeDnaId", out libGenomePairId, "dnaLibraryId", dnaLibraryId, "genomeDnaId", genomeDnaId))
                {                                                    
                    libGenomePairId = db.InsertScalarB<long>("INSERT INTO LIB_GENOME_PAIR (DNA_LIBRARY_ID, GENOME_DNA_ID) VALUES (:dnaLibraryId, :genomeDnaId) RETURNING LIB_GENOME_PAIR_ID INTO :libGenomePairId<long,out>", "dnaLibraryId", dnaLibraryId, "genomeDnaId", genomeDnaId);
                }
                pairIdsByLibrary[dnaLibraryId] = libGenomePairId;
            }
            return pairIdsByLibrary;
        }

        /// <summary>
        /// Builds one VcfContigPairs per contig and stores the whole map on vcf.AllPairs. Contigs
        /// missing from genomeDnaMapping still get an entry, but its PairIds stays empty. If
        /// OrderToDnaLibId is empty, every contig's PairIds stays empty.
        /// </summary>
        public static void CreateAllPairs(Qualara.Db.QualaraDb db, IDictionary<string, long> genomeDnaMapping, Vcf vcf)
        {
            var dictionaryByChromosome = new Qualara.Collections.Generic.QualaraDictionary<string, VcfContigPairs>();
            foreach (var chromosome in vcf.Contigs.Select(c=>c.Id).ToArray())
            {
                // The indexer assignment means a repeated contig ID replaces the earlier entry
                // with a fresh, empty one.
                var pairs = dictionaryByChromosome[chromosome] = new VcfContigPairs(chromosome);
                if (genomeDnaMapping.ContainsKey(chromosome))
                {
                    // Pairs every sample's library with this chromosome's genome DNA record, using
                    // the same lookup-or-insert logic as CreatePairs.
                    foreach (long dnaLibraryId in vcf.OrderToDnaLibId.Values)
                    {
                        long libGenomePairId;
                        if (!db.TrySelectScalarB("SELECT LIB_GENOME_PAIR_ID FROM LIB_GENOME_PAIR WHERE DNA_LIBRARY_ID=:dnaLibraryId AND GENOME_DNA_ID=:genomeDnaId", out libGenomePairId, "dnaLibraryId", dnaLibraryId, "genomeDnaId", genomeDnaMapping[chromosome]))
                        {
                            libGenomePairId = db.InsertScalarB<long>(
                                @"INSERT INTO LIB_GENOME_PAIR(DNA_LIBRARY_ID, GENOME_DNA_ID) VALUES (:dnaLibraryId, :genomeDnaId) RETURNING LIB_GENOME_PAIR_ID INTO :libGenomePairId<long,out>",
                                "dnaLibraryId", dnaLibraryId, "genomeDnaId", genomeDnaMapping[chromosome]);
                        }
                        pairs.PairIds[dnaLibraryId] = libGenomePairId;
                    }
                }
            }
            vcf.AllPairs = dictionaryByChromosome;
        }

        /// <summary>
        /// Lists one library's SNP tiles across all of its pairs, ordered by genome DNA ID and then
        /// position. Each entry carries the byte length of the block rather than its content. The
        /// inner joins drop tiles whose genome DNA has no MK_MAP row and produce one entry per map
        /// name when it has several.
        /// </summary>
        public static IList<VcfSnpTile> GetTiles(Qualara.Db.QualaraDb db, long dnaLibraryId)
        {
            var tiles = new List<VcfSnpTile>();
            using (var rs = db.SelectB("SELECT LENGTH(BLOCK) LEN, POS, SNP_COUNT, MAP_NAME, LIB_GENOME_PAIR_ID FROM SNP_BIN JOIN LIB_GENOME_PAIR USING(LIB_GENOME_PAIR_ID) JOIN MK_MAP USING(GENOME_DNA_ID) WHERE DNA_LIBRARY_ID = :dnaLibraryId ORDER BY GENOME_DNA_ID, POS", "dnaLibraryId", dnaLibraryId))
            {
                while (rs.NextRow())
                {
                    tiles.Add(new VcfSnpTile
                    {
                            BlockLength = rs.GetInt64("LEN"),
                            Pos = rs.GetInt32("POS"),
                            SnpCount = rs.GetInt32("SNP_COUNT"),
                            ChromName = rs.GetString("MAP_NAME"),
                            PairId = rs.GetInt64("LIB_GENOME_PAIR_ID")
                    });
                }
            }
            return tiles;
        }
        /// <summary>
        /// Stores binStart + 1 as POS, so a binStart of 999 becomes 1000. This matches
        /// BulkSaveCoverageBin, whereas callers of the byte-array SaveSnpTile must shift the
        /// position themselves.
        /// </summary>
        public static void SaveCoverageBin(Qualara.Db.QualaraDb db, long libGenomePairId, int binStart, int sum, int max, byte[] outBytes)
        {
            db.DmlB(@"INSERT INTO COVERAGE_BIN(LIB_GENOME_PAIR_ID, POS, BLOCK, MAX_VALUE, SUM_VALUE) VALUES (:libGenomePairId, :pos, :block, :maxValue, :sumValue)", "libGenomePairId", libGenomePairId, "pos", binStart+1, "block", outBytes, "maxValue", max, "sumValue", sum);
        }

        /// <summary>
        /// Bulk counterpart of SaveCoverageBin. Each tile supplies its own pair ID, and its
        /// BinStart is shifted by one in the same way.
        /// </summary>
        public static void BulkSaveCoverageBin(Qualara.Db.QualaraDb db, ICollection<CrsDbVcfParseHandler.CoverageTileInfo> coverageBlocks)
        {
            db.BulkInsertB(
                "INSERT INTO COVERAGE_BIN(LIB_GENOME_PAIR_ID, POS, BLOCK, MAX_VALUE, SUM_VALUE) VALUES (:libGenomePairId<list(long)>, :pos<list(int)>, :block<list(byte[])>, :maxValue<list(int)>, :sumValue<list(int)>)", coverageBlocks,
                new KeyValuePair<string, System.Func<CrsDbVcfParseHandler.CoverageTileInfo, object>>("libGenomePairId", info => info.LibGenomePairId),
                new KeyValuePair<string, System.Func<CrsDbVcfParseHandler.CoverageTileInfo, object>>("pos", info => info.Block.BinStart + 1),
                new KeyValuePair<string, System.Func<CrsDbVcfParseHandler.CoverageTileInfo, object>>("block", info => info.Block.Bytes),
                new KeyValuePair<string, System.Func<CrsDbVcfParseHandler.CoverageTileInfo, object>>("maxValue", info => info.Block.Max),
                new KeyValuePair<string, System.Func<CrsDbVcfParseHandler.CoverageTileInfo, object>>("sumValue", info => info.Block.Sum));
        }

    }

}
