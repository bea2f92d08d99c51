/*
 * Writes and reads length-prefixed blocks whose body may be GZip- or LZ4-compressed. The writer
 * callback fills a memory buffer, which is then compressed and framed. The reader callback
 * receives a memory stream that holds the decompressed body. ReadCompressedBlock consumes exactly
 * the header and the stored bytes, so several blocks can follow one another in one stream.
 */
using System;
using System.IO;
using K4os.Compression.LZ4;
using Qualara.Common;

namespace Qualara.IO.Block
{
    /// <summary>
    /// Blocks that carry their own compression: the format (Int16), the length of the stored bytes
    /// (Int32), then the bytes, which the writer fills and the reader reads back uncompressed.
    /// </summary>
    public static class CompressionUtils
    {
        public static void WriteCompressedBlock(Stream output, CompressionFormat format, Action<Stream> write)
        {
            byte[] raw;
            using (var mem = new MemoryStream())
            {
                // The body is buffered first because its stored length must be known before the
                // header is written.
                write(mem);
                raw = mem.ToArray();
            }
            byte[] stored;
            switch (format)
            {
                case CompressionFormat.None: stored = raw; break;
                case CompressionFormat.GZip: stored = QualaraUtil.Compress(raw); break;
                case CompressionFormat.LZ4: stored = LZ4Pickler.Pickle(raw); break;
                case CompressionFormat.LZ4_HC: stored = LZ4Pickler.Pickle(raw, LZ4Level.L09_HC); break;
                default: throw new ArgumentOutOfRangeException(nameof(format), format, null);
            }
            var header = new byte[6];
            // The header is six bytes in BitConverter's machine byte order: the format at offset 0
            // and the stored length at offset 2; a block storing 300 LZ4 bytes gives the LZ4 code,
            // then 300.
            Buffer.BlockCopy(BitConverter.GetBytes((short) format), 0, header, 0, 2);
            Buffer.BlockCopy(BitConverter.GetBytes(stored.Length), 0, header, 2, 4);
            output.Write(header, 0, header.Length);
            output.Write(stored, 0, stored.Length);
        }

        public static void ReadCompressedBlock(Stream input, Action<Stream> read)
        {
            var header = new byte[6];
            input.ReadBuffer(header);
            var format = (CompressionFormat) BitConverter.ToInt16(header, 0);
            var stored = new byte[BitConverter.ToInt32(header, 2)];
            input.ReadBuffer(stored);
            byte[] raw;
            switch (format)
            {
                case CompressionFormat.None: raw = stored; break;
                case CompressionFormat.GZip: raw = QualaraUtil.Decompress(stored); break;
                case CompressionFormat.LZ4:
                // Both LZ4 levels decode the same way; an empty body skips Unpickle and yields an
                // empty array.
                case CompressionFormat.LZ4_HC: raw = stored.Length == 0 ? new byte[0] : LZ4Pickler.Unpickle(stored); break;
                default: throw new InvalidDataException("Unknown block compression format " + format);
            }
            // The reader sees only this block's decompressed bytes, so it cannot run into the next
            // block.
            using (var mem = new MemoryStream(raw))
                read(mem);
        }
    }
}
