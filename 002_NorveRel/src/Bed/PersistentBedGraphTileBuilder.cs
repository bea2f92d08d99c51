using System;
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Exceptions;
using Qualara.Db;
using NorveRel.Tiles;

namespace NorveRel.Bed {
    /// <summary>
    /// Builds tiles and persists them per map under one quant run. Each map name is resolved to a
    /// quant_pair id, which is cached for the life of the builder.
    /// </summary>
    public class PersistentBedGraphTileBuilder : PersistentBlockBuilder<BedRectangle, BedGraphTile, CompressedBedGraphTile> {
        public const int DEFAULT_BLOCKS_IN_MEMORY = 500;

        readonly NumId quantRunId;
        readonly string originalFilePath;
        readonly IDictionary<string, NumId> pairIds;

        public IBedGraphDaoInternal BedGraphDao{ get; set; }

        public PersistentBedGraphTileBuilder(NumId quantRunId, string originalFilePath, IBedGraphDaoInternal bedGraphDao, int maxBlocksInMemory = DEFAULT_BLOCKS_IN_MEMORY) 
            : base(64000, maxBlocksInMemory) {
            this.BedGraphDao = bedGraphDao;
            this.quantRunId = quantRunId;
            this.originalFilePath = originalFilePath;
            pairIds = new Dictionary<string, NumId>();
        }

        protected override void InsertBlocks(string mapName, IEnumerable<CompressedBedGraphTile> blocks) {
            BedGraphDao.InsertBlocks(ResolvePair(mapName), blocks);
        }

        protected override void UpdateBlocks(string mapName, IEnumerable<CompressedBedGraphTile> blocks) {
            BedGraphDao.UpdateBlocks(ResolvePair(mapName), blocks);
        }

        /// <summary>
        /// Uses the cached pair id when one exists. Otherwise it looks the pair up by run and map
        /// name, and creates it only when the run id is valid. Throws QualaraException when no valid id
        /// can be obtained.
        /// </summary>
        NumId ResolvePair(string mapName) {
            if (string.IsNullOrEmpty(mapName)) {
                // The map name is passed as the exception's parameter name, not as its message.
                throw new ArgumentNullException(mapName);
            }
            NumId quantPairId;
            if (pairIds.TryGetValue(mapName, out quantPairId)) {
                return quantPairId;
            }
            quantPairId = BedGraphDao.GetPairId(quantRunId, NumId.INVALID_ID, mapName);
            if (!quantPairId.IsValid) {
                if (quantRunId.IsValid) {
                    quantPairId = BedGraphDao.CreatePair(quantRunId, NumId.INVALID_ID, mapName);
                }
            }
            if (!quantPairId.IsValid) {
                throw new QualaraException("Could not create QUANT_PAIR_ID for " + mapName);
            }
            pairIds[mapName] = quantPairId;
            return quantPairId;
        }

        /// <summary>
        /// Loads through the run-level query, by file, map name and start position.
        /// </summary>
        protected override bool LoadBlock(string mapName, int startPos, out CompressedBedGraphTile result) {
            result = BedGraphDao.LoadBlock(quantRunId, originalFilePath, mapName, startPos);
            return result != null;
        }

        protected override int GetBlockStart(CompressedBedGraphTile block) {
            return block.Start;
        }

        protected override bool InsertItem(BedGraphTile tile, int nucPos, BedRectangle item) {
            return tile.Insert(item);
        }

        protected override CompressedBedGraphTile Compress(string mapName, int tileStartNucs, BedGraphTile tile) {
            return new CompressedBedGraphTile(tile);
        }

        /// <summary>
        /// The tile keeps the limits it was saved with (NaN where it had no value), not the 0 that
        /// decompressing starts from.
        /// </summary>
        protected override BedGraphTile Decompress(string mapName, int tileStartNucs, CompressedBedGraphTile compressedBlock) {
            BedGraphTile tile = BedGraphTile.Decompress(tileStartNucs, compressedBlock.Buffer);
            tile.MinValue = compressedBlock.MinValue;
            tile.MaxValue = compressedBlock.MaxValue;
            return tile;
        }

        protected override BedGraphTile CreateRawBlock(string mapName, int tileStartNucs) {
            return BedGraphTile.PrepareEmptyTile(tileStartNucs);
        }
    }
}
