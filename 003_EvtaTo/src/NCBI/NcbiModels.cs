/*
 * Names the NCBI databases and retrieval modes. The members are lowercase, and an enum's ToString
 * yields the member name, so renaming a member changes the text it produces.
 */
namespace EvtaTo.NCBI
{
    public enum NcbiDb
    {
        bioproject,
        biosample,
        biosystems,
        books,
        cdd,
        gap,
        dbvar,
        epigenomics,
        nucest,
        gene,
        genome,
        gds,
        geoprofiles,
        nucgss,
        homologene,
        mesh,
        toolkit,
        ncbisearch,
        nlmcatalog,
        nuccore,
        omia,
        popset,
        probe,
        protein,
        proteinclusters,
        pcassay,
        pccompound,
        pcsubstance,
        pubmed,
        pmc,
        snp,
        sra,
        structure,
        taxonomy,
        unigene,
        unists
    }

    /// <summary>
    /// The members carry implicit values starting at zero: xml is 0, text is 1 and asn_1 is 2.
    /// </summary>
    public enum RetMode
    {
        xml,
        text,
        asn_1
    }
}
