/*
 * Holds a fixed set of string constants naming annotation methods; the private constructor at the
 * end keeps the class from being instantiated, so they are reached only through the type name.
 */
namespace EvvoLia.Annotation
{
    public sealed class AnnotMethods
    {
        public const string OCDNA = "OCDNA";
        public const string MRNA = "MRNA";
        public const string GENBANK = "GENBANK";
        public const string OCDNA_LOCUS = "OCDNA_LOCUS";
        public const string TIGR = "TIGR";
        public const string ARAGEN = "ARAGEN";
        public const string MANUAL = "MANUAL";
        public const string OCKHAM3 = "OCKHAM3-CDS";
        public const string JGI = "JGI";

        private AnnotMethods()
        { }
    }
}
