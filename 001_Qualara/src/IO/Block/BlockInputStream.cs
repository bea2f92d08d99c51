using System;
using System.IO;
using Qualara.Common;

namespace Qualara.IO.Block
{
    /// <summary>
    /// One block as its loader got it: the bytes, whether they are GZip-compressed, and the index
    /// of the last block (null or 0 when there are no more blocks).
    /// </summary>
    public class LoadedBlockInfo
    {
        public byte[] Bytes { get; }
        public bool IsCompressed { get; }
        public int? MaxBlockIndex { get; }

        public LoadedBlockInfo(byte[] bytes, bool isCompressed, int? maxBlockIndex)
        {
            Bytes = bytes;
            IsCompressed = isCompressed;
            MaxBlockIndex = maxBlockIndex;
        }
    }

    /// <summary>
    /// A read-only stream over blocks that are loaded one after the other by index, from 0 up to
    /// the last index the blocks report. Each block is loaded when the reading reaches it.
    /// </summary>
    public class BlockInputStream : Stream
    {
        private readonly Func<int, bool, LoadedBlockInfo> loadBlock;
        private readonly bool deleteAfterReading;
        private int nextIndex;
        private bool lastLoaded;
        private byte[] block = new byte[0];
        private int blockPosition;
        private long position;

        /// <param name="loadBlock">Loads the block of the given index; the flag asks the source to
        /// drop the block once it is handed over.</param>
        public BlockInputStream(Func<int, bool, LoadedBlockInfo> loadBlock, bool deleteAfterReading)
        {
            this.loadBlock = loadBlock ?? throw new ArgumentNullException(nameof(loadBlock));
            this.deleteAfterReading = deleteAfterReading;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            while (blockPosition >= block.Length)
            {
                if (lastLoaded)
                    return 0;
                var index = nextIndex++;
                var info = loadBlock(index, deleteAfterReading);
                var bytes = info?.Bytes ?? new byte[0];
                block = info != null && info.IsCompressed ? QualaraUtil.Decompress(bytes) : bytes;
                blockPosition = 0;
                lastLoaded = info?.MaxBlockIndex == null || index >= info.MaxBlockIndex.Value;
            }
            var n = Math.Min(count, block.Length - blockPosition);
            Array.Copy(block, blockPosition, buffer, offset, n);
            blockPosition += n;
            position += n;
            return n;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position
        {
            get => position;
            set => throw new NotSupportedException();
        }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
