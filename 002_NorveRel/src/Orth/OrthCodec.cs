/*
 * Selects among three "ORT!" formats for ITrackRelationSet. Version 1 writes the track ids and
 * count followed by raw id pairs. Versions 2 and 3 write a header with two hashes, then the pair
 * ids as two compressed lists, and version 3 puts an analysis string first. All byte work is
 * delegated to OrthCompression: header decoding creates the set and payload decoding fills the
 * instance it is given. Version 2 with GZip is the default.
 */
using System;
using System.IO;
using System.Linq;

using log4net;

using Qualara.Common;
using Qualara.IO;
using Qualara.IO.Block;

using NorveRel.Common;

namespace NorveRel.Orth
{
	public class OrthCodec : CodecSelector<ITrackRelationSet>
	{
		public const string TAG = "ORT!";
		public const CompressionFormat PREFERRED_COMPRESSION_FORMAT = CompressionFormat.GZip;

		public const int VERSION_SIMPLE		    = 1;
		public const int VERSION_DUAL_LIST	    = 2;
		public const int VERSION_DUAL_LIST_ANALYSIS = 3;

		/// <summary>
		/// The version 1 header is 20 bytes (two 64-bit ids and a 32-bit count); the dual-list
		/// header adds two 64-bit hashes, for 36 bytes.
		/// </summary>
		public static readonly int V_SIMPLE_HEADER_LENGTH = 64 / 8 * 2 + 4;
		public static readonly int V_DUAL_LIST_HEADER_LENGTH = 64 / 8 * 4 + 4;

		public static readonly Func<ITrackRelationSet, byte[]> Compress;
		public static readonly Func<byte[], ITrackRelationSet> Decompress;
		public static readonly Func<byte[], ITrackRelationSet> ReadHeader;

		public OrthCodec() : base(TAG)
		{
			RegisterCodec(
					VERSION_SIMPLE,
					encodeTileBytes: orth =>
					{
						using (var stream = new MemoryStream())
						{
							OrthCompression.WriteOrth(stream, orth);
							return stream.ToArray();
						}
					},
					decodeHeaderBytes: (int nucs, byte[] bytes, int offset) =>
					{
							return OrthCompression.ReadOrthHeader(bytes, offset);
					},
					decodePayloadBytes: (int nucs, ITrackRelationSet orth, byte[] bytes, int offset) =>
					{
						using (var stream = new MemoryStream(bytes, offset, bytes.Length - offset))
						{
							// ReadOrthBody is a lazy iterator over this stream, so Populate has to
							// consume it inside the using block, before the stream is disposed.
							orth.Populate(OrthCompression.ReadOrthBody(stream, orth.Count));
						}

						return orth;
					},
					headerLengthBytes: V_SIMPLE_HEADER_LENGTH,
					hasTag: true
						);

			RegisterDualListCodec(VERSION_DUAL_LIST,			false);
			RegisterDualListCodec(VERSION_DUAL_LIST_ANALYSIS,	true);

			SetDefaults(VERSION_DUAL_LIST, PREFERRED_COMPRESSION_FORMAT);
		}

		private void RegisterDualListCodec(short version, bool respectAnalysis)
		{
			RegisterCodec(
					version,
					encodeTileBytes: orth =>
					{
						using (var stream = new MemoryStream())
						{
							OrthCompression.WriteTrackOrthSet(stream, orth, respectAnalysis);
							return stream.ToArray();
						}
					},
					decodeHeaderBytes: (int nucs, byte[] bytes, int offset) =>
					{
						using (var stream = new MemoryStream(bytes, offset, bytes.Length - offset))
						{
							var header = OrthCompression.ReadHeader(stream);
							// The header's count and both hashes are copied onto the new set;
							// DecompressBody later reads exactly that count of pairs.
							return new TrackRelationSet(header.FromTrackId, header.ToTrackId)
							{
								Count	  = header.Count,
								HashFrom  = header.HashFrom,
								HashTo    = header.HashTo
							};
						}
					},
					decodePayloadBytes: (int nucs, ITrackRelationSet orth, byte[] bytes, int offset) =>
					{
						using (var stream = new MemoryStream(bytes, offset, bytes.Length - offset))
						{
							// respectAnalysis must equal the flag used when writing, since it
							// decides whether a leading string is read before the id lists.
							OrthCompression.DecompressBody(stream, orth.Count, orth, respectAnalysis);
						}

						return orth;
					},
					headerLengthBytes: V_DUAL_LIST_HEADER_LENGTH,
					hasTag: true
						);
		}

		static OrthCodec()
		{
			var codec = new OrthCodec();

			Compress = codec.BuildPreferredCompressor();

			var tileDecompressor = codec.BuildDecompressor(true);
			Decompress = bytes => tileDecompressor(0, bytes);

			var headerDecompressor = codec.BuildDecompressor(false);
			ReadHeader = bytes => headerDecompressor(0, bytes);
		}
	}
}
