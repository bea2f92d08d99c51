/*
 * Plain record of an optional track id, a quant pair id and a map name.
 */
using Qualara.Db;

namespace NorveRel.QuantModels
{
    public class QuantRunPair
    {
        public NumId? TrackId { get; set; }
        public NumId QuantPairId { get; set; }
        public string OriginalMapName { get; set; }
    }
}
