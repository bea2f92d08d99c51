using Qualara.Common;

namespace EvvoLia.Annotation
{
    /// <summary>
    /// One exon of a gene: its interval, its number within the gene and whether it is the first,
    /// a middle, the last or the only exon.
    /// </summary>
    public class Exon : Interval
    {
        public enum EXON_TYPES
        {
            INTERNAL,
            INIT,
            TERM,
            SINGLE
        }

        public EXON_TYPES Type { get; set; }

        /// <summary>
        /// The exon type as stored in the fragment tables (INIT, INTERNAL, TERM, SINGLE).
        /// </summary>
        public string GetExonTypeName() => Type.ToString();

        public int ExonNo { get; set; }

        public Exon()
        {
        }

        public Exon(int start, int end) : base(start, end)
        {
        }

        public Exon(int start, int end, ORI ori) : base(start, end, ori)
        {
        }

        public override object Clone()
        {
            return new Exon(Start, End, Ori) { Name = Name, Type = Type, ExonNo = ExonNo };
        }
    }
}
