/*
 * Builds genes from MIPS-style GFF files where predicted_gene records are parents of mRNA records,
 * which in turn are parents of exon and CDS_predicted records. GetGeneName files mRNA and
 * predicted_gene lines under their own ID and the children under their Parent. Each mRNA's group
 * therefore holds its exons and CDS, while its predicted gene sits in a separate group.
 * CreateGeneList reads the predicted gene's attributes from that other group and attaches them to
 * an exon-based and a CDS-based Gene for each mRNA.
 */
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using EvvoLia;
using EvvoLia.Annotation;
using Qualara.Common;

namespace Qualara.GenBank
{
    public class MipsParseStrategy : GffParseStrategy
    {
        /// <summary>
        /// IsPredictedGene compares this constant against a lowercased type, so its all-lowercase
        /// value matters.
        /// </summary>
        public const string PredictedGene = "predicted_gene";
        public const string CdsPredicted = "CDS_predicted";
        public const string Id = "ID";
        public const string Parent = "Parent";

        /// <summary>
        /// Any other type gets "", so all such lines share one group with an empty name.
        /// </summary>
        public override string GetGeneName(GffGeneFeature feature)
        {
            if (IsMrna(feature) || IsPredictedGene(feature))
                return feature.GetStringAttribute(Id);
            if (IsCdsPredicted(feature) || IsExon(feature))
                return feature.GetStringAttribute(Parent);
            return string.Empty;
        }

        public override bool IsNeeded(GffGeneFeature feature)
        {
            return IsPredictedGene(feature) || IsMrna(feature) || IsCdsPredicted(feature) || IsExon(feature);
        }

        public override Dictionary<string, List<Gene>> CreateGeneList(Dictionary<string, List<GffGeneFeature>> dictionary)
        {
            Dictionary<string, List<Gene>> dictionaryGenes = new Dictionary<string, List<Gene>>();

            foreach (KeyValuePair<string, List<GffGeneFeature>> pair in dictionary)
            {
                string geneName = pair.Key;
                List<GffGeneFeature> list = pair.Value;
                // A group holding only its predicted_gene line serves as a source of attributes
                // and produces no gene.
                if (list.Count == 1 && IsPredictedGene(list[0]))
                    continue;
                GffGeneFeature mrna = list.FirstOrDefault(IsMrna);
                // The mRNA's Parent is the key of the predicted gene's group. That group's
                // attributes, except ID, are copied first; then Parent and ID are set from the
                // mRNA, so the gene-level ID never replaces the transcript's.
                string predictedGene = mrna.Attributes[Parent];
                NameValueCollection qual = new NameValueCollection();
                foreach (var hit in dictionary[predictedGene][0].Attributes)
                {
                    if (hit.Key != Id)
                        qual[hit.Key] = hit.Value;
                }
                qual[Parent] = predictedGene;
                qual[Id] = mrna.Attributes[Id];
                Gene gene = CreateGene(list, geneName, Exon);
                if (gene != null)
                {
                    gene.GeneCoords.Method = GenomeAnnot.GENE_MRNA;
                    string seqName = gene.Qualifiers[SeqNameTag];
                    gene.Qualifiers.Add(qual);
                    if (!dictionaryGenes.ContainsKey(seqName))
                        dictionaryGenes.Add(seqName, new List<Gene>());
                    dictionaryGenes[seqName].Add(gene);
                }
                gene = CreateGene(list, geneName, CdsPredicted);
                if (gene != null)
                {
                    gene.GeneCoords.Method = GenomeAnnot.GENE_CDS;
                    string seqName = gene.Qualifiers[SeqNameTag];
                    gene.Qualifiers.Add(qual);
                    if (!dictionaryGenes.ContainsKey(seqName))
                        dictionaryGenes.Add(seqName, new List<Gene>());
                    dictionaryGenes[seqName].Add(gene);
                }
            }

            if (dictionaryGenes.Count == 0) return null;
            return dictionaryGenes;
        }

        /// <summary>
        /// Takes the seqname from the first feature only; an empty list gives an empty collection.
        /// </summary>
        protected override NameValueCollection GatherQualifiers(List<GffGeneFeature> features)
        {
            NameValueCollection qual = new NameValueCollection();
            if (features.Count > 0)
                qual[SeqNameTag] = features[0].SeqName;
            return qual;
        }

        private static bool IsPredictedGene(GffGeneFeature gf)
        {
            if (gf == null)
                return false;
            return gf.Feature.ToLower() == PredictedGene;
        }
        private static bool IsCdsPredicted(GffGeneFeature gf)
        {
            if (gf == null)
                return false;
            return gf.Feature.ToLower() == CdsPredicted.ToLower();
        }
    }
}
