using EvvoLia.Annotation;
using Qualara.Db;

namespace WwwShared.Annotation
{
    /// <summary>
    /// Gene coordinates of an annotation track as the web side draws them, with the gene's group,
    /// name and colour.
    /// </summary>
    public class WwwGeneCoords : GeneCoords
    {
        public NumId? GroupId { get; set; }
        public string GeneName { get; set; }
        /// <summary>
        /// The colour stored with the annotation, as ARGB; 0 when none is stored.
        /// </summary>
        public uint ColorArgb { get; set; }
    }
}
