/*
 * Batches rows for four database tables through the BulkInsertSqlOperation base class, and each
 * subclass fixes its table name and column list in its constructor. Every add method first
 * estimates the new record's size. If the base CanAdd() refuses, or the estimate plus the running
 * SqlByteSize would reach MaxSqlByteSize, it calls Execute on the pending batch before queuing the
 * row. The estimate is then added to SqlByteSize, and the values go to the base Add in column
 * order.
 */
using System;
using System.Collections.Generic;
using Qualara.Db;

namespace NorveRel.Ngs
{
    public class Coverage4BulkInsertSqlOperation : BulkInsertSqlOperation
    {
        private readonly QualaraDb db;

        public Coverage4BulkInsertSqlOperation(QualaraDb db)
            : base(db, "VCF_COVERAGE", "VCF_ID", "GENOME_DNA_ID", "DNA_LIBRARY_ID", "POS", "BLOCK", "MAX_VALUE", "SUM_VALUE")
        {
            this.db = db;
        }

        /// <summary>
        /// True only when the base class accepts another row and this tile's estimated size still
        /// fits under MaxSqlByteSize.
        /// </summary>
        private bool CanAdd(byte[] tile)
        {
            return CanAdd() && CanAddSize(GetCoverageTotalSize(tile));
        }

        private int GetCoverageTotalSize(byte[] tile)
        {
            // A fixed allowance for the scalar columns plus the tile's length. A null tile counts
            // as zero bytes, giving 36 + 0 + 1 + 4 = 41.
            return 36 + (tile?.Length ?? 0) + 1 + 4;
        }

        private bool CanAddSize(int size)
        {
            // The comparison is strict, so a record that would make the total exactly
            // MaxSqlByteSize also forces a flush.
            return size + SqlByteSize < MaxSqlByteSize;
        }

        public void AddIfCan(NumId vcfId, NumId genomeDnaId, KeyValuePair<string, NumId> sample,
            Tuple<uint, byte[], int, int> covTile)
        {
            // Item1 is a tile number scaled by 64000. Tile 2 gives 128000, and the stored POS is
            // one higher, 128001.
            var start = covTile.Item1 * 64000u;
            var blockBytes = covTile.Item2; // block
            var blockValue = covTile.Item3;
            var blockMaxValue = covTile.Item4;

            // Flushing first lets the new row start a fresh batch instead of pushing the current
            // one over the limit.
            if (!CanAdd(blockBytes))
                Execute();

            SqlByteSize += GetCoverageTotalSize(blockBytes);
            // Item4 goes to MAX_VALUE and Item3 to SUM_VALUE, matching the column order given to
            // the base constructor.
            Add(vcfId, genomeDnaId, sample.Value, (int) start + 1, blockBytes, blockMaxValue, blockValue);
        }

        public void Execute()
        {
            Execute(db, true);
        }
    }

    public class SNPBulkInsertSqlOperation : BulkInsertSqlOperation
    {
        private readonly QualaraDb DB;

        public SNPBulkInsertSqlOperation(QualaraDb db)
            : base(db, "SNP_BIN", "LIB_GENOME_PAIR_ID", "POS", "BLOCK", "SNP_COUNT", "SAMPLED_BLOCK")
        {
            DB = db;
        }

        private bool CanAdd(byte[] snpTile, byte[] sampledTile)
        {
            return CanAdd() && CanAddSize(GetSnpTotalSize(snpTile, sampledTile));
        }

        private int GetSnpTotalSize(byte[] snpTile, byte[] sampledTile)
        {
            // Null tiles count as zero bytes, so the smallest estimate is 20 + 4 + 8 = 32.
            return 20 + (snpTile?.Length ?? 0) + 4 + 8 + (sampledTile?.Length ?? 0);
        }

        private bool CanAddSize(int size)
        {
            return size + SqlByteSize < MaxSqlByteSize;
        }

        public void AddIfCan(NumId pairId, int position, byte[] block, int snpCount, byte[] sampledBlock)
        {
            if (!CanAdd(block, sampledBlock))
                Execute();

            SqlByteSize += GetSnpTotalSize(block, sampledBlock);
            Add(pairId, position, block, snpCount, sampledBlock);
        }

        public void Execute()
        {
            Execute(DB, true);
        }
    }

    public class SNP4BulkInsertSqlOperation : BulkInsertSqlOperation
    {
        private readonly QualaraDb db;

        public SNP4BulkInsertSqlOperation(QualaraDb db)
            : base(db, "VCF_TILE", "HEAD_ID", "DNA_LIBRARY_ID", "BLOCK", "SAMPLED_BLOCK", "SNP_COUNT")
        {
            this.db = db;
        }

        private bool CanAdd(byte[] snpTile, byte[] sampledTile)
        {
            return CanAdd() && CanAddSize(GetSnpTotalSize(snpTile, sampledTile));
        }

        private int GetSnpTotalSize(byte[] snpTile, byte[] sampledTile)
        {
            return 24 + (snpTile?.Length ?? 0) + 8 + (sampledTile?.Length ?? 0) + 4;
        }

        private bool CanAddSize(int size)
        {
            return size + SqlByteSize < MaxSqlByteSize;
        }

        public void Add(Dao.Ngs.SnpTileBlock snpBlock, long headId, NumId sampleId)
        {
            if (!CanAdd(snpBlock.SnpTile, snpBlock.SampledTile))
                Execute();

            SqlByteSize += GetSnpTotalSize(snpBlock.SnpTile, snpBlock.SampledTile);
            // The arguments follow the constructor's column order: HEAD_ID, DNA_LIBRARY_ID, BLOCK,
            // SAMPLED_BLOCK, SNP_COUNT.
            base.Add(headId, sampleId, snpBlock.SnpTile, snpBlock.SampledTile, snpBlock.SnpCount);
        }

        public void Execute()
        {
            Execute(db, true);
        }
    }


    public class SampleInfoBulkInsertSqlOperation : BulkInsertSqlOperation
    {
        private readonly QualaraDb db;

        public SampleInfoBulkInsertSqlOperation(QualaraDb db)
            : base(db, "VCF_SAMPLE_INFO", "DNA_LIBRARY_ID", "MAP_ID", "SNP_COUNT", "DISTANCES")
        {
            this.db = db;
        }

        private int GetRecordTotalSize(string distancesJson)
        {
            // Uses the JSON string's character count, not its encoded byte count, plus a fixed 20.
            return 20 + distancesJson.Length;
        }

        private bool CanAddSize(int size)
        {
            return size + SqlByteSize < MaxSqlByteSize;
        }

        public void AddRecord(NumId sampleId, NumId mapId, int snpCount, VariantDB.DistancesData distances)
        {
            // Serialized once, so the same string is both measured and inserted.
            var distancesJson = distances.ToJsonString();
            if (!CanAdd() || !CanAddSize(GetRecordTotalSize(distancesJson)))
                Execute();

            SqlByteSize += GetRecordTotalSize(distancesJson);
            Add(sampleId, mapId, snpCount, distancesJson);
        }

        public void Execute()
        {
            Execute(db, true);
        }
    }
}
