/*
 * Lets a loaded line-features result, tagged with its map id, be written to a stream and read
 * back.
 */
using System.IO;
using Qualara.Cache.Object;
using Qualara.IO;
using NorveRel.Orth;
using Db = Qualara.Db;

namespace NorveRel.MultiMap
{
    public class DiskCacheableLoadLineFeaturesResult : LoadLineFeaturesResult, IStreamSerializable
    {
        public Db.NumId MapId { get; set; }

        public void WriteBytes(Stream outputStream)
        {
            // Compressed bytes are written as they are; otherwise the feature list is encoded.
            if (CompressedBytes != null)
            {
                outputStream.WriteBuffer(CompressedBytes);
            }
            else
            {
                LineFeatureCodec.WriteFeatures(outputStream, Features);
            }
        }

        public void ReadBytes(Stream inputStream)
        {
            // Reading fills only Features.
            Features = LineFeatureCodec.ReadFeatures(inputStream);
        }
    }
}
