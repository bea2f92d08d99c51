/*
 * Declares return-type values as lowercase members with no explicit values, so they number from
 * zero in declaration order.
 */
using System.Xml.Serialization;

namespace EvtaTo.NCBI
{
    public enum RetType
    {
        docsum,
        uilist,
        xml,
        full,
        summary,
        gene_table,
        alignmentscores,
        fasta,
        homologene,
        native,
        acc,
        seqid,
        gb,
        gbc,
        ft,
        gbwithparts,
        fasta_cds_na,
        fasta_cds_aa,
        est,
        gss,
        gp,
        gpc,
        ipg,
        medline,
        /// <summary>
        /// The @ prefix lets the C# keyword abstract serve as the member name.
        /// </summary>
        @abstract,
        flt,
        rsr,
        ssexemplar,
        chr,
        genxml,
        docset
    }
}
