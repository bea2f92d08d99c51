using Qualara.Db;

namespace WwwShared.Annotation
{
    /// <summary>
    /// One annotation (gene model) as the web side shows it: where it lies, its map, map set and
    /// organism, and its name and function from the configured qualifiers.
    /// </summary>
    public class WwwAnnotDetails
    {
        public NumId AnnotId { get; set; }
        public string Method { get; set; }
        public NumId gDnaId { get; set; }
        public string Strand { get; set; }
        public int StartPos { get; set; }
        public int EndPos { get; set; }
        /// <summary>
        /// Null for cDNA methods when the database holds no CDS bounds.
        /// </summary>
        public int? CdsStart { get; set; }
        public int? CdsEnd { get; set; }
        public bool CdnaFlag { get; set; }
        public NumId OrganismId { get; set; }
        public string Organism { get; set; }
        public string Cultivar { get; set; }
        public int? GenomeVersion { get; set; }
        /// <summary>
        /// Null until the track is known.
        /// </summary>
        public NumId? TrackId { get; set; }
        public NumId MapId { get; set; }
        public NumId MapSetId { get; set; }
        public string MapName { get; set; }
        public string MapSetName { get; set; }
        public string Name { get; set; }
        public string Function { get; set; }
        /// <summary>
        /// The colour stored with the annotation, as ARGB.
        /// </summary>
        public int ColorArgb { get; set; }
    }
}
