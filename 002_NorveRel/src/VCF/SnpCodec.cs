/*
 * Registers the SNP tile encoders and decoders for each format version with the base codec
 * selector, under the tag SNP!. The legacy version has no tile header and derives the SNP count
 * from the decoded list. The lite version puts a four-byte SNP count before the SNP payload and
 * reads that count as its header. The legacy-header version reuses the lite codecs. A static
 * constructor builds one instance and exposes shared compress, decompress and header-reading
 * delegates, using the lite version with GZip as the defaults.
 */
using Qualara.IO.Block;
using NorveRel.Tiles;
using System;
using System.IO;
using System.Linq;
using Qualara.IO;

namespace NorveRel.VCF
{
    public class SnpCodec : CodecSelector<SnpTileSlim>
    {
        public const string TAG = "SNP!";
        public const CompressionFormat PREFERRED_COMPRESSION_FORMAT = CompressionFormat.GZip;

        public const int VERSION_LEGACY = 0;
        public const int VERSION_LEGACY_HEADER = 1;
        public const int VERSION_LITE = 2; //delta encoded tiles
        /// <summary>
        /// Tag length plus a four-byte int gives 4 + 4 = 8 bytes; the lite header adds the SNP
        /// count for 12.
        /// </summary>
        public static readonly int HEADER_LENGTH = TAG.Length + sizeof(int);
        public static readonly int V_LITE_HEADER_LENGTH = HEADER_LENGTH + sizeof(int);

        public readonly static Func<SnpTileSlim, byte[]> Compress;
        public readonly static Func<byte[], SnpTileSlim> Decompress;
        public readonly static Func<byte[], SnpTileSlim> ReadHeader;

        public SnpCodec() : base(TAG)
        {
            // Legacy tiles hold only SNPs, and a null SNP list encodes as an empty payload.
            RegisterCodec(VERSION_LEGACY,
                new EncodeTileBytes(tile => { using (var dataStream = new MemoryStream()) {
                        if (tile.Snps != null)
                        {
                            VcfCompression.WriteSnps(dataStream, tile.Snps);
                        }
                        return dataStream.ToArray();
                    }
                }),
                new DecodeHeaderBytes((nucs, bytes, offset) => default(SnpTileSlim)),
                new DecodePayloadBytes((nucs, tile, bytes, offset) =>
                        {
                            // With no header field, the count is taken from the number of decoded
                            // SNPs.
                            tile.Snps = VcfCompression.ReadSnps(new MemoryStream(bytes, offset, bytes.Length - offset), true).ToList();
                            tile.SnpCount = tile.Snps.Count;
                            return tile;
                        })
                , 0, false);

            // Lite tiles start with the SNP count, written even when Snps is null, so the header
            // can be read without decoding the SNPs.
            RegisterCodec(VERSION_LITE,
                new EncodeTileBytes(tile => {
                    using (var dataStream = new MemoryStream()) {
                        dataStream.WriteBuffer(BitConverter.GetBytes(tile.SnpCount));
                        if (tile.Snps != null)
                        {
                            VcfCompression.WriteSnps(dataStream, tile.Snps);
                        }
                        return dataStream.ToArray();
                    }
                }),
                new DecodeHeaderBytes((nucs, bytes, offset) => new SnpTileSlim(BitConverter.ToInt32(bytes, offset))),
                new DecodePayloadBytes((nucs, tile, bytes, offset) =>
                {
                    // SnpCount already comes from the header decoder, so only the list is filled
                    // here.
                    tile.Snps = VcfCompression.ReadSnps(new MemoryStream(bytes, offset, bytes.Length - offset), true).ToList();
                    return tile;
                })
                , sizeof(int), true);
            // The legacy-header version decodes and encodes exactly like the lite version.
            Codecs[VERSION_LEGACY_HEADER] = Codecs[VERSION_LITE];

            SetDefaults(VERSION_LITE, PREFERRED_COMPRESSION_FORMAT);
        }

        /// <summary>
        /// The delegates built with true and false are exposed as Decompress and ReadHeader, each
        /// called with 0 as the first argument.
        /// </summary>
        static SnpCodec()
        {
            var snpCodec = new SnpCodec();
            Compress = snpCodec.BuildPreferredCompressor();
            var tileDecompressor = snpCodec.BuildDecompressor(true);
            Decompress = bytes => tileDecompressor(0, bytes);
            var headerDecompressor = snpCodec.BuildDecompressor(false);
            ReadHeader = bytes => headerDecompressor(0, bytes);
        }
    }
}
