/*
 * Map record shape, generic over the id type, with WwwMapItem fixing ids to NumId; the BLAST
 * listing wraps these rows as BlastMapItem.
 */
using Qualara.Db;

#pragma warning disable CA1303
namespace WwwShared.Map
{
    public class WwwMapItemBase<TId>
    {
        public TId MapId { get; set; }
        public TId GenomeDnaId { get; set; }
        public string MapName { get; set; }
        public int Length { get; set; }
        public string DistanceUnit { get; set; }
        public bool IsChromosome { get; set; }
        public TId MapSetId { get; set; }
        /// <summary>
        /// The synthetic remaining-maps node sets these to 1 and the collective length.
        /// </summary>
        public double? Start { get; set; }
        public double? End { get; set; }
        public string MapAccession { get; set; }
        public string Description { get; set; }
        public int OrderNo { get; set; }
    }
    
    public class WwwMapItem : WwwMapItemBase<NumId>
    {
    }
}
