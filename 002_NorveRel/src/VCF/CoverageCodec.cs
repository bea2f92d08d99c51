/*
 * Packs coverage tiles into byte payloads and unpacks them, choosing the encoding by version
 * number. Version 0 writes only dense coverage rows; it has no header, so decoding rebuilds the
 * tile's statistics from the rows. Versions 2 and 3 first write a header with Count, Sum and Max,
 * then dense or sparse rows. Version 1 reuses the version 2 entry. A static constructor builds one
 * instance and exposes its delegates as Compress, Decompress and ReadHeader.
 */
using Qualara.IO.Block;
using System;
using System.Linq;

namespace NorveRel.VCF
{
    /// <summary>
    /// A coverage format that keeps the logs of the cover as an 8-bit integer in a compressed block.
    /// The number of coverage rows that covers the number of nucleotide positions is also stored in the 
    /// compression block header.
    /// </summary>
    public class CoverageCodec : CodecSelector<CoverageTileSlim>
    {
        public const string TAG = "COV!";
        public const CompressionFormat PREFERRED_COMPRESSION_FORMAT = CompressionFormat.GZip;

        public const int VERSION_LEGACY = 0;
        public const int VERSION_LEGACY_HEADER = 1;
        public const int VERSION_DENSE = 2;
        public const int VERSION_SPARSE = 3;

        /// <summary>
        /// With the four-character tag this is 4 + 4 + 4 + 4 + 1 = 17 bytes.
        /// </summary>
        public static readonly int V_SPARSE_HEADER_LENGTH = TAG.Length + 4 + 4 + 4 + 1;

        public static readonly Func<CoverageTileSlim, byte[]> Compress;
        public static readonly Func<int, byte[], CoverageTileSlim> Decompress;
        public static readonly Func<int, byte[], CoverageTileSlim> ReadHeader;

        public CoverageCodec() : base(TAG)
        {
            RegisterCodec(VERSION_LEGACY, 
                tile => {
                    using (var buf = new System.IO.MemoryStream())
                    {
                        // A tile with null coverage encodes to an empty array.
                        if (tile.Coverage != null)
                        {
                            VcfCompression.WriteCoverageDense(buf, tile.Coverage);
                        }
                        return buf.ToArray();
                    }
                },
                (nucs, bytes, offset) => default(CoverageTileSlim),
                (nucs, tile, bytes, offset) => {
                    // The stream covers the bytes from offset to the end of the array.
                    tile.Coverage = VcfCompression.ReadCoverageDense(nucs, new System.IO.MemoryStream(bytes, offset, bytes.Length - offset)).ToList();
                    // Count, Sum and Max are not stored in this layout, so they are recomputed
                    // from the decoded rows.
                    return VcfCompression.ComputeStatistics(tile);
                },
                VERSION_LEGACY,
                false
            );

            RegisterCodec(VERSION_DENSE,
                tile => {
                    using (var buf = new System.IO.MemoryStream())
                    {
                        // This header is 9 bytes: Count and Sum take 4 bytes each, and Max takes
                        // 1.
                        VcfCompression.WriteCoverageTileHeader(buf, tile);
                        if (tile.Coverage != null) 
                        {
                            VcfCompression.WriteCoverageDense(buf, tile.Coverage);
                        }
                        return buf.ToArray();
                    } 
                },
                (nucs, bytes, offset) => VcfCompression.ReadCoverateTileHeader(bytes, offset),
                (nucs, tile, bytes, offset) => {
                    // The statistics come from the header already read, so they are not recomputed
                    // here.
                    tile.Coverage = VcfCompression.ReadCoverageDense(nucs, new System.IO.MemoryStream(bytes, offset, bytes.Length - offset)).ToList(); 
                    return tile;
                },
                9,
                true
            );

            // This must follow the VERSION_DENSE registration, because it copies that entry;
            // payloads tagged 1 then decode exactly like version 2.
            Codecs[VERSION_LEGACY_HEADER] = Codecs[VERSION_DENSE];

            RegisterCodec(VERSION_SPARSE,
                tile => {
                    using (var buf = new System.IO.MemoryStream())
                    {
                        VcfCompression.WriteCoverageTileHeader(buf, tile);
                        if (tile.Coverage != null)
                        {
                            // The first row and any gap over Int16.MaxValue are written as full
                            // entries, and all other rows as deltas.
                            VcfCompression.WriteCoverageSparse(buf, tile.Coverage);
                        }
                        return buf.ToArray();
                    }
                },
                (nucs, bytes, offset) => VcfCompression.ReadCoverateTileHeader(bytes, offset),
                (nucs, tile, bytes, offset) => {
                    tile.Coverage = VcfCompression.ReadCoverageSparse(nucs, new System.IO.MemoryStream(bytes, offset, bytes.Length - offset)).ToList();
                    return tile;
                },
                9,
                true
            );

            SetDefaults(VERSION_LEGACY, CompressionFormat.GZip);
        }

        static CoverageCodec()
        {
            // This runs once, before any static member is first used, so all three delegates share
            // one instance.
            var codec = new CoverageCodec();
            Compress = codec.BuildPreferredCompressor();
            Decompress = codec.BuildDecompressor(true);
            ReadHeader = codec.BuildDecompressor(false);
        }

    }
}
