/*
 * Holds one annotation group entry as settable properties: the track's id, type and name, the
 * organism name, and the map, map set and primary annotation ids.
 */
using Qualara.Db;
using static NorveRel.CommonModels.Maps;

namespace NorveRel.MultiMap
{
#pragma warning disable 1591 // disable documentation warnings
    public class AnnotGroupItem
    {
        public NumId TrackId { get; set; }
        public TrackType TrackType { get; set; }
        public string TrackName { get; set; }
        public string OrganismName { get; set; }
        public NumId MapId { get; set; }
        public NumId MapSetId { get; set; }
        public NumId PrimaryAnnotId { get; set; }
    }
#pragma warning restore
}
