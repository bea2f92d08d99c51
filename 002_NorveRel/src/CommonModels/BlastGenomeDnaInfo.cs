/*
 * Ties one map, with its set, name and length, to the genome DNA record it belongs to.
 */
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public class BlastGenomeDnaInfo
    {
        public NumId MapSetId { get; set; }
        
        public NumId MapId { get; set; }
        
        public string MapName { get; set; }
        
        public int MapLength { get; set; }

        public NumId GenomeDnaNumId { get; set; }
    }
}
