/*
 * Map set record shape, generic over the id type, with WwwMapSetItem fixing ids to NumId; the
 * BLAST listing joins database files to it by MapSetId.
 */
using Qualara.Db;

namespace WwwShared.Map
{
    public class WwwMapSetItemBase<TId>
    {
        public TId MapSetId { get; set; }
        public TId OrganismId { get; set; }
        public string MapSetName { get; set; }
        public string OrganismName { get; set; }
        public string MapSetAccession { get; set; }
        public string Description { get; set; }
        public string DistanceUnit { get; set; }
        // optional data set
        public int? MapsCount { get; set; }
        public long? MapsLength { get; set; }
        /// <summary>
        /// The BLAST listing reads these with GetValueOrDefault, so a null count or length becomes
        /// 0 and that map set then gets no map list.
        /// </summary>
        public int? ChromosomeMapsCount { get; set; }
        public long? ChromosomeMapsLength { get; set; }

    }
    
    public class WwwMapSetItem : WwwMapSetItemBase<NumId>
    {
    }
}
