using System;
using System.Collections.Generic;
using System.Linq;
using EvvoLia;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;

namespace Qualara.GenBank
{
    /// <summary>
    /// This is LTR to ARA Gene paresr
    /// http://gene.oit.umich.edu/help/blast_result_decoding_information.php
    ///   For obtaining 
    ///        exon info, see Example 2.
    ///        CDS info see Example 3.    
    /// Note1: LTR result file has Reverse strand exons like 12 to 10 (not 10 to 12)
    /// Note2: LTR gene model also has the first and last exon flattened into CDS
    ///       A protein can occur from many exons, therefore an optimization process is done
    ///       to define CDS modeled as one or more exons and containing
    ///         1 CDSf (first ), then optional CDSi, then 1 CDSl (last exon ), or optional CDSo can
    ///         stand alone instead of CDSf ,CDSi,CDSl.     
    /// Note3: CDS can be found at mulitple of 3. This is the 3 reading frame again
    ///        providing evidence that LTR results are exons and not possbile paralogs
    ///   
    ///       Sequence:tair7P.1 From:1 To:27210
    ///       Score	ExonNum	GeneNum	Type	Start	Nucleotide Changes	End
    ///       77.1	+1	3	Exon	3569	None	4686
    ///       341.8	+1	3	CDSf	3569	None	3730
    ///       218.8	+1	3	CDSi	3731	P56T	3876
    ///       184.6	+1	3	CDSi	3877	P80T	4014
    ///       254.4	+1	3	CDSi	4015	E125G G129E	4135
    ///       149.9	+1	3	CDSi	4136	P165S	4203
    ///       109.1	+1	3	CDSi	4204	V188I S191I K193I M197I	4413
    ///       166.9	+1	3	CDSi	4414	R258P	4544
    ///       77.1	+1	3	CDSl	4545	None	4686 
    /// </summary>
    public class AraGeneParser : IGenomeParser
    {
        private QualaraInFile InputFile { get; set; }

        /// <summary>
        /// The same empty feature object is passed to the handler for every gene, since this format
        /// carries no feature record.
        /// </summary>
        private readonly GbFeature DummyGbFeature = new GbFeature();

        public AraGeneParser(QualaraInFile inputFile, IGenomeParseHandler handler)
        {
            if (inputFile == null)
            {
                throw new ArgumentNullException("inputFile");
            }
            InputFile = inputFile;
            Handler = handler;
        }

        private static string GetSequenceName(string line)
        {
            if (line == null)
            {
                throw new ArgumentNullException("line");
            }

            // Returning null keeps Parse looking for the header. A header that does not split into
            // exactly three tokens gives an empty name, which still ends the search.
            if (!line.StartsWith("Seq name:"))
            {
                return null;
            }

            var tokens = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 3)
            {
                return tokens[2].Trim();
            }
            return string.Empty;
        }

        private static Exon CreateExon(AraGeneFeature feature)
        {
            if (feature == null)
            {
                throw new ArgumentNullException("feature");
            }

            // File coordinates are 1-based and become 0-based. Opposite-strand rows list the
            // higher coordinate first, so start and end are swapped.
            if (feature.Strand != ORI.OPP)
            {
                return new Exon(feature.Start - 1, feature.End - 1, feature.Strand);
            }
            return new Exon(feature.End - 1, feature.Start - 1, feature.Strand);
        }

        private static GeneCoords CreateGeneCoords(NumId geneNo)
        {
            return new GeneCoords
            {
                Method = GenomeAnnot.GENE_CDS,
                GeneNo = geneNo
            };
        }

        private static GeneCoords CreateGeneCoords(NumId geneNo, IList<AraGeneFeature> exons)
        {
            if (exons == null)
            {
                throw new ArgumentNullException("exons");
            }

            // Genes with no features are dropped; null means "skip this gene" to CreateGeneList.
            if (exons.Count == 0)
            {
                return null;
            }

            if (exons.Count == 1)
            {
                // if the only one feature isn't a CDS, the gene is'nt usable
                var singleExon = exons[0];
                // A one-feature gene is kept only when that feature is a standalone CDS (CDSo).
                if (singleExon.Feature != AraGeneFeature.CDSo)
                {
                    return null;
                }

                var exon = CreateExon(singleExon);

                return new GeneCoords(
                    new List<Common.Interval> { exon },
                    geneNo,
                    NumId.INVALID_ID,
                    GenomeAnnot.GENE_CDS,
                    null);
            }
            var maxExonNo = exons.Max(e => e.FeatureNumber);
            var strand = exons.First().Strand;

            AraGeneFeature first;
            AraGeneFeature last;

            // On the opposite strand the numbering runs the other way, so the highest-numbered
            // feature is the first CDS. A missing feature number 1 makes First() throw.
            switch (strand)
            {
                case ORI.DIR:
                    first = exons.Where(e => e.FeatureNumber == 1).First();
                    last = exons.Where(e => e.FeatureNumber == maxExonNo).First();
                    break;
                case ORI.OPP:
                    first = exons.Where(e => e.FeatureNumber == maxExonNo).First();
                    last = exons.Where(e => e.FeatureNumber == 1).First();
                    break;
                // Genes without a known strand are dropped.
                default:
                    return null;
            }

            // if the first exon isn't the first CDS feature - not usable
            if (first.Feature != "CDSf")
            {
                return null;
            }

            // if the last exon isn't the last CDS feature - not usable
            if (last.Feature != "CDSl")
            {
                return null;
            }

            var result = new GeneCoords(
                exons.Select(ee =>
                {
                    var exon = CreateExon(ee);
                    return new Common.Interval(exon.Start, exon.End);
                }).ToList(),
                geneNo,
                NumId.INVALID_ID,
                GenomeAnnot.GENE_CDS,
                null);

            if (result.Exons.Count <= 0)
            {
                return null;
            }

            return result;
        }

        private static List<Gene> CreateGeneList(Dictionary<NumId, List<AraGeneFeature>> features)
        {
            if (features == null)
            {
                throw new ArgumentNullException("features");
            }

            var result = new List<Gene>();

            foreach (var pair in features)
            {
                var geneCoords = CreateGeneCoords(pair.Key, pair.Value);
                if (geneCoords == null)
                {
                    continue;
                }
                var gene = new Gene(geneCoords);
                result.Add(gene);
            }

            return result;
        }

        public IGenomeParseHandler Handler { get; set; }


        public bool Parse()
        {
            var features = new Dictionary<NumId, List<AraGeneFeature>>();

            string seqName = null;

            while (true)
            {
                var line = InputFile.ReadLine();
                if (line == null)
                {
                    break;
                }

                line = line.Trim();

                if (line.Length == 0)
                {
                    continue;
                }

                // Lines before the "Seq name:" header are ignored, and feature parsing starts only
                // after it.
                if (seqName == null)
                {
                    seqName = GetSequenceName(line);
                }
                else
                {
                    // The protein section that follows the feature table is not read.
                    if (line == "Predicted protein(s):")
                    {
                        break;
                    }

                    // Rows that do not have the expected shape are skipped rather than failing the
                    // parse.
                    var f = AraGeneFeature.ParseLine(line);

                    if (f == null)
                    {
                        continue;
                    }

                    // Rows are grouped by gene number in the order they appear.
                    if (!features.ContainsKey(f.GeneNumber))
                    {
                        features.Add(f.GeneNumber, new List<AraGeneFeature>());
                    }

                    features[f.GeneNumber].Add(f);
                }
            }

            // False means no sequence was reported, and the handler has not been called.
            if (features.Count == 0)
            {
                return false;
            }

            var genes = CreateGeneList(features);
            if (genes.Count == 0)
            {
                return false;
            }

            // Only one sequence is read per file, and its name serves as both definition and
            // accession.
            var annotHeader = new AnnotHeader
            {
                Definition = seqName,
                Accession = seqName
            };
            Handler.GotHeader(annotHeader);
            foreach (var gene in genes)
            {
                Handler.GotGene(DummyGbFeature, gene, true);
            }

            return true;
        }
    }
}
