/*
 * Keeps each annotation's ortholog count for a track and packs it into bytes or unpacks it again.
 * Compress sorts the entries by annotation id and writes two parallel lists, the ids and then
 * their counts, one after the other into one stream. Decompress reads them back in the same order
 * and pairs them by index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Qualara.Common;
using Qualara.Db;
using NorveRel.Common;
using NorveRel.Version;

namespace NorveRel.Annot
{
    public class AnnotTrackOrthologCount : ICloneable
    {    
        public const byte MAX_ORTH_COUNT = 5;
        
        public IDictionary<NumId, byte> AnnotOrthologCount { get; set; }

        /// <summary>
        /// Copies the dictionary so that edits to the clone do not reach the original. A null
        /// dictionary stays null.
        /// </summary>
        public object Clone()
        {
            return new AnnotTrackOrthologCount
            {
                AnnotOrthologCount = AnnotOrthologCount != null 
                    ? new Dictionary<NumId, byte>(AnnotOrthologCount)
                    : null
            };
        }

        /// <summary>
        ///     Compresses the dictionary into a byte array: the annot ids sorted ascending, followed by their ortholog
        ///     counts capped at <see cref="MAX_ORTH_COUNT" />.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public byte[] Compress()
        {
            if (AnnotOrthologCount == null)
            {
                throw new InvalidOperationException("Cannot compress - AnnotOrthologCount is null");
            }

            var annotIds = new ListCompressorWriter<long>(); 
            var orthologCount = new ListCompressorWriter<byte>();

            // Sorting gives the same bytes for the same content. For {7: 2, 3: 9} the ids are
            // written as [3, 7] and the counts as [5, 2].
            foreach (var pair in AnnotOrthologCount.OrderBy(k => k.Key))
            {
                annotIds.Add(pair.Key.Value);
                // The cap means any count above MAX_ORTH_COUNT comes back as 5 after a round trip.
                orthologCount.Add(Math.Min(MAX_ORTH_COUNT, pair.Value));
            }

            using (var memoryStream = new MemoryStream())
            {
                annotIds.SaveBinaryData(memoryStream);
                orthologCount.SaveBinaryData(memoryStream);
                memoryStream.Flush();

                return memoryStream.ToArray();
            }
        }

        public static IDictionary<NumId, byte> Decompress(byte[] bytes)
        {
            using (var memoryStream = new MemoryStream(bytes))
            {
                var annotIds = new ListCompressorReader<long>(memoryStream);
                // Both readers share one stream, so the id list must be read before the count
                // list, matching the write order.
                var orthologCount = new ListCompressorReader<byte>(memoryStream);

                if (annotIds.Count != orthologCount.Count)
                {
                    throw new Exception(
                        $"Failed to decompress, number of keys and number values are different! ({annotIds.Count} and {orthologCount.Count})");
                }

                var annotCount = annotIds.Count;
                var result = new Dictionary<NumId, byte>(annotCount);
                for (var idx = 0; idx < annotCount; idx++)
                {
                    // Dictionary.Add throws if the id list holds a duplicate.
                    result.Add(new NumId(annotIds.GetValue(idx)), orthologCount.GetValue(idx));
                }

                return result;
            }
        }
    }
}
