/*
 * Registers, under a format number, how SamRecord values are turned into bytes and back. It
 * exposes static Compress and Decompress delegates that are built once from that registration.
 * Format 1 writes a record with WriteToStream and reads it back from a byte offset with
 * ReadFromStreamV1.
 */
using System;
using System.IO;
using System.Linq;
using Qualara.IO.Block;

namespace NorveRel.Bam
{
    public class SamRecordCodec : CodecSelector<SamRecord>
    {
        private const int SAM_COMPRESSION_V1 = 1;

        private const int SAM_COMPRESSION_LEGACY = 0;

        public const string SAM_ENTRY_TAG = "SamRecord";

        /// <summary>
        /// The lambda reads DecompressInternal only when invoked, so it sees the value the static
        /// constructor assigns after the field initializers run.
        /// </summary>
        public static readonly Func<byte[], SamRecord> Decompress = b => DecompressInternal(SAM_COMPRESSION_LEGACY, b);

        private static readonly Func<int, byte[], SamRecord> DecompressInternal;

        public static readonly Func<SamRecord, byte[]> Compress;

        public SamRecordCodec()
            : base(SAM_ENTRY_TAG)
        {
            RegisterCodec(SAM_COMPRESSION_V1, samEntry =>
            {
                using (var ms = new MemoryStream())
                {
                    samEntry.WriteToStream(ms);
                    return ms.ToArray();
                }
            }, (samEntryEmpty, bytes, offset) =>
            {
                using (var ms = new MemoryStream(bytes))
                {
                    var ret = new SamRecord();
                    // Reading starts at offset, so the bytes before it are skipped.
                    ms.Position = offset;
                    ret.ReadFromStreamV1(ms);
                    return ret;
                }
            }, SAM_COMPRESSION_LEGACY);
            RegisterCodec(SAM_COMPRESSION_LEGACY, samEntry =>
            {
                using (var ms = new MemoryStream())
                {
                    samEntry.WriteToStream(ms);
                    return ms.ToArray();
                }
            }, (samEntryEmpty, bytes, offset) =>
            {
                using (var ms = new MemoryStream(bytes))
                {
                    return new SamRecord();
                }
            }, SAM_COMPRESSION_LEGACY, false);
        }

        /// <summary>
        /// Runs once, before any static member is used. New records are compressed in format 1.
        /// </summary>
        static SamRecordCodec()
        {
            var codec = new SamRecordCodec();
            DecompressInternal = codec.BuildDecompressor();
            Compress = codec.BuildCompressor(SAM_COMPRESSION_V1);
        }

    }
}
