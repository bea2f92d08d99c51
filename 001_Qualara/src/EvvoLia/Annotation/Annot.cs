using Qualara.Collections.Generic;
using Qualara.Common.ByteString;

namespace EvvoLia.Annotation
{
    public class Annot 
    {
        public ByteString DnaSeq { get; set; }

        private readonly QualaraList<Gene> geneList;
        public QualaraList<Gene> GeneList => geneList;

        /// <summary>
        /// The gene list is created once and never replaced; Clear only empties it.
        /// </summary>
        public Annot()
        {
            geneList = new QualaraList<Gene>();
        }

        /// <summary>
        /// Clears the gene list and resets an existing DNA sequence.
        /// </summary>
        public virtual void Clear()
        {
            GeneList.Clear();
            // A sequence that is already null stays null; only an existing one is replaced with an
            // empty one.
            if (DnaSeq != null) DnaSeq = new ByteString();
        }
    }
}
