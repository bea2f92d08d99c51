/*
 * Receives SNP and coverage tiles during VCF parsing and writes them to a SQLite database in
 * batches through VcfFileDao. Tiles are buffered in two linked lists. A list is flushed in its own
 * session and commit once it grows past its limit, and Close flushes whatever remains, so tiles
 * buffered after the last flush are written only when Close is called. GotHeader ensures the
 * coverage bin table exists before coverage is saved. VcfId should be set before any save because
 * every write passes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.IO;
using NorveRel.SQLite;
using Qualara.Common;

namespace NorveRel.Snp
{
    /// <summary>
    /// Saves the VCF to the SQLite database.
    /// </summary>
    public class VcfDaoParseHandler : IVcfParseHandler, IDisposable
    {
        /// <summary>
        /// Because the check uses strict greater-than, a flush happens when the 1001st tile is
        /// buffered.
        /// </summary>
        public const int COV_COMMIT_LIMIT = 1000;

        public const int SNP_COMMIT_LIMIT = 1000;

        private readonly LinkedList<CoverageTileInfo> covTilesToSave;

        private readonly LinkedList<SnpTileInfo> snpTilesToSave;

        private readonly NorveRel.SQLite.SQLiteDatabase database;

        public long VcfId { get; set; }
        
        public VcfDaoParseHandler(NorveRel.SQLite.SQLiteDatabase database)
        {
            this.database = database;
            this.covTilesToSave = new LinkedList<CoverageTileInfo>();
            this.snpTilesToSave = new LinkedList<SnpTileInfo>();
        }

        /// <summary>
        /// Only the coverage table setup happens here, and no commit is issued on this session.
        /// </summary>
        public void GotHeader(string fileFormat, IList<string> genotypeNames, IList<VcfContigPairs> contigs, IList<VcfInfo> infos)
        {
            using (var session = database.OpenSession(false))
            {
                VcfFileDao.CreateCoverageBinTableIfNeeded(session.Db, session.Txn);
            }
        }

        public void GotSnpLine(int genotypeOrderNo, VcfSnp snpLine, FileParseMessage warning)
        {

        }

        public void SaveSnpTile(long pairId, int snpCount, CompressedSnpBlock block)
        {
            // Only the pair ID, block and count are kept until the next flush.
            snpTilesToSave.AddLast(new SnpTileInfo(pairId, block, snpCount));
            if (snpTilesToSave.Count > SNP_COMMIT_LIMIT)
            {
                SaveSnpBlocks();
            }

        }

        private void SaveSnpBlocks()
        {
            using (var session = database.OpenSession(false))
            {
                foreach (SnpTileInfo tile in snpTilesToSave)
                {
                    VcfFileDao.SaveSnpTile(session, VcfId, tile);
                }
                // The list is cleared before the commit, so if the commit throws, these tiles are
                // no longer buffered.
                snpTilesToSave.Clear();
                session.Commit();
            }
        }

        public void Close()
        {
            // SNP tiles are flushed before coverage. Each flush opens and commits a session even
            // when its list is empty.
            SaveSnpBlocks();
            SaveCoverage();
        }

        public void DeleteEmptyPairs()
        {
            using (var session = database.OpenSession(false))
            {
                VcfFileDao.DeleteEmptyPairs(session);
                session.Commit();
            }
        }

        public void DeleteEmptyPairs(IList<string> chromNames, long vcfId)
        {
            using (var session = database.OpenSession(false))
            {
                // Passes the chromosome names and vcfId to VcfFileDao's list-based deletion in one
                // committed session.
                VcfFileDao.DeleteEmptyPairsByExistingList(session, chromNames, vcfId);
                session.Commit();
            }

        }

        public IDictionary<long, long> CreatePairs(string chromName, IDictionary<int, long> dnaLibIdsByGenotype)
        {
            using (var session = database.OpenSession(false))
            {
                // The pairs are committed before the map from DNA library ID to pair ID is
                // returned.
                var pairIdsByDnaLibId = VcfFileDao.CreatePairs(session, VcfId, chromName, dnaLibIdsByGenotype);
                session.Commit();
                return pairIdsByDnaLibId;
            }
        }

        public void SaveCoverageTile(long pairId, string chromName, int genotypeOrderNo, CompressedCoverageBlock block)
        {
            covTilesToSave.AddLast(new CoverageTileInfo(pairId, chromName, block));
            if (covTilesToSave.Count > COV_COMMIT_LIMIT) {
                SaveCoverage();
            }
        }

        private void SaveCoverage()
        {
            using (var session = database.OpenSession(false))
            {
                foreach (var tile in covTilesToSave)
                {
                    // The table and transaction are passed to VcfFileDao separately from the
                    // session, along with VcfId and the tile's own pair ID.
                    VcfFileDao.SaveCoverageBin(session.Db, session.Txn, VcfId, tile.PairId, tile.Block.BinStart, tile.Block.Sum, tile.Block.Max, tile.Block.Bytes);
                }
                covTilesToSave.Clear();
                session.Commit();
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// An immutable record of one buffered SNP tile, holding the pair ID, the compressed block
        /// and the SNP count.
        /// </summary>
        public struct SnpTileInfo
        {
            public readonly long PairId;

            public readonly CompressedSnpBlock Block;

            public readonly int SnpCount;

            public SnpTileInfo(long pairId, CompressedSnpBlock block, int snpCount)
            {
                PairId = pairId;
                Block = block;
                SnpCount = snpCount;
            }
        }


        /// <summary>
        /// Holds a buffered coverage tile's pair ID and compressed block until SaveCoverage writes
        /// them.
        /// </summary>
        private readonly struct CoverageTileInfo
        {
            public readonly long PairId;

            public readonly CompressedCoverageBlock Block;

            public CoverageTileInfo(long pairId, string chromName, CompressedCoverageBlock block)
            {
                PairId = pairId;
                Block = block;
            }
        }
    }
}
