/*
 * Holds one gene annotation placed on a map: its map set and map, the map's name and length, the
 * annotation's start and end, method and gene name.
 */
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public class BlastAnnotationInfo
    {
        public NumId MapSetId { get; set; }

        public NumId MapId { get; set; }

        public string MapName { get; set; }

        public int MapLength { get; set; }

        public int StartPos { get; set; }

        public int EndPos { get; set; }

        public string Method { get; set; }

        public string GeneName { get; set; }

        public NumId AnnotId { get; set; }
    }
}
