/*
 * Wraps a track id and its compressed ortholog-count bytes so they can be cached. WriteBytes emits
 * the header, then the track id, then the length-prefixed bytes. ReadBytes expects them in that
 * same order and rejects any stream whose header differs.
 */
using Qualara.Cache.Object;

using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using NorveRel.Version;
using System;
using System.IO;
using System.Linq;

namespace NorveRel.Annot
{
    /// <summary>
    ///     Data holder for ortholog count by track and annotation. It is compressed and stored in the cache.
    /// </summary>
    public class CompressedOrthologCount : ISizeAware, IStreamSerializable, IHasCacheCategory
    {
        /// <summary>
        ///     Header. ASCII: AOC + 0x01
        /// </summary>
        public static readonly byte[] HEADER =
        {
            0x41, 0x4F, 0x43, 0x01 // AOC + ver 0x01
        };

        /// <summary>
        /// The map set id is invalid and the key empty, so this describes the data category rather
        /// than any single map set.
        /// </summary>
        public static readonly DataVersion DATA_VERSION = new DataVersion
            {MapSetId = NumId.INVALID_ID, Category = DataVersionCategory.ORTHOLOG_BLOCK, Key = string.Empty} ;

        public static readonly string DATA_CATEGORY = DATA_VERSION.ToCacheCategoryString();

        public NumId TrackId { get; set; }

        public byte[] CompressedBytes { get; set; }

        public CompressedOrthologCount()
        {
            TrackId = NumId.INVALID_ID;
            CompressedBytes = null;
            CacheCategory = DATA_CATEGORY;
        }

        /// <summary>
        /// Adds a fixed 16 bytes to the payload length. With no payload the estimate is just 16.
        /// </summary>
        public int EstimatedSizeBytes => 16 + (CompressedBytes?.Length ?? 0);

        public void WriteBytes(Stream outputStream)
        {
            outputStream.WriteBuffer(HEADER);
            outputStream.WriteNumId(TrackId);
            outputStream.WriteBytesWithLengthPrefix(CompressedBytes);
        }

        public void ReadBytes(Stream inputStream)
        {
            var header = new byte[HEADER.Length];
            inputStream.ReadBuffer(header);
            // A header mismatch throws FormatException before any further field is read.
            if (!HEADER.SequenceEqual(header))
            {
                throw new FormatException("Mismatched stream header when reading CompressedOrthologCount");
            }

            TrackId = inputStream.ReadNumId();
            CompressedBytes = inputStream.ReadBytesWithLengthPrefix();
        }
        
        public string CacheCategory { get; set; }
    }
}
