/*
 * Holds one annotation reported as related: organism, chromosome, ids, base range, p-value, map
 * length and method. The string constants are labels for several of these values. ANNOT_ID and
 * P_VALUE differ in spelling from the property names they describe.
 */
using Qualara.Db;

namespace NorveRel.CommonModels
{
    public class RelatedAnnotation
    {
        public const string ORGANISM = "Organism";
        public const string CHROMOSOME = "Chromosome";
        public const string ANNOT_ID = "Annotation ID";
        public const string P_VALUE = "P-Value";
        public const string DATA = "Data";

        public string Organism { get; set; }
        public string ChromosomeName { get; set; }
        public NumId AnnotId { get; set; }
        public NumId MapSetId { get; set; }
        public NumId MapId { get; set; }
        public int StartPos { get; set; }
        public int EndPos { get; set; }
        public double PValue { get; set; }
        public int MapLength { get; set; }
        public string Method { get; set; }
    }
}
