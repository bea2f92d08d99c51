using Qualara.Common;
using Qualara.Db;

namespace EvvoLia.Sequence
{
    //contig is an extened Dna as it is basically seq
    public class Contig : Dna
    {
        //this contig to which gdna this contig helongs
        private NumId genomeDnaId;
        public NumId GenomeDnaId
        {
            get { return this.genomeDnaId; }
            set { this.genomeDnaId = value; }
        }

        //position in the original genomic seq
        private Interval<int> globalPos;
        /// <summary>
        /// Where this contig sits in the genomic sequence named by GenomeDnaId.
        /// </summary>
        public Interval<int> GlobalPos
        {
            get { return this.globalPos; }
            set { this.globalPos = value; }
        }

        //default constructor
        public Contig() : base()
        {           
        }
    }
}
