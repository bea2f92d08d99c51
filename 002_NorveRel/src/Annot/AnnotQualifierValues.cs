using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Db;
using NorveRel.Common;

namespace NorveRel.Annot
{
    /// <summary>
    /// Simple Qualfier information, no additional details
    /// </summary>
    public class AnnotQualifierValues : ICloneable
    {
        /// <summary>
        /// Could be converted to compressed representation if needed
        /// </summary>
        public IDictionary<NumId, string> QualifierValues { get; set; }

        /// <summary>
        /// Compressed dictionary if the cast object needs to be cached or some other purpose
        /// </summary>
        public byte[] CompressedDictionary { get; set; }

        /// <summary>
        /// Makes a deep copy of the cast thus any changes made to the qualifier
        /// values won't have an impact on the original cast
        /// </summary>   
        public object Clone()
        {
            return new AnnotQualifierValues()
            {
                QualifierValues = this.QualifierValues != null
                    ? new Dictionary<NumId, string>(this.QualifierValues)
                    : null,

                CompressedDictionary = this.CompressedDictionary?.ToArray()
            };
        }

        /// <summary>
        /// Replaces the dictionary with its compressed bytes. Does nothing if already compressed,
        /// and throws if there is nothing to compress.
        /// </summary>
        public void Compress()
        {
            if (this.CompressedDictionary != null)
            {
                return;
            }

            if (this.QualifierValues == null)
            {
                throw new InvalidOperationException("Cannot compress - QualifierValues is null");
            }

            this.CompressedDictionary = this.GetCompressedDictionaryBytes();
            // Only one representation is kept at a time.
            this.QualifierValues = null;
        }

        /// <summary>
        /// Reverses Compress. Does nothing if already decompressed, and throws if the bytes are
        /// missing.
        /// </summary>
        public void Decompress()
        {
            if (this.QualifierValues != null)
            {
                return;
            }

            if (this.CompressedDictionary == null)
            {
                throw new InvalidOperationException("Cannot decompress - CompressedDictionary is null");
            }

            this.QualifierValues = GetDictionaryFromCompressedBytes(this.CompressedDictionary);
            this.CompressedDictionary = null;
        }

        /// <summary>
        /// Returns the stored bytes if present, without copying them, so changes to the result also
        /// change this object.
        /// </summary>
        public byte[] GetCompressedDictionaryBytes()
        {
            if (this.CompressedDictionary != null)
            {
                return this.CompressedDictionary;
            }

            return Int64StringPairCompressor.CompressBytes(
                this.QualifierValues.Select(x => new KeyValuePair<long, string>(x.Key.Value, x.Value)));

        }

        public static IDictionary<NumId, string> GetDictionaryFromCompressedBytes(byte[] bytes)
        {
            // Duplicate keys in the bytes make ToDictionary throw.
            return Int64StringPairCompressor.DecompressBytes(bytes)
                .ToDictionary(x => new NumId(x.Key), x => x.Value);

        }
    }
}
