/*
 * Writes compressed SNP and coverage tiles from a VCF parse to the database in batches. Tiles
 * queue in two separate in-memory lists. Each list is written in its own connection and commit
 * once it grows past its limit. Close must be called at the end to write whatever is still queued,
 * because Dispose writes nothing. CreatePairs turns a chromosome name into a genome DNA id and
 * creates the library-genome pairs whose ids the tile calls then carry, and DeleteEmptyPairs runs
 * its own committed delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.IO;
using log4net;
using Qualara.Common;

namespace NorveRel.Snp
{
    public class CrsDbVcfParseHandler : IVcfParseHandler, IDisposable
    {
        #region SnpTileInfo

        /// <summary>
        /// A queued SNP tile with its target pair id; it is passed whole to VcfDao.SaveSnpTile at
        /// flush time.
        /// </summary>
        public struct SnpTileInfo
        {
            public SnpTileInfo(long libGenomePairId, CompressedSnpBlock block, int snpCount) : this()
            {
                LibGenomePairId = libGenomePairId;
                Block = block;
                SnpCount = snpCount;
            }

            public long LibGenomePairId { get; private set; }

            public CompressedSnpBlock Block { get; private set; }

            public int SnpCount { get; private set; }
        }

        #endregion

        #region CoverageTileInfo

        public struct CoverageTileInfo
        {
            public CoverageTileInfo(long libGenomePairId, CompressedCoverageBlock block) : this()
            {
                LibGenomePairId = libGenomePairId;
                Block = block;
            }

            public long LibGenomePairId { get; private set; }

            public CompressedCoverageBlock Block { get; private set; }
        }

        #endregion

        public long VcfId { get; set; }

        readonly LinkedList<CoverageTileInfo> covTilesToSave;

        readonly LinkedList<SnpTileInfo> snpTilesToSave;

        /// <summary>
        /// A flush triggers only when a queue exceeds its limit, so each batch holds 1001 tiles.
        /// The 1001st append makes Count 1001, which is greater than 1000.
        /// </summary>
        public const int COV_COMMIT_LIMIT = 1000, SNP_COMMIT_LIMIT = 1000;

        readonly IQualaraDbFactory dbFactory;

        /// <summary>
        /// Maps chromosome names to genome DNA ids; a name missing from it yields no pairs.
        /// </summary>
        readonly IDictionary<string, long> genomDnaIdMapping;

        public CrsDbVcfParseHandler(IQualaraDbFactory dbFactory, IDictionary<string, long> genomDnaIdMapping)
        {
            this.dbFactory = dbFactory;
            this.genomDnaIdMapping = genomDnaIdMapping;

            this.covTilesToSave = new LinkedList<CoverageTileInfo>();
            this.snpTilesToSave = new LinkedList<SnpTileInfo>();
        }

        public void GotHeader(string fileFormat, IList<string> genotypeNames, IList<VcfContigPairs> contigs, IList<VcfInfo> infos)
        {
        }

        public void GotSnpLine(int genotypeOrderNo, VcfSnp snpLine, FileParseMessage warning)
        {
        }

        public void SaveSnpTile(long libGenomePairId, int snpCount, CompressedSnpBlock block)
        {
            #region Save Block

            snpTilesToSave.AddLast(new SnpTileInfo(libGenomePairId, block, snpCount));

            if (snpTilesToSave.Count > SNP_COMMIT_LIMIT)
            {
                SaveSnpBlocks();
            }

            #endregion
        }

        private void SaveSnpBlocks()
        {
            // Disposing a connection rolls back, so CommitAndBegin is what commits. If a save throws
            // before the buffer is cleared, the same tiles are written again on the next flush.
            using (var con = this.dbFactory.OpenConnection(readOnly: false))
            {
                foreach (var s in snpTilesToSave)
                {
                    VcfDao.SaveSnpTile(con.Db, s.LibGenomePairId, s);
                }

                snpTilesToSave.Clear();
                con.Db.CommitAndBegin();
            }
        }

        public void DeleteEmptyPairs()
        {
            using (var con = this.dbFactory.OpenConnection(readOnly: false))
            {
                VcfDao.DeleteEmptyPairs(con.Db);
                con.Db.CommitAndBegin();
            }
        }

        public IDictionary<long, long> CreatePairs(string chromName, IDictionary<int, long> dnaLibIdsByGenotype)
        {
            long genomeDnaId;

            // An unknown chromosome returns an empty map instead of throwing and opens no
            // connection.
            if (!this.genomDnaIdMapping.TryGetValue(chromName, out genomeDnaId))
                return new Dictionary<long, long>();

            // The genotype numbers keying the input are dropped here, and only the library ids
            // reach VcfDao.
            return this.CreatePairs(genomeDnaId, dnaLibIdsByGenotype.Values);
        }

        public IDictionary<long, long> CreatePairs(long genomeDnaId, IEnumerable<long> dnaLibraryIds)
        {
            using (var con = this.dbFactory.OpenConnection(readOnly: false))
            {
                var pairsByDna = VcfDao.CreatePairs(con.Db, genomeDnaId, dnaLibraryIds);
                // Disposing the connection rolls back, so this commit is what keeps the new pairs
                // whose ids are returned.
                con.Db.CommitAndBegin();
                return pairsByDna;
            }
        }

        /// <summary>
        /// The chromosome name and genotype number are not used; only the pair id and block are
        /// queued.
        /// </summary>
        public void SaveCoverageTile(long libGenomePairId, string chromName, int genotypeOrderNo, CompressedCoverageBlock block)
        {
            SaveCoverageTile(libGenomePairId, genotypeOrderNo, block);
        }

        public void SaveCoverageTile(long libGenomePairId, int genotypeOrderNo, CompressedCoverageBlock block)
        {
            #region Save Block

            covTilesToSave.AddLast(new CoverageTileInfo(libGenomePairId, block));

            if (covTilesToSave.Count > COV_COMMIT_LIMIT)
            {
                SaveCoverage();
            }

            #endregion
        }

        private void SaveCoverage()
        {
            using (var con = this.dbFactory.OpenConnection(readOnly: false))
            {
                foreach (var t in covTilesToSave)
                {
                    // A coverage block is saved field by field (start, sum, max and raw bytes),
                    // whereas SNP tiles go to VcfDao as a whole struct.
                    VcfDao.SaveCoverageBin(con.Db, t.LibGenomePairId, t.Block.BinStart, t.Block.Sum, t.Block.Max, t.Block.Bytes);
                }

                covTilesToSave.Clear();
                con.Db.CommitAndBegin();
            }
        }

        public void Close()
        {
            // SNP tiles are written and committed before coverage tiles, each in its own
            // transaction, so a failure in the coverage flush leaves the SNP tiles already
            // committed.
            this.SaveSnpBlocks();
            this.SaveCoverage();
        }

        public void Dispose()
        {
        }
    }
}
