#region

using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Db;
using NorveRel.Ngs;
using Dao.Ngs;

#endregion

namespace NorveRel.SnpModels
{
    /// <summary>
    /// Tile of encoded variant calls for one genome sample, keyed by start position. DecodeAsStream
    /// picks the decoder from PloidFormat, then from UsingNewVcfTileCodec and IsHighRes.
    /// </summary>
    public class SnpTile : ITile, ISizeAware
    {
        /// <summary>
        /// Width of one position bin in the old diploid-only format; each run header counts bins,
        /// so a run count of 2 starts positions at 128000.
        /// </summary>
        public const int BINSIZE = 64000;

        public SnpPloidFormat PloidFormat { get; set; }

        /// <summary>
        /// Whether this tile is encoded with the new vcftile codec.
        /// </summary>
        public bool UsingNewVcfTileCodec { get; set; }

        /// <summary>
        ///     The Genome DnaID this tile belongs to.
        /// </summary>
        public NumId GenomeDnaId { get; set; }

        /// <summary>
        ///     DnaLibraryId Id to discriminate between different sample libraries.  This is a design feature, i.e. by allowing
        ///     for this
        ///     to be somewhat arbitrary allows a GenomeDNId to act like a skeleton where all snps for alot of different
        ///     sequencing runs
        ///     can occur.  Another use case might be compare SNP calls using bowtie2 vs a very strict alignment.  This is a
        ///     purposefully
        ///     unused 0 right now.
        /// </summary>
        public NumId DnaLibraryId { get; set; }

        /// <summary>
        ///     Only cares about positions, assume chromosome is equal.
        /// </summary>
        public int Pos { get; set; }

        public int? EndPos { get; set; }

        /// <summary>
        /// Total count of snps that are NOT indels. IOW SNPS that are nuceotide differences
        /// </summary>
        public int SnpCount { get; set; }

        /// <summary>
        ///     Type of tile.  True means high res (ie this probably came from a bowtie2 alignment where all SNPs
        ///     that are above a min threshold are kept and are are scored in a check box or fuzzy)
        ///     False means low res (IE this probably came from a PCR based strict alignment where only human interpretable
        ///     SNPs are
        ///     kept and subjected to a strict state machine.
        /// </summary>
        public bool IsHighRes { get; set; }

        /// <summary>
        /// Rebuilt by every DecodeAsStream call, and refilled by DecodeSnps only on high-res or
        /// new-codec paths; low-res old-codec decoding leaves it empty.
        /// </summary>
        public Dictionary<int, ByteString[]> Indels { get; set; }
        
        
        /// <summary>
        ///     Underlying encoded SNP Repersentation for this tile.  This repersents the time and space intensive
        ///     part of the Tile.
        /// </summary>
        public byte[] MemoryBlock { get; set; }

        /// <summary>
        /// Memory block holding the encoded head of this tile.
        /// </summary>
        public byte[] HeadMemoryBlock { get; set; }

        public SnpTile()
        {
            
        }

        /// <summary>
        /// Tiles built here are high-res by default; set IsHighRes to false afterwards for sampled
        /// tiles.
        /// </summary>
        public SnpTile(SnpPloidFormat snpPloids, bool usingVcfTileCodecNew = false)
        {
            PloidFormat = snpPloids;
            IsHighRes = true;
            UsingNewVcfTileCodec = usingVcfTileCodecNew;
        }

        /// <summary>
        /// A single block always means the old diploid-only layout, with no head block.
        /// </summary>
        public SnpTile(byte[] memoryBlock) : this(SnpPloidFormat.OldDiploidOnly)
        {
            MemoryBlock = memoryBlock;
        }
        
        /// <param name="headMemoryBlock"></param>
        /// <param name="memoryBlock"></param>
        /// <param name="usingVcfTileCodecNew"></param>
        public SnpTile(byte[] headMemoryBlock, byte[] memoryBlock, bool usingVcfTileCodecNew) : this(SnpPloidFormat.Multiploid, usingVcfTileCodecNew)
        {
            HeadMemoryBlock = headMemoryBlock;
            MemoryBlock = memoryBlock;
        }

        /// <summary>
        /// Reports the head block length when present, else the data block length, else a fixed 68
        /// bytes for an empty tile.
        /// </summary>
        public int EstimatedSizeBytes => HeadMemoryBlock?.Length ?? MemoryBlock?.Length ?? 68;

        private byte[] DecompressV0MemoryBlock(byte[] memoryBlock)
        {
            return TileFileManager.DecompressBytes(memoryBlock);
        }

        /// <summary>
        ///     Decodes the SNPs of this tile as a stream.
        /// </summary>
        /// <param name="nucRange"></param>
        /// <returns></returns>
        public IEnumerable<SnpModel> DecodeAsStream(Interval nucRange = null)
        {
            // Reset before any early exit so stale indels from an earlier decode never survive.
            Indels = new Dictionary<int, ByteString[]>();

            /*
             * We need to Get Indel Data to correctly decode SNPs
             *
             * This particular codec WILL shift many nucs right and if we chop off the
             * beginning of the tile we "forget" what the shift the position was, leading to the
             * wrong shift being read since we go around "sampling" nuc positions out of the
             * stream instead of actually reading them all the way through.
             *
             * So we MUST "decode" the whole tile if we want to get it right.
             */
            if (PloidFormat == SnpPloidFormat.Undefined) yield break;
            else
            {
                if (PloidFormat == SnpPloidFormat.OldDiploidOnly)
                {
                    var buffer = QualaraUtil.Decompress(MemoryBlock);

                    int bufferPos = 0;

                    // Each record is a 2-byte bin count and a 2-byte entry count, then that many
                    // 3-byte entries of one nucleotide byte plus a 2-byte position offset.
                    while (bufferPos < buffer.Length)
                    {
                        var insRunLen = System.BitConverter.ToInt16(buffer, bufferPos);
                        bufferPos += 2;

                        var diffRunLen = System.BitConverter.ToInt16(buffer, bufferPos);
                        bufferPos += 2;

                        // The bin count sets the base position for the first entry of this run
                        // only.
                        var curposBase = insRunLen * BINSIZE;

                        for (var j = 0; j < diffRunLen; j++)
                        {
                            var nucByte = buffer[bufferPos];
                            bufferPos++;

                            // Offsets are deltas from the previous position, so every entry must
                            // be read in order even when it falls outside the range.
                            var curpos = System.BitConverter.ToUInt16(buffer, bufferPos) + curposBase;
                            bufferPos += 2;

                            // Positions only ascend within a run, so the running base is chained
                            // into the next entry.
                            curposBase = curpos;

                            if (nucRange != null)
                            {
                                if (curpos < nucRange.Start)
                                    continue;

                                // Stopping here relies on positions ascending through the rest of
                                // the buffer; entries past End are never yielded.
                                if (curpos > nucRange.End)
                                    yield break;
                            }

                            yield return new SnpModel(curpos, nucByte, diploidFormat: true);
                        }
                    }
                }
                else
                {
                    // Multiploid and diploid tiles both go through the VCF tile codecs; each
                    // variant's own polyploid flag decides its output format.
                    var tileSnps = DecodeSnps(nucRange);

                    foreach (var mutation in tileSnps.Snps)
                    {
                        yield return new SnpModel(mutation.Pos, mutation.NucByte, diploidFormat: false)
                        {
                            RefIndex = mutation.Ref,
                            Dosage = mutation.Dosage,
                            IsIndel = mutation.IsIndel,
                            PloidFormat = mutation.IsPolyploid ? 4 : 2,
                            Phase = mutation.Phase,
                            SetRefFirstChar = mutation.RefByte
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Decodes the head and data blocks with the codec the tile was written with. Only the old
        /// codec's blocks are decompressed here first.
        /// </summary>
        public TileSnps DecodeSnps(Interval nucRange = null)
        {
            TileSnps tileSnps;
            if(UsingNewVcfTileCodec)
            {
                var head = NorveRel.Ngs.VcfTileCodecNew.VcfTileHead.DecodeFromBytes(HeadMemoryBlock);
                var tile = NorveRel.Ngs.VcfTileCodecNew.VcfTile.DecodeFromBytes(this.MemoryBlock);
                var lowRes = !IsHighRes;
                // Low-res tiles force a full decode because sampled streams cannot be entered
                // mid-tile.
                tileSnps = NorveRel.Ngs.VcfTileCodecNew.GetSnps(head, tile, tileHasSampledEntries: lowRes, nucRange: nucRange);
                Indels = tileSnps.Indels.ToDictionary(kv => kv.Key, kv=> kv.Value);
            } 
            else
            {
                var tileHead = VcfTilerCodec.DecodeHead(this.DecompressV0MemoryBlock(this.HeadMemoryBlock));
                var decompressedMemoryBlock = this.DecompressV0MemoryBlock(this.MemoryBlock);

                if (IsHighRes)
                {
                    tileSnps = VcfTilerCodec.DecodeTile(decompressedMemoryBlock, tileHead, nucRange: nucRange);
                    Indels = tileSnps.Indels.ToDictionary(kv => kv.Key, kv => kv.Value);
                }
                else
                    tileSnps = VcfTilerCodec.DecodeSampledTile(decompressedMemoryBlock, tileHead, nucRange: nucRange);
            }

            return tileSnps;
        }

        public static readonly IEqualityComparer<SnpTile> TILE_POS_COMPARER = new TilePosComparer();
        public TileKey CreateTileKey()
        {
            return new TileKey(GenomeDnaId, DnaLibraryId, Pos, Pos);
        }

        /// <summary>
        /// Tiles compare equal by position alone, so tiles of different genomes or libraries with
        /// the same Pos collide in sets and dictionaries.
        /// </summary>
        private class TilePosComparer : IEqualityComparer<SnpTile>
        {
            public bool Equals(SnpTile x, SnpTile y)
            {
                return x.Pos.Equals(y.Pos);
            }

            public int GetHashCode(SnpTile tile)
            {
                return tile.Pos;
            }
        }
    }
}
