/*
 * Writes and reads the binary layouts behind the orth codecs and builds 64-bit bitmask hashes of
 * feature ids. The simple layout is two track ids, a count and raw pairs. The dual-list layout is
 * a 36-byte header with from and to masks, an optional analysis string, then all from ids and all
 * to ids as two ListInt64Compressor lists matched by index. HashContainsAll and HashContainsAny
 * test an id set against such a mask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

using NorveRel.Common;

using Qualara.Common;
using Qualara.IO;
using Qualara.Db;

namespace NorveRel.Orth
{
	public static class OrthCompression
	{
		/// <summary>
		/// All 64 bits are set, so any id mask ANDed with it is unchanged and HashContainsAll
		/// returns true. It is used when a set has no pairs to hash.
		/// </summary>
		public const long MAX_HASH = -1L;
		public const int MAX_HASH_COUNT = 64 * 4;

		public static void WriteOrth(Stream stream, ITrackRelationSet orth)
		{
			using (var writer = new BinaryWriter(stream, Encoding.ASCII, leaveOpen: true))
			{
				writer.Write(orth.FromTrackId.Value);
				writer.Write(orth.ToTrackId.Value);

				var size = orth.Count;
				writer.Write(size);

				if (size > 0)
				{
					// The number of pairs enumerated must equal the count just written, because
					// ReadOrthBody reads exactly that many 16-byte pairs.
					foreach (var pair in orth.GetConnectedPairs())
					{
						writer.Write(pair.FromFeatureId.Value);
						writer.Write(pair.ToFeatureId.Value);
					}
				}
			}
		}

		public static TrackRelationSet ReadOrthHeader(byte[] bytes, int offset)
		{
			using (var reader = new BinaryReader(new MemoryStream(bytes, offset, bytes.Length - offset, writable: false)))
			{
				return new TrackRelationSet()
				{
					FromTrackId = new NumId(reader.ReadInt64()),
					ToTrackId   = new NumId(reader.ReadInt64()),
					Count	    = reader.ReadInt32()
				};
			}
		}

		public static IEnumerable<RelatedFeaturePair> ReadOrthBody(Stream stream, int pairCount)
		{
			// Being an iterator, none of this runs until enumeration; with zero pairs the stream
			// is never touched.
			if (pairCount == 0)
			{
				yield break;
			}

			using (var reader = new BinaryReader(stream, Encoding.ASCII, leaveOpen: true))
			{
				for (int i = 0; i < pairCount; i++)
				{
					// C# evaluates arguments left to right, so the from id is read before the to
					// id, matching the order WriteOrth uses.
					yield return new RelatedFeaturePair(new NumId(reader.ReadInt64()), new NumId(reader.ReadInt64()));
				}
			}
		}

		public static TrackRelationHeader ReadHeader(Stream inputStream)
		{
			using (var reader = new BinaryReader(inputStream, Encoding.ASCII, leaveOpen: true))
			{
				var header = new TrackRelationHeader 
				{
					FromTrackId = new NumId(reader.ReadInt64()),
					ToTrackId   = new NumId(reader.ReadInt64()),
					Count		= reader.ReadInt32(),
					HashFrom    = reader.ReadInt64(),
					HashTo      = reader.ReadInt64()
				};

				return header;
			}
		}

		public static void WriteHeader(Stream outputStream, TrackRelationHeader header)
		{
			using (var writer = new BinaryWriter(outputStream, Encoding.ASCII, leaveOpen: true))
			{
				writer.Write(header.FromTrackId.Value);
				writer.Write(header.ToTrackId.Value);
				writer.Write(header.Count);
				writer.Write(header.HashFrom);
				writer.Write(header.HashTo);
			}
		}

		public static void WriteTrackOrthSet(Stream outputStream, ITrackRelationSet trackOrthSet, bool respectAnalysis) 
		{
			WriteHeader(outputStream, trackOrthSet);
			CompressBody(outputStream, trackOrthSet, false, respectAnalysis);
		}

		public static void WriteHeader(Stream outputStream, ITrackRelationSet inputSet)
		{
			var header = new TrackRelationHeader
			{
				FromTrackId = inputSet.FromTrackId,
				ToTrackId = inputSet.ToTrackId,
				Count = inputSet.Count
			};

			// A TrackRelationSet whose HashFrom is 0 gets its hash computed and stored on the set
			// itself before the values are copied into the header.
			if (inputSet is TrackRelationSet set)
			{
				if (set.HashFrom == 0)
				{
					set.ComputeHash();
				}

				header.HashFrom = set.HashFrom;
				header.HashTo = set.HashTo;
			}
			else
			{
				long hashFrom = 0;
				long hashTo = 0;
				var pairs = inputSet.GetConnectedPairs();
				if (pairs != null) {
					ComputeHash(pairs,  out hashFrom, out hashTo);
				}

				// Every pair sets at least one bit, so hashFrom is 0 only for a null or empty pair
				// sequence; both masks then become MAX_HASH.
				if (hashFrom == 0)
				{
					hashFrom = MAX_HASH;
					hashTo   = MAX_HASH;
				}

				header.HashFrom = hashFrom;
				header.HashTo   = hashTo;
			}

			WriteHeader(outputStream, header);
		}

		public static void DecompressBody(Stream inputStream, int count, ITrackRelationSet outputSet, bool respectAnalysis)
		{
			if (outputSet == null)
				throw new ArgumentNullException(nameof(outputSet), "outputSet cannot be null.");

			if (respectAnalysis)
			{
				outputSet.Analysis = SerializationUtils.ReadString(inputStream);
			}

			// The analysis string is read before this check because CompressBody writes it even
			// for empty sets.
			if (count <= 0)
			{ return; }

			var fromIds = ListInt64Compressor.Decompress<NumId>(inputStream, count);
			var toIds   = ListInt64Compressor.Decompress<NumId>(inputStream, count);

			for (int i = 0; i < count; i++)
			{
				outputSet.Add(new RelatedFeaturePair(fromIds[i], toIds[i]));
			}
		}

		public static void CompressBody(Stream outputStream, ITrackRelationSet inputSet, bool canSort = true, bool respectAnalysis = false)
		{
			if (inputSet == null)
				throw new ArgumentNullException(nameof(inputSet), "inputSet cannot be null.");

			if (respectAnalysis)
			{
				SerializationUtils.WriteString(outputStream, inputSet.Analysis);
			}

			if (inputSet.Count == 0)
			{ return; }

			IList<RelatedFeaturePair> pairs = inputSet.GetConnectedPairs().CastList<RelatedFeaturePair>();

			// Sorts a copy by FromFeatureId only. List.Sort is unstable, so pairs with equal from
			// ids may change order. WriteTrackOrthSet passes false, which keeps enumeration order.
			if (canSort)
			{
				var list = pairs.ToList();
				list.Sort((RelatedFeaturePair a, RelatedFeaturePair b) =>
				{
					if (a.FromFeatureId.Value != b.FromFeatureId.Value)
						return a.FromFeatureId.Value <= b.FromFeatureId.Value ? -1 : 1;
					return 0;
				});
				pairs = list;
			}

			// Both projections come from the same pairs list, so the i-th from id and i-th to id
			// still form one pair, as DecompressBody relies on.
			var fromIds = pairs.Select(p => p.FromFeatureId);
			var toIds   = pairs.Select(p => p.ToFeatureId);

			ListInt64Compressor.Compress(outputStream, fromIds);
			ListInt64Compressor.Compress(outputStream, toIds);
		}

		/// <summary>
		/// hash contains all ids
		/// </summary>
		public static long ComputeHash(IEnumerable<NumId> ids)
		{
			long hash = 0;

			foreach (var id in ids)
			{
				// A long shift count is masked to its low 6 bits, so a negative remainder still
				// sets a bit: a hash code of -5 gives -5 % 64 = -5, shifted as 59. Codes 3 and 67
				// both set bit 3, so a mask can match ids never added.
				hash |= 1L << (id.GetHashCode() % 64);
			}

			return hash;
		}

		public static void ComputeHash(IEnumerable<RelatedFeaturePair> pairs, out long fromHash, out long toHash)
		{
			fromHash = 0;
			toHash = 0;

			foreach (var pair in pairs)
			{
				fromHash |= 1L << (pair.FromFeatureId.GetHashCode() % 64);
				toHash   |= 1L << (pair.ToFeatureId.GetHashCode() % 64);
			}
		}

		public static bool HashContainsAll(long hash, IEnumerable<NumId> ids)
		{
			var idhash = ComputeHash(ids);
			// True when every bit of the ids' mask is present in hash; an empty id set gives mask
			// 0 and so always returns true.
			return (hash & idhash) == idhash;
		}

		public static bool HashContainsAny(long hash, IEnumerable<NumId> ids)
		{
			var idhash = ComputeHash(ids);
			// An empty id set gives mask 0, so this returns false.
			return (hash & idhash) != 0;
		}
	}
}
