/*
 * Holds a set of compressed data blocks in one of two forms: live block objects, or one
 * concatenated byte array plus a BlockInfo per block (size, type, track id, offset). It converts
 * between the two. The constructor takes live blocks. Writing compresses them, packs their bytes
 * into BlockBytes and drops the objects. Reading restores only the infos and bytes, and blocks are
 * then rebuilt lazily through CompressedDataBlockFactory. GetAllBlocks builds every block.
 * GetBlockWithTrackId builds single blocks into a side cache until more than half of the total
 * bytes are built, then switches to the full array. Serialization goes through a versioned
 * EncoderDecoderLight with only version 0 registered.
 */
using NorveRel.Common;
using Qualara.Db;
using Qualara.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NorveRel.CompressedDataBlock
{
    public class DataBlocksPack
    {
        private const int CURRENT_VERSION = 0;

        private static readonly EncoderDecoderLight<DataBlocksPack> EncoderDecoder;

        /// <summary>
        /// Describes one block's slice of BlockBytes; infos built from uncompressed live blocks
        /// have BlockSize 0 and offset -1 until the pack is written.
        /// </summary>
        public struct BlockInfo
        {
            public int BlockSize;
            public CompressedDataBlockType Type;
            public NumId TrackId;
            // NOTE: Actually could do without this, since can be calculated from sizes of blocks
            public int BlockOffsetInBigArray;
        }

        protected BlockInfo[] BlockInfos;
        protected byte[] BlockBytes;
        /// <summary>
        /// Non-null means the live objects hold the data; null means BlockInfos and BlockBytes do,
        /// and blocks must be rebuilt from them.
        /// </summary>
        protected ICompressedDataBlock[] DataBlocks;
        /// <summary>
        /// Cache indexed like BlockInfos and filled by GetBlockWithTrackId; both setters reset it
        /// because a replaced array would no longer match its indices.
        /// </summary>
        private ICompressedDataBlock[] individuallyCreatedDataBlocks;

        static DataBlocksPack()
        {
            EncoderDecoder = new EncoderDecoderLight<DataBlocksPack>(CURRENT_VERSION);
            EncoderDecoder.Register(CURRENT_VERSION, EncodeToStreamV0, DecodeFromStreamV0);
        }

        public DataBlocksPack(IEnumerable<ICompressedDataBlock> dataBlocks = null)
        {
            if (dataBlocks != null)
            {
                ICompressedDataBlock[] dataBlocksArray = dataBlocks.ToArray();
                HashSet<NumId> trackIds = new HashSet<NumId>();
                foreach (ICompressedDataBlock dataBlock in dataBlocksArray)
                {
                    // Blocks with an invalid track id may repeat; only valid ids must be unique,
                    // so two blocks with the same valid id throw.
                    if (dataBlock.TrackId.IsValid)
                        if (!trackIds.Add(dataBlock.TrackId))
                            throw new Exception("DataBlocksPack ctor: track ids are not unique among data blocks");
                }
                SetDataBlocksArray(dataBlocksArray);
                // No compression happens here, so these infos carry size 0 and offset -1; real
                // sizes and offsets are set when the pack is written.
                SetBlockInfoArray(CreateBlockInfosFromDataBlocks(/*alsoCompressBlocks*/ false));
            }
            else
            {
                SetDataBlocksArray(null);
                SetBlockInfoArray(new BlockInfo[0]);
            }
        }

        /// <summary>
        /// Returns the internal array itself; before the first write its sizes are 0 and offsets
        /// -1.
        /// </summary>
        public BlockInfo[] GetBlocksInfo()
        {
            return BlockInfos;
        }

        /// <summary>
        /// Encoding compresses any live blocks and releases them, so afterwards GetAllBlocks yields
        /// newly built objects, not the ones passed in.
        /// </summary>
        public void WriteBytes(Stream outputStream)
        {
            EncoderDecoder.Encode(outputStream, this);
        }

        /// <summary>
        /// Decoding replaces the infos and bytes and discards any live or individually built
        /// blocks.
        /// </summary>
        public void ReadBytes(Stream inputStream)
        {
            EncoderDecoder.Decode(inputStream, this);
        }

        public void ReadBytes(byte[] bytes)
        {
            using (MemoryStream inputStream = new MemoryStream(bytes))
            {
                EncoderDecoder.Decode(inputStream, this);
            }
        }

        /// <summary>
        /// As an iterator, nothing runs until enumeration starts; the first enumeration builds all
        /// blocks, reuses ones already built individually, and then releases BlockBytes.
        /// </summary>
        public IEnumerable<ICompressedDataBlock> GetAllBlocks()
        {
            if (DataBlocks == null)
            {
                SetDataBlocksArray(CreateAllDataBlocksFromInfosAndBytes());
                BlockBytes = null;
            }
            // Two steps needded as DataBlocks array may have changed
            foreach (ICompressedDataBlock datBlock in DataBlocks)
                yield return datBlock;
        }

        /// <summary>
        /// Returns the first block whose track id matches, or null; in bytes mode only the matching
        /// block is built and cached.
        /// </summary>
        public ICompressedDataBlock GetBlockWithTrackId(NumId trackId)
        {
            if (DataBlocks != null)
            {
                foreach (ICompressedDataBlock dataBlock in DataBlocks)
                {
                    if (dataBlock.TrackId == trackId)
                        return dataBlock;
                }
            }
            else
            {
                for (int i = 0; i < BlockInfos.Length; ++i)
                {
                    if (BlockInfos[i].TrackId == trackId)
                    {
                        return CreateBlockIndividually(i);
                    }
                }
            }
            return null;
        }

        private void SetDataBlocksArray(ICompressedDataBlock[] dataBlocks)
        {
            DataBlocks = dataBlocks;
            individuallyCreatedDataBlocks = null;
        }

        private void SetBlockInfoArray(BlockInfo[] blockInfos)
        {
            BlockInfos = blockInfos;
            individuallyCreatedDataBlocks = null;
        }

        private ICompressedDataBlock[] CreateAllDataBlocksFromInfosAndBytes()
        {
            ICompressedDataBlock[] dataBlocks = new ICompressedDataBlock[BlockInfos.Length];
            for (int i = 0; i < BlockInfos.Length; ++i)
            {
                // Reusing cached objects keeps callers that already hold a block pointing at the
                // same instance after the switch.
                if (individuallyCreatedDataBlocks != null && individuallyCreatedDataBlocks[i] != null)
                    dataBlocks[i] = individuallyCreatedDataBlocks[i];
                else
                    dataBlocks[i] = CreateDataBlockFromInfo(BlockInfos[i]);
            }
            return dataBlocks;
        }

        /// <summary>
        /// Example: sizes 10, 30, 20 (total 60, half 30). Building index 1 gives 30, which is not
        /// above 30, so the pack stays individual. Building index 2 next gives 50 and switches to
        /// all blocks.
        /// </summary>
        private ICompressedDataBlock CreateBlockIndividually(int index)
        {
            if (individuallyCreatedDataBlocks == null)
                individuallyCreatedDataBlocks = new ICompressedDataBlock[BlockInfos.Length];
            if (individuallyCreatedDataBlocks[index] != null)
                return individuallyCreatedDataBlocks[index];
            // Creating the object #index
            ICompressedDataBlock result = individuallyCreatedDataBlocks[index] =
                CreateDataBlockFromInfo(BlockInfos[index]);
            // If most of the blocks are created, switch to "all blocks" model to save memory.
            int totalBlockSize = 0, individuallyCreatedBlockSize = 0;
            for (int i = 0; i < BlockInfos.Length; ++i)
            {
                int blockSize = BlockInfos[i].BlockSize;
                if (individuallyCreatedDataBlocks[i] != null)
                    individuallyCreatedBlockSize += blockSize;
                totalBlockSize += blockSize;
            }
            // If more than a half of the blocks are created, switch to "all blocks" mode
            if (individuallyCreatedBlockSize > totalBlockSize / 2)
            {
                SetDataBlocksArray(CreateAllDataBlocksFromInfosAndBytes());
                BlockBytes = null;
                // Same object as the cached one, since CreateAllDataBlocksFromInfosAndBytes reused
                // it.
                result = DataBlocks[index];
            }
            return result;
        }

        private ICompressedDataBlock CreateDataBlockFromInfo(BlockInfo blockInfo)
        {
            // Infos may come from a stream, so negative values are rejected before they reach
            // Array.Copy.
            if (blockInfo.BlockSize < 0 || blockInfo.BlockOffsetInBigArray < 0)
                throw new Exception(typeof(DataBlocksPack).Name +
                    ": Creating data block, block size and/or offset are invalid.");
            byte[] bytes = new byte[blockInfo.BlockSize];
            // A zero-size block gets an empty array without reading BlockBytes.
            if (blockInfo.BlockSize > 0)
                Array.Copy(BlockBytes, blockInfo.BlockOffsetInBigArray, bytes, 0, blockInfo.BlockSize);
            ICompressedDataBlock newBlock = CompressedDataBlockFactory.CreateDataBlock(blockInfo.Type);
            newBlock.TrackId = blockInfo.TrackId;
            newBlock.CompressedData = bytes;
            return newBlock;
        }

        /// <summary>
        /// Infos are built first because building them compresses each block; only then is
        /// CompressedData final. Concatenating in array order makes each computed offset match the
        /// block's position in BlockBytes.
        /// </summary>
        private void CompressDataBlocks()
        {
            using (MemoryStream outputStream = new MemoryStream())
            {
                BlockInfo[] newBlockInfos = CreateBlockInfosFromDataBlocks(/*alsoCompressBlocks*/ true);
                foreach (ICompressedDataBlock dataBlock in DataBlocks)
                {
                    outputStream.Write(dataBlock.CompressedData, 0, dataBlock.CompressedData.Length);
                }
                outputStream.Flush();
                BlockBytes = outputStream.ToArray();
                SetBlockInfoArray(newBlockInfos);
                SetDataBlocksArray(null);
            }
        }

        private BlockInfo[] CreateBlockInfosFromDataBlocks(bool alsoCompressBlocks)
        {
            BlockInfo[] newBlockInfos = new BlockInfo[DataBlocks.Length];
            // When not compressing, every size is 0, so all offsets stay at -1 to mark them as
            // unknown.
            int bigArrayPos = alsoCompressBlocks ? 0 : -1;
            for (int i = 0; i < DataBlocks.Length; ++i)
            {
                ICompressedDataBlock dataBlock = DataBlocks[i];
                int blockSize = 0;
                if (alsoCompressBlocks)
                {
                    dataBlock.Compress();
                    blockSize = dataBlock.CompressedData.Length;
                }
                newBlockInfos[i] = new BlockInfo()
                {
                    BlockSize = blockSize,
                    TrackId = dataBlock.TrackId,
                    Type = dataBlock.GetBlockType(),
                    BlockOffsetInBigArray = bigArrayPos
                };
                bigArrayPos += blockSize;
            }
            return newBlockInfos;
        }

        /// <summary>
        /// V0 layout: Int32 count, compressed lists of sizes, type bytes and track id values, then
        /// the length-prefixed concatenated block bytes.
        /// </summary>
        private static void EncodeToStreamV0(Stream outStr, DataBlocksPack source, int version)
        {
        // Compress blocks so that can write out their sizes
        if (source.DataBlocks != null)
            {
                source.CompressDataBlocks();
            }
            source.WriteBlockInfosV0(outStr);
            SerializationUtils.WriteBytesWithLengthPrefix(outStr, source.BlockBytes);
        }

        private static void DecodeFromStreamV0(Stream inStr, DataBlocksPack result, int version)
        {
            result.ReadBlockInfosV0(inStr);
            // Read after the infos, mirroring the write order.
            result.BlockBytes = SerializationUtils.ReadBytesWithLengthPrefix(inStr);
            result.SetDataBlocksArray(null);
        }

        private void WriteBlockInfosV0(Stream outStr)
        {
            SerializationUtils.WriteInt32(outStr, BlockInfos.Length);
            ListCompressor.Compress(outStr, BlockInfos.Select(x => x.BlockSize));
            // Types are stored as single bytes; ReadBlockInfosV0 converts them back with
            // Enum.ToObject.
            ListCompressor.Compress(outStr, BlockInfos.Select(x => (byte)x.Type));
            ListCompressor.Compress(outStr, BlockInfos.Select(x => x.TrackId.Value));
        }

        private void ReadBlockInfosV0(Stream inStr)
        {
            int count = SerializationUtils.ReadInt32(inStr);
            int[] sizes = ListCompressor.Decompress<int>(inStr).ToArray();
            byte[] types = ListCompressor.Decompress<byte>(inStr).ToArray();
            long[] trackids = ListCompressor.Decompress<long>(inStr).ToArray();
            // All three lists must have exactly the stored count, so a truncated or mismatched
            // stream throws instead of yielding partial infos.
            if (count < 0 || count != sizes.Length || count != types.Length || count != trackids.Length)
                throw new Exception(typeof(DataBlocksPack).Name +
                    ": Reading block infos, block count does not match the stored lists.");
            BlockInfo[] result = new BlockInfo[count];
            // Offsets are not stored but rebuilt from running sizes; for example, sizes 5, 0 and 7
            // give offsets 0, 5 and 5.
            int bigArrayPos = 0;
            for (int i = 0; i < count; ++i)
            {
                result[i] = new BlockInfo()
                {
                    BlockSize = sizes[i],
                    Type = (CompressedDataBlockType)Enum.ToObject(typeof(CompressedDataBlockType), types[i]),
                    TrackId = new NumId(trackids[i]),
                    BlockOffsetInBigArray = bigArrayPos
                };
                bigArrayPos += sizes[i];
            }
            SetBlockInfoArray(result);
        }

    }
}
