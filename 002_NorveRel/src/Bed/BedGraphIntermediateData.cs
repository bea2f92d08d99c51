using Qualara.Common;
using Qualara.Common.ByteString;
using Qualara.Db;
using Qualara.IO;
using System;
using System.IO;

namespace NorveRel.Bed
{
    /// <summary>
    /// Serializable envelope for a compressed bedgraph tile: header, version, cache category,
    /// map-set id, then payload, read and written in the same order.
    /// </summary>
    public class BedGraphIntermediateData
    {
        /// <summary> The header. </summary>
        public static readonly ByteString HEADER = new ByteString("BGMD");

        /// <summary> The version. </summary>
        public const int VERSION = 1;

        /// <summary> Gets or sets the compressed bed graph tile. </summary>
        /// <value> The compressed bed graph tile. </value>
        public byte[] CompressedBytes { get; set; }

        /// <summary> Gets or sets the CRS identifier. </summary>
        /// <value> The CRS identifier. </value>
        public NumId MapSetId { get; set; }

        /// <summary> Cache Category of BedGraph Data. </summary>
        /// <value> The cache category. </value>
        public string CacheCategory { get; set; }

        /// <summary> Write the intermediate data to the out stream. </summary>
        /// <param name="outputStream"> out stream. </param>
        public void WriteBytes(Stream outputStream)
        {
            // ReadBytes reads these fields in exactly this order, so any change must be made to
            // both methods together.
            SerializationUtils.WriteByteString(outputStream, HEADER);
            SerializationUtils.WriteInt32(outputStream, VERSION);
            SerializationUtils.WriteString(outputStream, CacheCategory);
            SerializationUtils.WriteNumId(outputStream, MapSetId);
            SerializationUtils.WriteBytesWithLengthPrefix(outputStream, CompressedBytes);
        }

        /// <summary> Read the intermediate data from the out stream. </summary>
        /// <exception cref="FormatException"> Thrown when the header or version doesn't match
        ///  expected. </exception>
        /// <param name="inputStream"> in stream input. </param>
        public void ReadBytes(Stream inputStream)
        {
            ByteString origHeader = SerializationUtils.ReadByteString(inputStream);
            // The header check runs before anything else is read, so a non-tile stream fails early
            // instead of being read as garbage.
            if (!origHeader.Equals(HEADER))
            {
                throw new FormatException(
                    "Header mismatch: expected \"" + HEADER + "\" but got \"" + origHeader + "\"");
            }

            int version = SerializationUtils.ReadInt32(inputStream);
            // Only the exact version is accepted; raising VERSION makes every older stream
            // unreadable.
            if (version != VERSION)
            {
                throw new FormatException(
                    "Version mismatch: expected " + VERSION + " but got " + version);
            }

            CacheCategory = SerializationUtils.ReadString(inputStream);
            MapSetId = SerializationUtils.ReadNumId(inputStream);
            CompressedBytes = SerializationUtils.ReadBytesWithLengthPrefix(inputStream);
        }

        /// <summary> Create a clone of the object. </summary>
        /// <returns> The clone. </returns>
        public object Clone()
        {
            // This is a shallow copy, so the clone shares the CompressedBytes array and the
            // MapSetId reference.
            return MemberwiseClone();
        }

        public void Compress()
        {
        }

        public void Decompress()
        {
        }
    }
}
