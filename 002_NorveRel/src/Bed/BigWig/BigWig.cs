/*
 * Reads a bigWig file from a seekable stream and answers range queries with merged runs of values.
 * The constructor reads the main header, the chromosome B+ tree, the zoom headers and, when the
 * summary reports covered bases, the data R-tree index, in that order because the later readers
 * take offsets and counts from the header. A query maps the chromosome name to its file id, walks
 * the R-tree for leaf blocks overlapping the range, then decodes each block, inflating it when the
 * header gives a compression buffer size. All readers share the stream's position and seek before
 * reading, wrapping it in BinaryReaders that leave it open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JetBrains.Annotations;

namespace NorveRel.Bed.BigWig
{
    public class BigWig
    {
        /// <summary>
        /// Fields follow file order. The last four come from the summary record at SummaryOffset,
        /// not from the main header, and stay zero when that record is absent.
        /// </summary>
        private struct BigWigHeader
        {
            internal const uint BIGWIG_MAGIC = 0x888FFC26;
            internal const uint BIGBED_MAGIC = 0x8789F2EB;
            internal const uint CIRTREE_MAGIC = 0x78ca8c91;
            internal const uint IDX_MAGIC = 0x2468ACE0;

            public uint Magic;                  /* magic for validation */
            public ushort Version;              /* version */
            public ushort ZoomLevelsCount;      /* number of zoom levels */
            public Int64 ChromosomeTreeOffset;  /* chromosome B+ tree offset */
            public Int64 BlockDataOffset;       /* data block offset */
            public Int64 BlockTreeIndexOffset;  /* R+ tree offset */
            public ushort fieldCount;         /* number of fields for AutoSql format */
            public ushort definedFieldCount;  /* number of these fields that have definition */
            public Int64 sqlOffset;           /* byte offset to Extension Sql definition or 0 if no definition */
            public Int64 SummaryOffset;       /* byte offset to summary record (or 0 if missing) */
            public int CompressionBufferSize; /* decompression buffer size (uncompressed mode is 0) */
            public Int64 reserved;           /* for future expansion - all zeros for now */
            public Int64 nBasesCovered;      /* number of base with valid data */
            public double MinVal;              /* minimum data value  (only valid if header.nBasesCovered > 0)*/
            public double MaxVal;              /* maximum data value  (only valid if header.nBasesCovered > 0)*/
            public double SumData;             /* sum of data values  (only valid if header.nBasesCovered > 0)*/
            public double SumSquared;          /* sum of squared data values  (only valid if header.nBasesCovered > 0)*/
        };

        /// <summary>
        /// Defines structure for RTree index.
        /// </summary>
        public class RTreeHeader
        {
            public int BlockSize;     /* Max number of children per block */
            public Int64 nItems;     /* number of equal-sized items to index      */
            /* The item properties for the tree                       */
            public int ChrIdxStart;   /* id of the first chromosome     */
            public int BaseStart;     /* First base of the first item.  */
            public int ChrIdxEnd;     /* id of the last chromosome      */
            public int BaseEnd;       /* last base of the last item     */
            public Int64 IdxSize;     /* total size of the R+ tree index in bytes */
            public int nItemsPerSlot; /* number of real data items stored per slot, last few slots might have less items. */
            public Int64 RootOffset;  /* stream offset of the RTree root block */

            public RTreeNode Root;    /* RTree root block node */
        };

        /// <summary>
        /// Defines structure for a child entry of an RTree node.
        /// </summary>
        public struct RTreeNodeHeader
        {
            public int ChrIdxStart;   /* id of the first chromosome     */
            public int BaseStart;     /* First base of the first item.  */
            public int ChrIdxEnd;     /* id of the last chromosome      */
            public int BaseEnd;       /* last base of the last item     */
            public Int64 DataOffset;  /* stream offset of the data block or child node */
            public Int64 x_size;      /* data block size for leaf */
            public RTreeNode x_child; /* child node for non-leaf */
        }

        /// <summary>
        /// Defines location and size of a data block.
        /// </summary>
        public struct BlockInfo
        {
            public Int64 Offset;
            public Int64 Size;
        }

        /// <summary>
        /// Defines structure for zoom header. It contains data offset, zoom level and pointer to RTree structure.
        /// </summary>
        private class ZoomHeader
        {
            public int Level;       /* zoom level (number of bases repesented by two adjacent values) */
            public Int64 DataOffset;  /* stream offset of the first data block */
            public Int64 IndexOffset; /* stream offset of the RTree index */
            public RTreeHeader[] idx;
        };

        /// <summary>
        /// Defines structure for info about chromosome. It contains chromosome name and its length.
        /// </summary>
        public struct ChromosomeInfo
        {
            /// <summary>
            /// Gets a chromosome's name.
            /// </summary>
            public string ChromName;

            /// <summary>
            /// Gets a chromosome's length (bp).
            /// </summary>
            public Int64 Length;
        };

        /// <summary>
        /// Used to contain BigWig file.
        /// </summary>
        private Stream bigWigStream = null;           /* Associated stream */
        private BigWigHeader header;                  /* BigWig header */
        /// <summary>
        /// Index of the data blocks, filled in the constructor when the summary counts covered
        /// bases and otherwise on the first GetBlocksInfo call.
        /// </summary>
        private RTreeHeader dataRTree = null;         /* Zoom R tree index */
        /// <summary>
        /// Indexed by the id stored in each chromosome tree entry, not by the entries' order in the
        /// tree.
        /// </summary>
        private ChromosomeInfo[] chromosomes;         /* Chromosome information */
        ZoomHeader[] ZoomHeaders;                     /* Zoom header information */
        private long zoomHeadersOffset;               /* Stream offset of the zoom headers */

        /// <summary>
        /// Associates BigWig engine to the stream.
        /// </summary>
        /// <param name="bwFile">Stream of an opened bigwig file.</param>
        public BigWig(Stream bwFile)
        {
            bigWigStream = bwFile;

            // Every reader seeks to absolute offsets, so a stream that cannot seek is refused up
            // front.
            if (bigWigStream == null || !bigWigStream.CanSeek)
                throw new BigWigException("Invalid BigWig stream");

            // The header must come first, because the chromosome and zoom readers use its offsets
            // and counts.
            if (!ReadHeader())
                throw new BigWigException("Invalid BigWig header");

            if (!ReadChromList())
                throw new BigWigException("Invalid chromosomes block");

            if (!ReadZoomHeader())
                throw new BigWigException("Invalid Zoom header");

            // Without covered bases, the index is left for GetBlocksInfo to load on demand. Offset
            // 0 selects the header's BlockTreeIndexOffset.
            if (header.nBasesCovered > 0)
            {
                dataRTree = bwReadIndex(0);
                if (dataRTree == null)
                    throw new BigWigException("Invalid index of data blocks");
            }
        }

        private bool ReadChromList()
        {
            // Offset 0 means the file has no chromosome tree, which makes construction fail.
            if (header.ChromosomeTreeOffset == 0)
                return false;

            bigWigStream.Seek(header.ChromosomeTreeOffset, SeekOrigin.Begin);

            using (var br = new BinaryReader(bigWigStream, Encoding.UTF8, true))
            {
                if (br.ReadUInt32() != BigWigHeader.CIRTREE_MAGIC)
                    return false;

                /* The chromosome Id to place in the block instead of the chromosome name. */
                uint blockSize = br.ReadUInt32();
                // keySize is the fixed width of every name slot; a shorter name is padded with
                // zero bytes.
                uint keySize = br.ReadUInt32();
                uint valSize = br.ReadUInt32();
                // The name width and item count are checked against the stream length before
                // itemCount sizes the array, which keeps the allocation within the file size.
                Int64 itemCount = br.ReadInt64();

                /* Every key and every item occupies bytes of the stream */
                if (keySize > bigWigStream.Length || itemCount < 0 || itemCount > bigWigStream.Length)
                    return false;

                /* reserved for future expansion */
                /* Reserve 64 bits so the startChromIx,startBase,endChromIx,endBase are
                 * cache efficient.  (Especially since this is read for bbiOverlapBlocks). */
                UInt32 reserved32 = br.ReadUInt32();

                /* Allocate memory for chromosome list */
                chromosomes = new ChromosomeInfo[itemCount];

                UInt32 reserved32b = br.ReadUInt32(); /* slower touch last page first. */

                /* Check block size */
                if (readChromBlock(br, keySize) != itemCount)
                    return false;

            }


            // Reaching here means the tree's leaves together listed exactly itemCount entries.
            return true;
        }

        /// <summary>
        /// Gets a list with information about chromosomes.
        /// </summary>
        /// <returns>Returns an array of <see cref="ChromosomeInfo"/> containing information about chromosomes and their length.</returns>
        public ChromosomeInfo[] GetChromosomeList()
        {
            // Returns the internal array itself. Ids never listed in the tree keep a null name and
            // zero length.
            return chromosomes;
        }

        /// <summary>
        /// Returns index of chromosome by its name or -1 if chromosome was not found.
        /// </summary>
        /// <param name="chrom">Name of chromosome.</param>
        /// <returns>Returns index of chromosome.</returns>
        public int GetChromosomeIndex(string chrom)
        {
            if (chrom == null)
                return -1;

            // Linear, case-sensitive ordinal comparison; the first matching id wins, and -1 means
            // null or an unknown name.
            for (int i = 0; i < chromosomes.Length; i++)
                if (chrom == chromosomes[i].ChromName)
                    return i;

            return -1;
        }

        /// <summary>
        /// Reads a chromosome block. Processes always multiple blocks in inner recursion
        /// </summary>
        /// <param name="br">Input stream reader of an opened bigwig file.</param>
        /// <param name="keySize">Size of a key block (chromosome name block).</param>
        private int readChromBlock(BinaryReader br, uint keySize)
        {
            int itemCount = 0;

            // Each node starts with an isLeaf byte and a reserved byte. Leaves hold chromosome
            // entries, while other nodes hold child offsets, and the return value counts the leaf
            // entries found beneath.
            byte isLeaf = br.ReadByte();
            byte reserved = br.ReadByte();
            if (isLeaf > 0)
                itemCount = readChromLeaf(br, keySize);
            else
                itemCount = readChromNonLeaf(br, keySize);

            return itemCount;
        }

        /// <summary>
        /// Reads a leaf of a block
        /// </summary>
        /// <param name="br">Input stream reader of an opened bigwig file.</param>
        /// <param name="chromNameLength">Size of block with a chromosome name.</param>
        private int readChromLeaf(BinaryReader br, UInt32 chromNameLength)
        {
            UInt16 count = br.ReadUInt16();
            for (int i = 0; i < count; i++)
            {
                // Each leaf entry is keySize name bytes, a uint32 id and a uint32 length. The name
                // is cut at the first zero byte, or takes the whole slot if there is none.
                byte[] nameBuff = br.ReadBytes((int)chromNameLength);
                int ii = 0;
                while (ii < nameBuff.Length && nameBuff[ii] != 0)
                    ii++;

                UInt32 id = br.ReadUInt32();
                // The id places the entry in the array, so an id at or beyond itemCount stops the
                // read with an exception rather than a false return.
                if (id >= chromosomes.Length)
                    throw new BigWigException("Invalid chromosomes block");
                chromosomes[id].ChromName = Encoding.UTF8.GetString(nameBuff, 0, ii);
                chromosomes[id].Length = br.ReadUInt32();
            }
            return count;
        }

        /// <summary>
        /// Reads a non-leaf of a block
        /// </summary>
        /// <param name="br">Input stream reader of an opened bigwig file.</param>
        /// <param name="keySize">Size of a key block (chromosome name block).</param>
        private int readChromNonLeaf(BinaryReader br, uint keySize)
        {
            UInt16 count = br.ReadUInt16();
            int total = 0;
            // A child entry is a key followed by an 8-byte offset, so Position + keySize lands on
            // the first offset. Recursing into a child moves the stream, hence the seek back
            // before each entry. With keySize 4 and the count ending at P, the offsets sit at P+4,
            // P+16 and P+28.
            long pos = bigWigStream.Position + keySize;
            for (int i = 0; i < count; i++)
            {
                /* Seek to next key/value pair */
                bigWigStream.Seek(pos, SeekOrigin.Begin);

                long index = br.ReadInt64();

                bigWigStream.Seek(index, SeekOrigin.Begin);
                total += readChromBlock(br, keySize);

                pos += sizeof(Int64) + keySize;
            }
            return total;
        }

        /// <summary>
        /// Reads BigWig header
        /// </summary>
        /// <returns>Result of operation. True is OK, False otherwise</returns>
        private bool ReadHeader()
        {
            using (var br = new BinaryReader(bigWigStream, Encoding.UTF8, true))
            {
                // A wrong magic returns false before any header field is set.
                uint magic = br.ReadUInt32();
                if (magic != BigWigHeader.BIGWIG_MAGIC)
                    return false;

                header = new BigWigHeader();

                header.Version = br.ReadUInt16();                    /* version */
                header.ZoomLevelsCount = br.ReadUInt16();            /* number of zoom levels */
                header.ChromosomeTreeOffset = br.ReadInt64();        /* chromosome B+ tree offset */
                header.BlockDataOffset = br.ReadInt64();             /* data block offset */
                header.BlockTreeIndexOffset = br.ReadInt64();        /* R+ tree offset */
                header.fieldCount = br.ReadUInt16();                 /* number of fields for AutoSql format */
                header.definedFieldCount = br.ReadUInt16();          /* number of these fields that have definition */
                header.sqlOffset = br.ReadInt64();                   /* byte offset to Extension Sql definition or 0 if no definition */
                header.SummaryOffset = br.ReadInt64();               /* byte offset to summary record (or 0 if missing) */
                header.CompressionBufferSize = br.ReadInt32();       /* decompression buffer size (uncompressed mode is 0) */
                header.reserved = br.ReadInt64();                   /* for future expansion - all zeros for now */
                zoomHeadersOffset = bigWigStream.Position;          /* zoom headers follow the main header */

                // Seeking to the summary moves the stream, which is why the zoom offset is taken
                // just before. Without a summary, nBasesCovered stays 0, so the constructor defers
                // loading the index.
                if (header.SummaryOffset > 0)
                {
                    bigWigStream.Seek(header.SummaryOffset, SeekOrigin.Begin);

                    header.nBasesCovered = br.ReadInt64();           /* number of base with valid data */
                    header.MinVal = br.ReadDouble();                   /* minimum data value  (only valid if header.nBasesCovered > 0)*/
                    header.MaxVal = br.ReadDouble();                   /* maximum data value  (only valid if header.nBasesCovered > 0)*/
                    header.SumData = br.ReadDouble();                  /* sum of data values  (only valid if header.nBasesCovered > 0)*/
                    header.SumSquared = br.ReadDouble();               /* sum of squared data values  (only valid if header.nBasesCovered > 0)*/

                }
            }

            return true;
        }

        /// <summary>
        /// Gets data as an enumerable of <see cref="BedGraphRect"/>.
        /// </summary>
        /// <returns>Returns an array of <see cref="BedGraphRect"/>. If data was not found the it returns null.</returns>
        /// <param name="chrom">Name of chromosome.</param>
        /// <param name="start">Start position of the data in chromosome.</param>
        /// <param name="end">End position of the data in chromosome.</param>
        [CanBeNull]
        public IEnumerable<BedGraphRect> GetIntervals(string chrom, int start, int end)
        {
            // Null means an unknown chromosome, no readable index, or no overlapping block under a
            // non-leaf root. Otherwise the sequence is lazy and reads the stream only as it is
            // enumerated, so it should be consumed before other calls on this object move the
            // shared position.
            int numId = GetChromosomeIndex(chrom);
            if (numId == -1)
                return null;

            BlockInfo[] bis = GetBlocksInfo(numId, start, end);
            if (bis == null)
                return null;

            return UncompressBlock(bis, numId, start, end);
        }

        [CanBeNull]
        public BlockInfo[] GetBlocksInfo(string chrom, int start, int end)
        {
            int numId = GetChromosomeIndex(chrom);
            if (numId == -1)
                return null;

            return GetBlocksInfo(numId, start, end);
        }

        [CanBeNull]
        public BlockInfo[] GetBlocksInfo(int chromosomeId, int start, int end)
        {
            if (chromosomeId == -1)
                return null;

            if (dataRTree == null)
            {
                // On-demand load of the index header; the bwGetRTreeNode(0) call below then falls
                // back to this header's RootOffset.
                dataRTree = readRTreeIdx(header.BlockTreeIndexOffset);
                if (dataRTree == null)
                    return null;
            }

            if (dataRTree.Root == null)
                dataRTree.Root = bwGetRTreeNode(0);

            if (dataRTree.Root == null)
                return null;

            return WalkRTreeNodes(dataRTree.Root, chromosomeId, start, end);
        }

        private BlockInfo[] WalkRTreeNodes(RTreeNode root, int chromosomeId, int start, int end)
        {
            if (root.IsLeaf > 0)
                return (OverlapsLeaf(root, chromosomeId, start, end));

            return (OverlapsNonLeaf(root, chromosomeId, start, end));
        }

        private BlockInfo[] OverlapsNonLeaf(RTreeNode node, int chromosomeId, int start, int end)
        {
            BlockInfo[] res = null;
            for (int i = 0; i < node.Children.Length; i++)
            {
                RTreeNodeHeader data = node.Children[i];
                // A child spans from (ChrIdxStart, BaseStart) to (ChrIdxEnd, BaseEnd). It is
                // skipped when the chromosome lies outside that span, when it starts at or after
                // end on its first chromosome, or when it ends at or before start on its last. For
                // a child covering chr 2 100..200, query [200,300) on chr 2 is skipped but
                // [150,250) descends.
                if (chromosomeId < data.ChrIdxStart || chromosomeId > data.ChrIdxEnd)
                    continue;

                if (chromosomeId == data.ChrIdxStart && data.BaseStart >= end)
                    continue;

                if (chromosomeId == data.ChrIdxEnd && data.BaseEnd <= start)
                    continue;

                // The child node is read from DataOffset when none is attached.
                if (data.x_child == null)
                    data.x_child = bwGetRTreeNode(data.DataOffset);

                if (data.x_child == null)
                    return null;

                /* Ask recursively for data */
                BlockInfo[] val = (data.x_child.IsLeaf > 0) ? OverlapsLeaf(data.x_child, chromosomeId, start, end) :
                                         OverlapsNonLeaf(data.x_child, chromosomeId, start, end);
                // Results are concatenated in child order, and a null or empty side leaves the
                // other unchanged. Null is returned only when no child produced an array at all.
                if (val == null)
                    continue;

                /* Big WIG - segment expansion - use previous results */
                if (res == null)
                    res = val;
                else
                if (res.Length == 0)
                    res = val;
                else
                if (val.Length != 0)
                {
                    BlockInfo[] val2 = new BlockInfo[res.Length + val.Length];
                    res.CopyTo(val2, 0);
                    val.CopyTo(val2, res.Length);
                    res = val2;
                }

            }

            return (res);
        }

        private BlockInfo[] OverlapsLeaf(RTreeNode node, int chromosomeId, int start, int end)
        {
            // Applies the same overlap test as the non-leaf walk and returns the offset and stored
            // size of each kept data block, possibly as an empty array.
            List<BlockInfo> res = new List<BlockInfo>(node.Children.Length);

            for (int i = 0; i < node.Children.Length; i++)
            {
                RTreeNodeHeader data = node.Children[i];
                if (chromosomeId < data.ChrIdxStart || chromosomeId > data.ChrIdxEnd)
                    continue;

                if (chromosomeId == data.ChrIdxStart && data.BaseStart >= end)
                    continue;

                if (chromosomeId == data.ChrIdxEnd && data.BaseEnd <= start)
                    continue;

                BlockInfo bi = new BlockInfo
                {
                    Offset = data.DataOffset,
                    Size = data.x_size
                };

                res.Add(bi);
            }

            return (res.ToArray());
        }

        /// <summary>
        /// Joins runs across block boundaries: a run ending exactly where the next begins, with the
        /// same value, is extended. For example, [100,150) 2.0 ending one block and [150,180) 2.0
        /// starting the next yield a single [100,180) 2.0. EndNuc -1 marks that no run is pending
        /// yet.
        /// </summary>
        public IEnumerable<BedGraphRect> UncompressBlock(IEnumerable<BlockInfo> blocks, int chromosomeId, int start, int end)
        {
            if (blocks == null)
                yield break;

            BedGraphRect last = new BedGraphRect
            {
                EndNuc = -1
            };

            foreach (var block in blocks)
            {
                IEnumerable<BedGraphRect> currentBlock = UncompressBlock(block, chromosomeId, start, end);
                foreach (var interval in currentBlock)
                {
                    if (last.EndNuc > 0)
                    {
                        if (last.Value == interval.Value && last.EndNuc == interval.StartNuc)
                        {
                            // A new rect is built instead of changing last, which may be an object
                            // already handed out by the inner sequence.
                            last = new BedGraphRect
                            {
                                StartNuc = last.StartNuc,
                                EndNuc = interval.EndNuc,
                                Value = interval.Value
                            };

                            continue;
                        }

                        yield return last;
                    }

                    last = interval;
                }
            }

            // Flushes the final pending run.
            if (last.EndNuc > 0)
                yield return last;
        }

        public IEnumerable<BedGraphRect> UncompressBlock(BlockInfo block, int chromosomeId, int start, int end)
        {
            // A zero offset or size is treated as no block.
            if (block.Offset == 0 || block.Size == 0)
                yield break;

            // seek to start of block
            if (bigWigStream.Seek(block.Offset, SeekOrigin.Begin) != block.Offset)
                yield break;

            Stream uncompressedStream = bigWigStream;
            // In a compressed file the two skipped bytes are the zlib header, since DeflateStream
            // reads raw deflate data. leaveOpen keeps the file stream usable after the inflater is
            // disposed.
            if (header.CompressionBufferSize > 0)
            {
                bigWigStream.Seek(block.Offset + 2, SeekOrigin.Begin);
                uncompressedStream = new System.IO.Compression.DeflateStream(bigWigStream, System.IO.Compression.CompressionMode.Decompress, true);
            }

            using (var br = new BinaryReader(uncompressedStream, Encoding.ASCII, true))
            {
                // A section belonging to another chromosome yields nothing.
                if (br.ReadInt32() != chromosomeId)
                    yield break;

                // Section header fields in file order: start, end, step, span, type, a reserved
                // byte and the item count.
                int blockStart = br.ReadInt32();
                int blockEnd = br.ReadInt32();
                int blockItemStep = br.ReadInt32();
                int blockSpan = br.ReadInt32();
                byte blockType = br.ReadByte();
                byte reserved = br.ReadByte();
                UInt16 blockItemsCount = br.ReadUInt16();

                // For type 3 the start moves back one step, because each item adds the step before
                // using it. Start 1000, step 10 and span 5 give [1000,1005), [1010,1015) and so
                // on.
                if (blockType == 3)
                    blockStart -= blockItemStep;

                int lastStartInterval = 0;
                int lastEndInterval = 0;
                float lastValueInterval = 0.0f;

                for (int i = 0; i < blockItemsCount; i++)
                {
                    int startInterval = 0;
                    int endInterval = 0;
                    float valueInterval = 0.0f;

                    // Type 1 items carry start, end and value. Type 2 items carry start and value,
                    // with end at start plus span. Type 3 items carry only a value. Any other type
                    // reads nothing per item, so the section yields nothing. Values are 4-byte
                    // floats.
                    switch (blockType)
                    {
                        case 1:
                            startInterval = br.ReadInt32();
                            endInterval = br.ReadInt32();
                            valueInterval = br.ReadSingle();
                            break;
                        case 2:
                            startInterval = br.ReadInt32();
                            endInterval = startInterval + blockSpan;
                            valueInterval = br.ReadSingle();
                            break;
                        case 3:
                            blockStart += blockItemStep;
                            startInterval = blockStart;
                            endInterval = startInterval + blockSpan;
                            valueInterval = br.ReadSingle();
                            break;
                        default:
                            continue;
                    }

                    // Keeps only items overlapping the half-open query range [start, end).
                    if (startInterval >= end || endInterval <= start)
                        continue;

                    // lastEndInterval 0 means no run is pending. Touching items of equal value
                    // merge: (100,110,1.0), (110,120,1.0), (120,130,2.0) yield [100,120) 1.0 and
                    // then [120,130) 2.0.
                    if (lastEndInterval != 0)
                    {

                        if (valueInterval == lastValueInterval && lastEndInterval == startInterval)
                            lastEndInterval = endInterval;
                        else
                        {
                            yield return new BedGraphRect
                            {
                                StartNuc = lastStartInterval,
                                EndNuc = lastEndInterval,
                                Value = lastValueInterval
                            };

                            lastStartInterval = startInterval;
                            lastEndInterval = endInterval;
                            lastValueInterval = valueInterval;
                        }
                    }
                    else
                    {
                        lastStartInterval = startInterval;
                        lastEndInterval = endInterval;
                        lastValueInterval = valueInterval;
                    }
                }

                if (lastEndInterval != 0)
                    yield return new BedGraphRect
                    {
                        StartNuc = lastStartInterval,
                        EndNuc = lastEndInterval,
                        Value = lastValueInterval
                    };

            }

            // The inflater is disposed only when the loop has run to its end.
            if (header.CompressionBufferSize > 0)
                uncompressedStream.Dispose();
        }

        private RTreeHeader readRTreeIdx(long offset)
        {
            // Offset 0 falls back to the header's BlockTreeIndexOffset.
            bigWigStream.Seek(offset > 0 ? offset : header.BlockTreeIndexOffset, SeekOrigin.Begin);

            using (var br = new BinaryReader(bigWigStream, Encoding.UTF8, true))
            {

                if (br.ReadUInt32() != BigWigHeader.IDX_MAGIC)
                    return null;

                RTreeHeader hdr = new RTreeHeader
                {
                    BlockSize = br.ReadInt32(),
                    nItems = br.ReadInt64(),
                    ChrIdxStart = br.ReadInt32(),
                    BaseStart = br.ReadInt32(),
                    ChrIdxEnd = br.ReadInt32(),
                    BaseEnd = br.ReadInt32(),
                    IdxSize = br.ReadInt64(),
                    nItemsPerSlot = br.ReadInt32()
                };
                // Skips a reserved 4-byte field. The root node begins right after it, so the
                // current position becomes RootOffset.
                br.ReadInt32();
                hdr.RootOffset = bigWigStream.Position;


                return (hdr);
            }
        }

        private RTreeHeader bwReadIndex(long offset)
        {
            // Reads the index header, then its root node; a null from either step makes the whole
            // index null.
            RTreeHeader r = readRTreeIdx(offset);
            if (r == null)
                return null;

            r.Root = bwGetRTreeNode(r.RootOffset);
            if (r.Root == null)
                return null;

            return r;
        }

        public class RTreeNode
        {
            public byte IsLeaf;    /* is this a leaf or internal node (x_child refers here) */
            public RTreeNodeHeader[] Children;
        }

        /// <summary>
        /// Offset 0 falls back to dataRTree.RootOffset, so that form needs the index header loaded
        /// first. A node is an isLeaf byte, a reserved byte and a ushort count, then for each child
        /// four int32 bounds and an int64 offset, plus an int64 size in leaves: 32 bytes per leaf
        /// entry and 24 otherwise. Children are not followed here.
        /// </summary>
        private RTreeNode bwGetRTreeNode(long rootOffset)
        {
            /* Seek file */
            bigWigStream.Seek(rootOffset > 0 ? rootOffset : dataRTree.RootOffset, SeekOrigin.Begin);

            using (var br = new BinaryReader(bigWigStream, Encoding.UTF8, true))
            {

                RTreeNode node = new RTreeNode
                {
                    IsLeaf = br.ReadByte()
                };
                /* Read node */
                br.ReadByte(); /* reserved */
                ushort count = br.ReadUInt16();

                node.Children = new RTreeNodeHeader[count];

                for (int i = 0; i < count; i++)
                {
                    node.Children[i] = new RTreeNodeHeader
                    {
                        ChrIdxStart = br.ReadInt32(),
                        BaseStart = br.ReadInt32(),
                        ChrIdxEnd = br.ReadInt32(),
                        BaseEnd = br.ReadInt32(),
                        DataOffset = br.ReadInt64()
                    };

                    if (node.IsLeaf > 0)
                        node.Children[i].x_size = br.ReadInt64(); /* or child data size for leaf */
                }

                /* return result */
                return node;
            }
        }

        /// <summary>
        ///Reads Zoom headers. 
        /// </summary>
        /// <returns>Result of operation. True is OK, False otherwise</returns>
        private bool ReadZoomHeader()
        {
            // Reads only once; later calls return true at once.
            if (ZoomHeaders != null)
                return true;

            bigWigStream.Seek(zoomHeadersOffset, SeekOrigin.Begin);

            using (var br = new BinaryReader(bigWigStream, Encoding.UTF8, true))
            {

                // Each zoom entry is an int32 level, 4 reserved bytes, then data and index
                // offsets, read from the position right after the main header.
                ZoomHeaders = new ZoomHeader[header.ZoomLevelsCount];

                for (int i = 0; i < header.ZoomLevelsCount; i++)
                {
                    ZoomHeaders[i] = new ZoomHeader
                    {
                        Level = br.ReadInt32()
                    };
                    br.ReadUInt32(); /* reserved */
                    ZoomHeaders[i].DataOffset = br.ReadInt64();
                    ZoomHeaders[i].IndexOffset = br.ReadInt64();
                }
            }

            return true;
        }
    }
}
