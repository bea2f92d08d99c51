using System;
using System.Collections.Generic;
using System.Linq;
using EvvoLia;
using Qualara.IO;

namespace Qualara.GenBank
{
    /// <summary>
    /// Parses annotations of genes, mRNAs, and coding sequences of 
    /// genomic sequences stored in a file in the GFF format.
    /// </summary>
    /// <remarks>
    ///    http://gmod.org/wiki/GFF
    ///        https://jgi.doe.gov/user-program-info/pub-hmp/
    /// 
    ///    Developed for GeMoMa:
    /// 
    ///    The reader does not consider it important, if a line was removed by deleting an inner exon,
    ///    or changing all the 'transcript' lines to 'gene' lines:
    ///    - does not understand the colus9 of gff3 file, i.e. the extra annotations (genbank PROTEIN=<id>)
    ///    - does not understand the Note=similar field, it ignores these genes completely
    /// 
    /// 
    ///    Dot notation:
    ///        AT1G27400.1
    /// 
    ///    Note: revolved that   gene:AT1G27400 starts with then gene=AT1G27400.1
    ///          revolved that   transcript:AT1G27400.1 starts with then ID=AT1G27400.1-gene%3BName=AT1G27400.1
    ///   
    ///    Gene - base class for a Gene object model (out from the GFF file)
    ///    
    ///    (ex1) Human annotation Strategy
    ///    http://asia.ensembl.org/info/website/upload/gff3.html
    /// 
    ///    (ex2) JGI Plant sample
    ///    
    ///    ontig_01	JGI_assembler	repeat_region	1	2420	.	.	.	ID=repeat_region1;Target="Motif:Brapa_repeat_sa
    ///    ontig_01	JGI_assembler	repeat_region	5901	6499	.	.	.	ID=repeat_region2;Target="Sequence:AC243719.1_FG001 1 599
    ///    ontig_01	JGI_nnotator	gene	7601	13260	.	-	.	ID=Bra019828
    ///    ontig_01	JGI_nnotator	mRNA	7601	13260	.	-	.	ID=Bra019828.1;Parent=Bra019828
    ///    ontig_01	JGI_nnotator	exon	12103	13260	.	-	.	Parent=Bra019828.1
    ///    ontig_01	JGI_nnotator	CDS	12103	13260	.	-	.	ID=Bra019828.1.CDS;Parent=Bra019828.1
    ///    ontig_01	JGI_nnotator	exon	9596	9994	.	-	.	Parent=Bra019828.1
    ///    ontig_01	JGI_nnotator	CDS	9704	9994	.	-	.	ID=Bra019828.1.CDS_2;Parent=Bra019828.1
    ///    
    ///    Uses the entire CDS marked in the file (no exon details where used)
    ///    
    ///    (ex3) MSU7 format which stresses the UTRs (exon) and the CDS areas
    ///    Further defies the PROTEIN FIELDS area of GFF2
    ///    
    ///    Parses the Column 9 of a GFF file syntax examples
    ///    (ex4)
    ///    AB024591 GenBank   CDS    601     1729   .     +       .       Parent=AB024591.1.CDS.1;Note=Turnip%20crinkle%20virus%20protein;Alias=AB024591.1.CDS.1;PROTEIN=5_-_199214276,5_-_199214277
    ///    CHROMOSOME_I gene_predictor mRNA 4515 5344 . + . ID=gene1.1;genefinder_score=3;Parent=MAC4.1:4515;Target=MAC4.1:4515 0
    ///    
    ///    (ex5)
    ///    v20a.50272_single	einf	gene	11315	13002	.	+	.	ID=EINF|129790EST.mg3p.gb67.1281942;Name=129790EST.mg3p.gb67.1281942.EST;Note=similar	129790EST.mg3p.gb67.1281943.EST	11315	12945	0% divergence	;
    ///    
    ///    (ex6)
    ///    http://dictybase.org/gff/chromosome_1.gff3
    ///    /database/main/sources/dicty_primary_feature/raw_data/chr_gff3/chromosome_1.gff3
    ///    path of  grep 'Alias'  *.gff | grep 'MACR'
    ///    
    ///    DC1:1	dictyBase	gene	1	1146	.	+	.	ID=I7MH15;Alias=MACR1__CDS__3;display_name=I7MH15;dictyBase_id=DDB_G0278573;
    ///          Ontology_term=GO:0005739;protein_id=A7MH15;pubmed_id=21721748;status=Uncharacterized;synonym=MACR1__RE__1,MACR1__splice__1
    ///    DC1:1	dictyBase	non_coding_exon	1	61	.	+	.	Parent=I7MH15-R1;dictyBase_id=DDB_G0278573
    ///    DC1:1	dictyBase	CDS	62	1143	.	+	.	ID=I7MH15-p1;Alias=MACR1__CDS__3;Parent=I7MH15-R1;Name=I7MH15-p1.1;
    ///          dictyBase_id=DDB_G0278573;description=EIF4EBP2;length=360;protein_id=A7MH15;secondary_structure_computed
    ///    DC1:1	dictyBase	non_coding_exon	1144	1146	.	+	.	Parent=I7MH15-R1;dictyBase_id=DDB_G0278573
    ///    DC1:1	dictyBase	polypeptide_domain_region	706	762	.	+	.	ID=InterPro%3AIPR007332-I7MH15-p1;Alias=eIF4EBP_fam;
    ///          Target=InterPro:IPR007332%20706%20762%20%2b;dbxref=InterPro:IPR007332;description=Eukaryotic translation initiation factor 4E
    ///    
    ///    mRNA Gene Model
    ///    jgi (all)
    ///    Mips gene model  ("gene"               "primaryTranscript"  "transcript" "miRNA" "rRNA" "snoRNA"  "snRNA"             
    ///                       "tRNA" "ncRNA"              "mRNA_TE_gene"       "transposable_element" "transposable_element_gene")
    ///       "CDS"                "exon"               "five_prime_UTR"     "protein"            "three_prime_UTR"  
    /// </remarks>
    public class GffParser : IGenomeParser
    {
        public enum Strategy
        {
            JgiExonCds,
            JgiUtrCds,
            Gff3,
            Mips
        }

        private readonly QualaraInFile inFile;
        private IGenomeParseHandler handler;
        private readonly GffParseStrategy parseStrategy;
        private Dictionary<string, List<Gene>> geneListMap;
        private readonly GbFeature dummyGbFeature = new GbFeature();

        public GffParser(QualaraInFile inputFile, IGenomeParseHandler handler, GffParseStrategy parseStrategy)
        {
            if (inputFile == null)
            {
                throw new ArgumentNullException("inputFile");
            }

            if (parseStrategy == null)
            {
                throw new ArgumentNullException("parseStrategy");
            }

            inFile = inputFile;
            this.handler = handler;
            this.parseStrategy = parseStrategy;
            // Ordered parsing is the default: one sequence is read per call, and the input is
            // expected to be grouped by sequence.
            ParseOrderedGene = true;
        }

        public GffParser(QualaraInFile inputFile, IGenomeParseHandler handler, GffParser.Strategy strategy)
        {
            if (inputFile == null)
            {
                throw new ArgumentNullException("inputFile");
            }

            // Each enum value maps to exactly one strategy, which decides which lines are kept and
            // how genes are built.
            switch (strategy)
            {
                case GffParser.Strategy.JgiExonCds:
                    parseStrategy = new JgiExonCdsParseStrategy();
                    break;
                case GffParser.Strategy.JgiUtrCds:
                    parseStrategy = new JgiUtrCdsParseStrategy();
                    break;
                case GffParser.Strategy.Gff3:
                    parseStrategy = new Gff3ParseStrategy();
                    break;
                case GffParser.Strategy.Mips:
                    parseStrategy = new MipsParseStrategy();
                    break;
            }

            inFile = inputFile;
            this.handler = handler;
            ParseOrderedGene = true;
        }


        public IGenomeParseHandler Handler
        {
            get
            {
                return handler;
            }
            set
            {
                handler = value;
            }
        }

        public bool ParseOrderedGene { get; set; }

        private Dictionary<string, List<GffGeneFeature>> ParseGffFile(QualaraInFile file)
        {
            var features = new Dictionary<string, List<GffGeneFeature>>();

            if (parseStrategy == null)
            {
                return null;
            }

            while (true)
            {
                var line = file.ReadLine();

                // The end of the file ends parsing; empty lines are skipped below.
                if (line == null)
                {
                    break;
                }

                line = line.Trim();

                if (line.Length == 0)
                {
                    continue;
                }

                // Lines starting with # are directives or comments and carry no features.
                if (line.StartsWith("#"))
                {
                    continue;
                }

                GffGeneFeature f = new GffGeneFeature(line, parseStrategy);

                // Lines the strategy does not need never enter the gene groups.
                if (!parseStrategy.IsNeeded(f))
                {
                    continue;
                }

                // Lines are grouped by the gene name the strategy extracts.
                string geneName = f.GetGeneName();

                if (!features.ContainsKey(geneName))
                {
                    features.Add(geneName, new List<GffGeneFeature>());
                }

                features[geneName].Add(f);
            }

            return features;
        }

        /// <summary>
        /// Simplified parser that assumes the following:  if the parser see the first item in a new seq(i.e. scaffold) and there were exon lines read previous then it
        ///  stops parsing - and handles each set by scaffold - for this to be used - all the scaffolds must be sequential
        ///  <list>
        ///  <item>scaffoldA (3 exons for GeneX, 4 exons for GeneY)</item>
        ///  <item>scaffoldB (2 exons for GeneZ)</item>
        ///  <item>scaffoldC (1 exons for GeneW)</item>
        ///  </list>
        /// to use this - line must be sorted by sequence number and closely available - this is not a typical sequence genomic license
        /// </summary>
        private bool ParseOrderedGeneFeature()
        {
            string prevSeqName = "";
            var features = new Dictionary<string, List<GffGeneFeature>>();

            while (true)
            {
                var line = inFile.ReadLine();

                if (line == null)
                {
                    break;
                }

                line = line.Trim();

                if (line.Length == 0)
                {
                    continue;
                }

                if (line.StartsWith("#"))
                {
                    continue;
                }

                GffGeneFeature f = new GffGeneFeature(line, parseStrategy);

                if (!parseStrategy.IsNeeded(f))
                {
                    continue;
                }

                // The first needed line fixes which sequence this call reports.
                if (prevSeqName.Length == 0)
                {
                    prevSeqName = f.SeqName;
                }
                else
                {
                    if (prevSeqName != f.SeqName)
                    {
                        // The first line of the next sequence is pushed back so the next Parse
                        // call starts with it and no line is lost.
                        inFile.UnReadLine();
                        break;
                    }
                }

                string geneName = f.GetGeneName();

                if (!features.ContainsKey(geneName))
                {
                    features.Add(geneName, new List<GffGeneFeature>());
                }

                features[geneName].Add(f);
            }

            if (features.Count == 0)
            {
                return false;
            }

            // Only the first entry of the map is reported, so the strategy is expected to return
            // one sequence's genes here.
            var geneListMap = parseStrategy.CreateGeneList(features);

            if (geneListMap.Count == 0)
            {
                return false;
            }

            var geneList = geneListMap.First().Value;

            // Report found sequences.
            var annotHeader = new AnnotHeader
            {
                Definition = geneListMap.First().Key,
                Accession = geneListMap.First().Key
            };

            handler.GotHeader(annotHeader);
            foreach (var gene in geneList)
            {
                handler.GotGene(dummyGbFeature, gene, true);
            }

            return true;
        }

        /// <summary>
        /// Simple parse - gene exons can be anywhere in the file, but this uses memory
        /// there is complex logic to partion out the gene exons by scaffold, so does not assume input from a gene anntotator is in any order
        /// </summary>
        /// <returns></returns>
        private bool ReadEntireFileThenParse()
        {
            // check if parse first to fill out the geneListMap
            if (geneListMap == null)
            {
                // The whole file is read on the first call only. Later calls report the remaining
                // sequences from geneListMap.
                var features = ParseGffFile(inFile);

                if (features.Count == 0)
                {
                    return false;
                }

                geneListMap = parseStrategy.CreateGeneList(features);
            }

            if (geneListMap == null)
            {
                return false;
            }

            if (geneListMap.Count == 0)
            {
                return false;
            }

            var geneList = geneListMap.First().Value;

            var definition = geneListMap.First().Key; // scaffold name
            var annotHeader = new AnnotHeader
            {
                Definition = definition,
                Accession = definition
            };

            handler.GotHeader(annotHeader);

            foreach (var gene in geneList)
            {
                handler.GotGene(dummyGbFeature, gene, true);
            }

            // Removing the reported sequence lets the next call move on; once the map is empty,
            // Parse returns false.
            geneListMap.Remove(definition);

            return true;
        }

        public bool Parse()
        {
            // Each call reports at most one sequence through the handler, so callers repeat until
            // it returns false.
            return !ParseOrderedGene ? ReadEntireFileThenParse() : ParseOrderedGeneFeature();
        }
    }
}
