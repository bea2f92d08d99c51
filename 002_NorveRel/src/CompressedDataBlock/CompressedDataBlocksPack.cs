/*
 * Wraps a byte payload with track and map-set metadata so it can be cached and streamed. The
 * stream form is a fixed four-byte header followed by the length-prefixed payload; only the
 * payload round-trips, and the id, track and map-set properties are not written.
 * CreateFromDataBlocksPack fills the payload by serializing a DataBlocksPack, and
 * UncompressToDataBlocksPack reads it back into a new one. The cache category is either set
 * explicitly or derived from the map set id and track name.
 */
using System;
using System.IO;
using System.Linq;
using Qualara.Cache.Object;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using NorveRel.Version;

namespace NorveRel.CompressedDataBlock
{
	public class CompressedDataBlocksPack: IStreamSerializable, ISizeAware, IHasCacheCategory
	{
		private static readonly byte[] HEADER = new byte[] { (byte)'C', (byte)'B', (byte)'P', 0 };

		public NumId Id { get; set; }
		public NumId MapSetId { get; set; }
		public string TrackName { get; set; }
		public NumId TrackMinId { get; set; }
		public NumId TrackMaxId { get; set; }

		public byte[] CompressedBytes { get; set; }

		/// <summary>
		/// Id of the max marker mapping in this pack, if any
		/// </summary>
		public NumId MaxMappingId { get; set; }

		private string explicitCacheCategory;

		public string CacheCategory
		{
			// An explicit category wins; otherwise a new one is built on every read, or null when
			// the map set id is invalid or the track name is empty.
			get => explicitCacheCategory ?? GenerateCacheCategory();
			set
			{
				// Empty strings are stored as null so the getter falls back to the generated
				// category.
				if(String.IsNullOrEmpty(value))
				{
					explicitCacheCategory = null;
				}
				else
				{
					explicitCacheCategory = value;
				}
			}
		}

		private string GenerateCacheCategory()
		{
			if (!MapSetId.IsValid || String.IsNullOrEmpty(TrackName))
			{
				return null;
			}
			return new DataVersion
			{
				MapSetId = MapSetId,
				Category = DataVersionCategory.TRACK_NAME,
				Key = TrackName
			}.ToCacheCategoryString();
		}

		/// <summary>
		/// Header plus an int-sized length prefix plus the payload, e.g. 4 + 4 + 100 = 108 for a
		/// 100-byte payload.
		/// </summary>
		public int EstimatedSizeBytes => HEADER.Length + sizeof(int) + (CompressedBytes?.Length ?? 0);

		public void WriteBytes(Stream outputStream)
		{
			outputStream.WriteBuffer(HEADER);
			outputStream.WriteBytesWithLengthPrefix(CompressedBytes);
		}

		public void ReadBytes(Stream inputStream)
		{
			byte[] extractedHeader = new byte[HEADER.Length];
			inputStream.ReadBuffer(extractedHeader);

			// A wrong header throws before the payload is read, leaving CompressedBytes unchanged.
			if (!HEADER.SequenceEqual(extractedHeader))
			{
				throw new FormatException($"Mismatched stream header when reading {typeof(CompressedDataBlocksPack).Name}");
			}

			CompressedBytes = inputStream.ReadBytesWithLengthPrefix();
		}

		public static CompressedDataBlocksPack CreateFromDataBlocksPack(DataBlocksPack pack)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				pack.WriteBytes(ms);
				ms.Flush();
				var compressedBytes = ms.ToArray();

				// Only CompressedBytes is set; the id, track and map-set properties stay at their
				// defaults for the caller to fill.
				return new CompressedDataBlocksPack
				{
					CompressedBytes = compressedBytes
				};
			}
		}

		public DataBlocksPack UncompressToDataBlocksPack()
		{
			if (CompressedBytes == null)
			{
				return null;
			}

			DataBlocksPack pack = new DataBlocksPack(null);
			pack.ReadBytes(CompressedBytes);

			return pack;
		}

		public CompressedDataBlocksPack Clone()
		{
			// MemberwiseClone copies every property, including an explicit cache category; the
			// payload array is then copied so the clones don't share it.
			var tmp = (CompressedDataBlocksPack) MemberwiseClone();
			tmp.CompressedBytes = CompressedBytes?.ToArray();
			return tmp;
		}

		public override string ToString()
		{
			return $"{{ ID: {Id}, MIN: {TrackMinId}, MAX: {TrackMaxId}, TRACK: {TrackName} }}";
		}
	}
}
