/*
 * Serializes a CompressedTrackRelationSet to bytes and back under the "cRT!" selector, in two
 * registered versions. Both versions share one header layout. They differ in whether an analysis
 * string comes before the compressed block and whether a tag is expected. Each encoder writes the
 * header and then the body into one MemoryStream. On decode, the header lambda creates the set and
 * the payload lambda fills that same instance, so the header must be decoded first. The static
 * constructor builds one codec and exposes the Compress, Decompress and ReadHeader delegates over
 * it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using Qualara.IO.Block;

namespace NorveRel.Orth
{
	public class CompressedTrackRelationSetCodec : CodecSelector<CompressedTrackRelationSet>
	{
		public const string TAG = "cRT!";
		public const int VERSION_LEGACY = 0;
		public const int VERSION_ANALYSIS = 1;

		/// <summary>
		/// 36 bytes: four 64-bit fields (both track ids and both hashes) plus the 32-bit count, the
		/// exact span WriteSetHeader writes and ReadSetHeader reads.
		/// </summary>
		private static readonly int HEADER_LENGTH = 64 / 8 * 4 + 4;

		public static readonly Func<CompressedTrackRelationSet, byte[]> Compress;
		public static readonly Func<byte[], CompressedTrackRelationSet> Decompress;
		public static readonly Func<byte[], CompressedTrackRelationSet> ReadHeader;

		public CompressedTrackRelationSetCodec() : base(TAG)
		{
			// Version 0 writes no analysis string and no tag, while version 1 has both. The flag
			// captured per version is used by both the encoder and the payload decoder, so each
			// version reads back the layout it wrote.
			RegisterSetCodec(
				VERSION_LEGACY,
				respectAnalysis: false,
				hasTag: false
				);

			RegisterSetCodec(
				VERSION_ANALYSIS,
				respectAnalysis: true,
				hasTag: true
				);

			// The legacy version with no compression is registered as the default.
			SetDefaults(VERSION_LEGACY, CompressionFormat.None);
		}

		private void RegisterSetCodec(short version, bool respectAnalysis, bool hasTag)
		{
			RegisterCodec(
				version,
				encodeTileBytes: set =>
				{
					using (var stream = new MemoryStream())
					{
						WriteSetHeader(stream, set);
						WriteSetBody(stream, set, respectAnalysis);
						return stream.ToArray();
					}
				},
				decodeHeaderBytes: (int nucs, byte[] bytes, int offset) =>
				{
					using (var stream = new MemoryStream(bytes, offset, bytes.Length - offset))
					{
						var set = new CompressedTrackRelationSet();
						ReadSetHeader(stream, set);
						return set;
					}
				},
				decodePayloadBytes: (int nucs, CompressedTrackRelationSet set, byte[] bytes, int offset) =>
				{
					using (var stream = new MemoryStream(bytes, offset, bytes.Length - offset))
					{
						ReadSetBody(stream, set, respectAnalysis);
					}
					return set;
				},
				hasTag: hasTag,
				headerLengthBytes: HEADER_LENGTH
					);
		}

		static CompressedTrackRelationSetCodec()
		{
			var codec = new CompressedTrackRelationSetCodec();

			Compress = codec.BuildPreferredCompressor();

			var tileDecompressor = codec.BuildDecompressor(true);
			Decompress = bytes => tileDecompressor(0, bytes);

			var headerDecompressor = codec.BuildDecompressor(false);
			ReadHeader = bytes => headerDecompressor(0, bytes);
		}

		public static void WriteSetHeader(Stream outputStream, CompressedTrackRelationSet set)
		{
			// leaveOpen keeps the MemoryStream usable after this writer is disposed, which the
			// encoder needs because WriteSetBody writes to the same stream next.
			using (var writer = new BinaryWriter(outputStream, Encoding.ASCII, leaveOpen: true))
			{
				writer.Write(set.FromTrackId.Value);
				writer.Write(set.ToTrackId.Value);
				writer.Write(set.Count);
				writer.Write(set.HashFrom);
				writer.Write(set.HashTo);
				writer.Flush();
			}
		}

		public static void WriteSetBody(Stream outputStream, CompressedTrackRelationSet set, bool respectAnalysis)
		{
			if (respectAnalysis)
			{
				SerializationUtils.WriteString(outputStream, set.Analysis);
			}
			SerializationUtils.WriteBytesWithLengthPrefix(outputStream, set.CompressedBlock);
		}

		public static void ReadSetHeader(Stream inputStream, CompressedTrackRelationSet set)
		{
			using (var reader = new BinaryReader(inputStream, Encoding.ASCII, leaveOpen: true))
			{
				set.FromTrackId = new NumId(reader.ReadInt64());
				set.ToTrackId   = new NumId(reader.ReadInt64());
				set.Count		= reader.ReadInt32();
				set.HashFrom    = reader.ReadInt64();
				set.HashTo      = reader.ReadInt64();
			}
		}

		public static void ReadSetBody(Stream inputStream, CompressedTrackRelationSet set, bool respectAnalysis)
		{
			if (respectAnalysis)
			{
				set.Analysis = SerializationUtils.ReadString(inputStream);
			}
			set.CompressedBlock = SerializationUtils.ReadBytesWithLengthPrefix(inputStream);
		}
	}

}
