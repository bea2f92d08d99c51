/*
 * Holds one genome DNA record; InsertGenomeDnaFromFasta reads its run, organism, source,
 * accession, chromosome, description and version.
 */
using EvvoLia.Sequence;
using Qualara.Db;

namespace NorveRel {

    public class GenomeDna {
        public NumId GenomeDnaId;
        public Dna Seq;
        public string Source;
        public NumId OrganismId;
        public string AccessionNo;
        public int VersionNo;
        public NumId? ChromosomeId;
        public NumId RunId;
        public string Description;
    }

}
