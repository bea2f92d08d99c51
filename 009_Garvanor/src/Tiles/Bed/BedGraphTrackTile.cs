/*
 * Holds one bed-graph tile's data as a compressed block and its decompressed raw form, together
 * with the ids needed to fetch it. When a tile is built from a prototype, the requested status
 * decides which blocks carry over. Load fetches a block from the provider's DAO when the tile
 * holds none, and MergeBlock decompresses a block into RawBlock at most once. The positive and
 * negative rectangle accessors read the raw block's max and min lines.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Common.Axis;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.Bed;
using JetBrains.Annotations;

#endregion

namespace Garvanor.Tiles.Bed
{
    public class BedGraphTrackTile : TrackTile
    {
        public CompressedBedGraphTile CompressedBlock { get; private set; }
        public BedGraphTile RawBlock { get; private set; }
        public NumId TrackId { get; private set; }
        public NumId QuantRunId { get; private set; }
        public string OriginalMapName { get; private set; }

        public BedGraphTrackTile(NumId trackId, NumId quantRunId, string mapName,
                                 [NotNull] Interval nucRange, [CanBeNull] TrackTile prototype,
                                 TileStatus status) : base(nucRange, prototype, status)
        {
            TrackId = trackId;
            QuantRunId = quantRunId;
            OriginalMapName = mapName;
            PrepareTrackTile(prototype, status);
        }


        /// <summary>
        /// Without a bed-graph prototype the tile starts EMPTY, whatever status was asked for. The
        /// live statuses take both blocks and become READY only if a raw block came along.
        /// COMPRESSED and DISCARDED take just the compressed block, which drops the raw data, and
        /// they end DISCARDED when there is none. Unlisted statuses keep whatever the base
        /// constructor set.
        /// </summary>
        private void PrepareTrackTile([CanBeNull] TrackTile prototype, TileStatus status)
        {
            var proto = prototype as BedGraphTrackTile;

            if (proto == null)
            {
                Status = TileStatus.EMPTY;
                return;
            }

            switch (status)
            {
                case TileStatus.EMPTY:
                case TileStatus.LOADING:
                case TileStatus.READY:
                    InitializeFromPrototype(proto);
                    Status = RawBlock == null ? TileStatus.EMPTY : TileStatus.READY;
                    break;
                case TileStatus.COMPRESSED:
                case TileStatus.DISCARDED:
                    InitializeFromCompressedBlock(proto.CompressedBlock);
                    Status = CompressedBlock == null ? TileStatus.DISCARDED : TileStatus.COMPRESSED;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Acts only on a non-null block while no raw block exists, so the first merged block wins.
        /// A block with a null Buffer clears CompressedBlock and yields no raw data.
        /// </summary>
        public void MergeBlock(BedGraphTileProvider provider, CompressedBedGraphTile block)
        {
            if (block != null && RawBlock == null)
            {
                InitializeFromCompressedBlock(block);
                if (CompressedBlock != null)
                    RawBlock = BedGraphTile.Decompress(NucRange.Start, CompressedBlock.Buffer);
            }
        }

        public override void Load<T>(ITileProvider<T> provider, object userData, ICancellableTask token)
        {
            // The provider must be a BedGraphTileProvider; any other type throws
            // InvalidCastException.
            var p = (BedGraphTileProvider) (object) provider;
            CompressedBedGraphTile block = CompressedBlock;
            // A held compressed block is reused without a fetch. Otherwise the track id is tried
            // first, with the quant run plus map name as the fallback; with neither, block stays
            // null.
            if (block == null)
            {
                if (TrackId.IsValid)
                    block = p.BedGraphDao.LoadBlock(TrackId, NucRange.Start);
                else if (QuantRunId.IsValid && OriginalMapName != null)
                    block = p.BedGraphDao.LoadBlock(QuantRunId, "", OriginalMapName, NucRange.Start);
            }

            MergeBlock(p, block);

            // The tile becomes READY even when nothing was found, leaving RawBlock null.
            Status = TileStatus.READY;
        }

        private void InitializeFromCompressedBlock(CompressedBedGraphTile newTile)
        {
            if (newTile == null)
                return;

            CompressedBlock = newTile.Buffer == null ? null : newTile;
        }

        private void InitializeFromPrototype(BedGraphTrackTile prototype)
        {
            if (prototype == null)
                return;

            RawBlock = prototype.RawBlock;
            CompressedBlock = prototype.CompressedBlock;
        }

        public IEnumerable<IQuantRectangle> GetPosQuantRectanles()
        {
            // These return null, not an empty sequence, while no raw block is held, so callers
            // must check.
            return RawBlock == null ? null : RawBlock.MaxLines.Cast<IQuantRectangle>();
        }

        public IEnumerable<IQuantRectangle> GetNegQuantRectanles()
        {
            return RawBlock == null ? null : RawBlock.MinLines.Cast<IQuantRectangle>();
        }
    }
}
