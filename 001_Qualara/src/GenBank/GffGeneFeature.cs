/*
 * Turns tab-separated GFF-style records into Gene objects grouped by sequence name. Each line
 * becomes a GffGeneFeature that splits the nine columns and the attribute column, and the feature
 * asks its GffParseStrategy which gene name it belongs to. CreateGeneList expects the records
 * already grouped by that name. It builds exon-based genes marked GENE_MRNA and CDS-based genes
 * marked GENE_CDS through the shared CreateGene and GetGeneCoords, numbering each from a
 * per-strategy counter. The strategies differ in which attribute names a gene, which types are
 * kept, how qualifiers are gathered and whether UTR exons are merged with CDS exons into an extra
 * mRNA gene.
 */
using System.Collections.Generic;
using EvvoLia;
using EvvoLia.Annotation;
using Qualara.Common;
using Qualara.Db;

namespace Qualara.GenBank
{
    /// <summary>
    /// One parsed record: the nine tab-separated columns as typed properties, plus the attribute
    /// column as a tag-to-value map. The strategy passed in decides which gene name the record
    /// reports.
    /// </summary>
    public class GffGeneFeature
    {
        private string seqName;
        private string source;
        private string feature;

        /// <summary>
        /// Filled only by the constructor from column 9. It stays null when the record is empty or
        /// has fewer than nine columns, because the constructor returns before reaching it.
        /// </summary>
        private readonly Dictionary<string, string> attributeMap;

        /// <summary>
        /// Kept so GetGeneName can defer to the format-specific naming rule. It may be null, in
        /// which case GetGeneName returns "".
        /// </summary>
        private readonly GffParseStrategy parseStrategy;

        public string SeqName
        {
            get { return seqName; }
            private set
            {
                seqName = value;
                seqName.Trim();
            }
        }

        public string Source
        {
            get { return source; }
            private set
            {
                source = value;
                source.Trim();
            }
        }

        public string Feature
        {
            get { return feature; }
            private set
            {
                feature = value;
                feature.Trim();
            }
        }

        /// <summary>
        /// Start and End hold the column 4 and 5 values as written; GetGeneCoords later subtracts 1
        /// from both.
        /// </summary>
        public int Start { get; private set; }

        public int End { get; private set; }

        /// <summary>
        /// Stays 0 when column 6 is ".".
        /// </summary>
        public double Score { get; private set; }

        /// <summary>
        /// Set from column 7: "+" gives ORI.DIR, "-" gives ORI.OPP and "." gives ORI.NO; any other
        /// text leaves the enum's default.
        /// </summary>
        public ORI Strand { get; private set; }

        /// <summary>
        /// Stays 0 when column 8 is ".".
        /// </summary>
        public int Frame { get; private set; }

        public Dictionary<string, string> Attributes { get { return attributeMap; } }

        public GffGeneFeature(string record, GffParseStrategy parseStrategy)
        {
            this.parseStrategy = parseStrategy;
            // Null or empty input yields a feature with every column at its default and no
            // attribute map.
            if (string.IsNullOrEmpty(record)) return;
            // GenomicScaffold241	MIPS	CDS_predicted	5612	5861	0.683599	-	2	ID=1.015.chr4.1.20.CDS_predicted.2;Parent=1.015.chr4.1
            const char delim = '\t';
            string[] fields = record.Split(delim);
            // A record with fewer than nine columns, such as a line with no tabs, is left unparsed
            // the same way. Columns past the ninth are ignored.
            if (fields.Length < 9) return;
            SeqName = fields[0];
            Source = fields[1];
            Feature = fields[2];
            // Convert.ToInt32 throws FormatException for non-numeric coordinates, so a malformed
            // line stops construction here.
            Start = System.Convert.ToInt32(fields[3]);
            End = System.Convert.ToInt32(fields[4]);


            // The score is parsed with the invariant culture, so "0.683599" reads as a decimal
            // fraction even where the current culture uses a comma separator.
            if (fields[5].Trim() != ".")
                Score = System.Convert.ToDouble(fields[5], System.Globalization.CultureInfo.InvariantCulture);
            string tmp = fields[6].Trim();
            if (tmp == "+") Strand = ORI.DIR;
            else if (tmp == "-") Strand = ORI.OPP;
            else if (tmp == ".") Strand = ORI.NO;
            if (fields[7].Trim() != ".")
                Frame = System.Convert.ToInt32(fields[7]);


            attributeMap = ParseAttributes(fields[8]);

        }

        /// <summary>
        /// Splits column 9 on ';', then splits each trimmed token once at its first space or '='.
        /// Both "ID=g1" and 'gene_id "g1"' therefore give a tag and a value; in the second form the
        /// quotes stay in the value. Tokens with neither delimiter, such as the empty one after a
        /// trailing ';', are dropped. Tags are case-sensitive, and a tag repeated within one record
        /// makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private static Dictionary<string, string> ParseAttributes(string attributes)
        {
            Dictionary<string, string> tagValues = new Dictionary<string, string>();

            string[] tok = attributes.Split(';');
            char[] innerDelim = new char[] { ' ', '=' };
            for (int i = 0; i < tok.Length; ++i)
            {
                // The count of 2 keeps any later '=' or space inside the value, so "Note=a=b"
                // gives tag "Note" and value "a=b".
                string[] attrTok = tok[i].Trim().Split(innerDelim, 2);
                if (attrTok.Length == 2)
                    tagValues.Add(attrTok[0], attrTok[1]);
            }
            return tagValues;
        }

        /// <summary>
        /// Returns "" for a missing tag, so callers can test Length instead of null.
        /// </summary>
        public string GetStringAttribute(string tag)
        {
            if (attributeMap.ContainsKey(tag))
                return attributeMap[tag];

            return string.Empty;
        }

        /// <summary>
        /// Returns 0 for a missing tag; a present but non-numeric value throws FormatException from
        /// Convert.ToInt32.
        /// </summary>
        public int GetIntAttribute(string tag)
        {
            if (attributeMap.ContainsKey(tag))
                return System.Convert.ToInt32(attributeMap[tag]);
            return 0;
        }

        /// <summary>
        /// Whatever this returns is the key the strategy's CreateGeneList groups by and the value
        /// GetFeaturesByNameAndType matches against.
        /// </summary>
        public string GetGeneName()
        {
            if (parseStrategy == null)
                return "";
            return parseStrategy.GetGeneName(this);
        }

    }

    /// <summary>
    /// Strategy for files whose exon and CDS lines carry the gene name in a "name" attribute. The
    /// lines of one gene yield one exon-based and one CDS-based Gene.
    /// </summary>
    public class JgiExonCdsParseStrategy : GffParseStrategy
    {
        /// <summary>
        /// The lookup is case-sensitive, so a line tagged only "Name" reports "".
        /// </summary>
        public override string GetGeneName(GffGeneFeature feature)
        {
            return feature.GetStringAttribute("name");
        }

        /// <summary>
        /// The comparison is case-insensitive, so "EXON" or "cds" also pass.
        /// GetFeaturesByNameAndType later compares the type exactly, so only lines spelled "exon"
        /// or "CDS" end up in a Gene.
        /// </summary>
        public override bool IsNeeded(GffGeneFeature feature)
        {
            string tmpFeature = feature.Feature.ToLower();
            return tmpFeature == Exon.ToLower()
                   || tmpFeature == CDS.ToLower();
        }

        /// <summary>
        /// Seqname comes from the first feature. For every other tag the first non-empty value seen
        /// wins, so later exons cannot overwrite it. The tag exonnumber, matched
        /// case-insensitively, is skipped so no single exon's number is attached to the whole gene.
        /// </summary>
        protected override System.Collections.Specialized.NameValueCollection GatherQualifiers(List<GffGeneFeature> features)
        {
            System.Collections.Specialized.NameValueCollection qual = new System.Collections.Specialized.NameValueCollection();
            foreach (GffGeneFeature feature in features)
            {
                if (string.IsNullOrEmpty(qual[SeqNameTag]))
                    qual[SeqNameTag] = feature.SeqName;
                foreach (var pair in feature.Attributes)
                {
                    if (pair.Key.ToLower() != "exonnumber" &&
                        string.IsNullOrEmpty(qual[pair.Key]))
                        qual[pair.Key] = pair.Value;
                }
            }

            return qual;
        }

        /// <summary>
        /// For each gene name, builds up to two genes and files them under their seqname qualifier:
        /// one from the exon lines and one from the CDS lines. A name with neither contributes
        /// nothing, and the method returns null rather than an empty map when no gene was built.
        /// </summary>
        public override Dictionary<string, List<Gene>> CreateGeneList(Dictionary<string, List<GffGeneFeature>> dictionary)
        {
            Dictionary<string, List<Gene>> dictionaryGenes = new Dictionary<string, List<Gene>>();

            foreach (KeyValuePair<string, List<GffGeneFeature>> pair in dictionary)
            {
                string geneName = pair.Key;
                List<GffGeneFeature> list = pair.Value;
                Gene gene = CreateGene(list, geneName, Exon);
                if (gene != null)
                {
                    // Overrides the Method that CreateGene set to the raw type string, so the
                    // exon-based gene is marked as mRNA.
                    gene.GeneCoords.Method = GenomeAnnot.GENE_MRNA;
                    string seqName = gene.Qualifiers[SeqNameTag];
                    if (!dictionaryGenes.ContainsKey(seqName))
                        dictionaryGenes.Add(seqName, new List<Gene>());
                    dictionaryGenes[seqName].Add(gene);
                }

                gene = CreateGene(list, geneName, CDS);
                if (gene != null)
                {
                    gene.GeneCoords.Method = GenomeAnnot.GENE_CDS;
                    string seqName = gene.Qualifiers[SeqNameTag];
                    if (!dictionaryGenes.ContainsKey(seqName))
                        dictionaryGenes.Add(seqName, new List<Gene>());
                    dictionaryGenes[seqName].Add(gene);
                }
            }

            if (dictionaryGenes.Count == 0) return null;
            return dictionaryGenes;
        }
    }

    /// <summary>
    /// Strategy for files where the gene name sits in an "mRNA" attribute and UTR lines are
    /// separate from CDS lines. For each name it emits the CDS gene and, when UTRs exist, an extra
    /// mRNA gene made of the CDS exons plus the UTR exons.
    /// </summary>
    public class JgiUtrCdsParseStrategy : GffParseStrategy
    {

        public override string GetGeneName(GffGeneFeature feature)
        {
            // Uses the constant's value "mRNA" as the attribute tag.
            return feature.GetStringAttribute(mRNA);
        }

        /// <summary>
        /// Keeps every type except mRNA itself (case-insensitive), so CDS and both UTR spellings
        /// pass.
        /// </summary>
        public override bool IsNeeded(GffGeneFeature feature)
        {
            return feature.Feature.ToLower() != mRNA.ToLower();
        }

        /// <summary>
        /// No mRNA gene is produced without a CDS gene, because the UTR step runs inside the CDS
        /// branch. A name whose lines have CDS but no UTR gives only the CDS gene.
        /// </summary>
        public override Dictionary<string, List<Gene>> CreateGeneList(Dictionary<string, List<GffGeneFeature>> dictionary)
        {
            Dictionary<string, List<Gene>> dictionaryGenes = new Dictionary<string, List<Gene>>();

            foreach (KeyValuePair<string, List<GffGeneFeature>> pair in dictionary)
            {
                string geneName = pair.Key;
                List<GffGeneFeature> list = pair.Value;
                // Starts empty. CopyExonsAndQualifiers fills it with the CDS gene's qualifiers,
                // and it is then assigned to the extra mRNA gene.
                System.Collections.Specialized.NameValueCollection qual = new System.Collections.Specialized.NameValueCollection();
                Gene cdsGene = CreateGene(list, geneName, CDS);
                if (cdsGene != null)
                {
                    cdsGene.GeneCoords.Method = GenomeAnnot.GENE_CDS;
                    string seqName = cdsGene.Qualifiers[SeqNameTag];
                    if (!dictionaryGenes.ContainsKey(seqName))
                        dictionaryGenes.Add(seqName, new List<Gene>());
                    dictionaryGenes[seqName].Add(cdsGene);

                    GeneCoords mrnaCoords = new GeneCoords();
                    mrnaCoords.Method = GenomeAnnot.GENE_MRNA;
                    // Copies rather than shares the CDS exons, so the merge below can change End
                    // on the mRNA exons without touching the CDS gene.
                    CopyExonsAndQualifiers(cdsGene, mrnaCoords, qual);
                    bool haveUtr = false;
                    // The 5' UTR exons go in first, then the 3' UTR exons; ReorderExons below is
                    // what puts them in position with the CDS exons.
                    GeneCoords utrGeneCoords = GetUtrCoords(list, geneName, true);
                    if (utrGeneCoords != null)
                    {
                        foreach (Exon exon in utrGeneCoords.Exons)
                        {
                            mrnaCoords.AddExonOnly(exon);
                            haveUtr = true;
                        }
                    }
                    utrGeneCoords = GetUtrCoords(list, geneName, false);
                    if (utrGeneCoords != null)
                    {
                        foreach (Exon exon in utrGeneCoords.Exons)
                        {
                            mrnaCoords.AddExonOnly(exon);
                            haveUtr = true;
                        }
                    }
                    if (haveUtr)
                    {
                        mrnaCoords.ReorderExons();
                        // Joins each pair of touching exons. On ORI.DIR, an exon ending at 199 and
                        // one starting at 200 become one exon that ends where the second ends. On
                        // other strands coordinates run downward, so an end of 200 joins a start
                        // of 199.
                        for (int i = 0; i < mrnaCoords.Exons.Count - 1; ++i)
                        {
                            Exon e1 = mrnaCoords.Exons[i];
                            Exon e2 = mrnaCoords.Exons[i + 1];
                            int incrementPos = (e1.Ori == ORI.DIR) ? 1 : -1;
                            if (e1.End + incrementPos == e2.Start)
                            {
                                e1.End = e2.End;
                                mrnaCoords.Exons.RemoveAt(i + 1);
                                i = -1;//need to start over because mrnaCoords.Exons.Count has changed
                            }
                        }
                        cdsGene = new Gene(mrnaCoords);
                        // Numbered after the CDS gene, so the mRNA gene gets the next value from
                        // the shared counter.
                        mrnaCoords.GeneNo = new NumId(GetGeneNo());
                        cdsGene.Qualifiers = qual;
                        // This is the CDS gene's seqname because the qualifiers were copied from
                        // it, so its list already exists here.
                        seqName = cdsGene.Qualifiers[SeqNameTag];
                        if (!dictionaryGenes.ContainsKey(seqName))
                            dictionaryGenes.Add(seqName, new List<Gene>());
                        dictionaryGenes[seqName].Add(cdsGene);
                    }
                }
            }

            if (dictionaryGenes.Count == 0) return null;
            return dictionaryGenes;
        }

        /// <summary>
        /// Tries the two spellings in order and returns the first that matches any line of this
        /// gene. Matching is exact, so "Five_Prime_UTR" is not found. Returns null when neither
        /// spelling matches.
        /// </summary>
        private static GeneCoords GetUtrCoords(List<GffGeneFeature> list, string geneName, bool fivePrime)
        {
            string[] utrTypes = fivePrime
                                    ? new[] {"5'-UTR", "five_prime_utr"}
                                    : new[] {"3'-UTR", "three_prime_utr"};
            foreach (string utrType in utrTypes)
            {
                GeneCoords utrGeneCoords = GetGeneCoords(list, geneName, utrType);
                if (utrGeneCoords != null)
                {
                    return utrGeneCoords;
                }
            }
            return null;
        }

        /// <summary>
        /// Each exon is recreated from Start, End and Ori. A qualifier is added only when the sink
        /// has no non-empty value for that key, so existing entries are kept.
        /// </summary>
        private static void CopyExonsAndQualifiers(Gene sourceGene, GeneCoords sinkGeneCoords, System.Collections.Specialized.NameValueCollection qualifier)
        {
            foreach (Exon exon in sourceGene.GeneCoords.Exons)
                sinkGeneCoords.AddExonOnly(new Exon(exon.Start, exon.End, exon.Ori));
            foreach (string key in sourceGene.Qualifiers.AllKeys)
                if (string.IsNullOrEmpty(qualifier[key]))
                    qualifier.Add(key, sourceGene.Qualifiers[key]);
        }

        /// <summary>
        /// Uses the same first-value-wins merge as the exon/CDS strategy, but keeps every tag.
        /// </summary>
        protected override System.Collections.Specialized.NameValueCollection GatherQualifiers(List<GffGeneFeature> features)
        {
            System.Collections.Specialized.NameValueCollection qual = new System.Collections.Specialized.NameValueCollection();
            foreach (GffGeneFeature feature in features)
            {
                if (string.IsNullOrEmpty(qual[SeqNameTag]))
                    qual[SeqNameTag] = feature.SeqName;
                foreach (var pair in feature.Attributes)
                {
                    if (string.IsNullOrEmpty(qual[pair.Key]))
                        qual[pair.Key] = pair.Value;
                }
            }

            return qual;
        }
    }

    /// <summary>
    /// Strategy for GFF3 files linked by ID and Parent. Gene lines are used only to collect display
    /// names, and non-coding RNA groups are skipped. Each remaining transcript yields an exon-based
    /// gene and a CDS gene; when it has no exon lines but has UTRs, it also yields an mRNA gene
    /// assembled from UTR and CDS exons.
    /// </summary>
    public class Gff3ParseStrategy : GffParseStrategy
    {

        /// <summary>
        /// Records that define a transcript or gene are named by their own ID. Child records such
        /// as exon, CDS and UTR are named by their first Parent, so "Parent=t1,t2" files the line
        /// under "t1" only.
        /// </summary>
        public override string GetGeneName(GffGeneFeature feature)
        {
            if (feature == null)
                return string.Empty;

            if (IsMrna(feature) || IsGene(feature) || IsMicroRna(feature)
                || IsTransferRna(feature) || IsNonCodingRna(feature)
                || IsMrnaTeGene(feature) || IsSnoRna(feature) || IsSnRna(feature) || IsRRna(feature))
                return feature.GetStringAttribute("ID");
            return feature.GetStringAttribute("Parent").Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries)[0];
        }

        /// <summary>
        /// Null is treated as not needed.
        /// </summary>
        public override bool IsNeeded(GffGeneFeature feature)
        {
            if (feature == null)
                return false;
            return IsMrna(feature) || IsExon(feature) || IsCDS(feature) || IsGene(feature)
                || IsFivePrimeUtr(feature) || IsThreePrimeUtr(feature) || IsMicroRna(feature)
                || IsTransferRna(feature) || IsNonCodingRna(feature) || IsMrnaTeGene(feature)
                || IsSnoRna(feature) || IsSnRna(feature) || IsRRna(feature);
        }

        public override Dictionary<string, List<Gene>> CreateGeneList(Dictionary<string, List<GffGeneFeature>> dictionary)
        {
            Dictionary<string, List<Gene>> dictionaryGenes = new Dictionary<string, List<Gene>>();

            // Maps a gene ID to its Name attribute. It is filled from gene groups and read when a
            // later transcript group names that gene as Parent.
            Dictionary<string, string> geneDictionary = new Dictionary<string, string>();

            foreach (KeyValuePair<string, List<GffGeneFeature>> pair in dictionary)
            {
                string geneName = pair.Key;
                List<GffGeneFeature> list = pair.Value;
                // Empty groups are skipped; the gene-type test below looks only at the first
                // record.
                if (list.Count == 0) continue;

                GffGeneFeature firstElement = list[0];

                if (IsGene(firstElement))
                {
                    string label = firstElement.GetStringAttribute("Name");
                    string id = firstElement.GetStringAttribute("ID");
                    // Only a Name that differs from the ID is stored. A Name reaches a transcript
                    // only if its gene's group was visited earlier in this loop.
                    if (label.Length == 0 || label == id)
                        continue;//The id will be used
                    geneDictionary[id] = label;//Hashed so we can use the name later, maybe
                    continue;
                }

                // A group containing any miRNA, tRNA, ncRNA, mRNA_TE_gene, snoRNA, snRNA or rRNA
                // record is skipped entirely, even if it also has exons.
                if (IsMicroRna(list) || IsTransferRna(list) || IsNonCodingRna(list)
                    || IsMRnaTeGene(list) || IsSnoRna(list) || IsSnRna(list) || IsRRna(list))
                    continue;

                // Holds the attributes of the group's first mRNA line; they are appended to every
                // gene built below.
                System.Collections.Specialized.NameValueCollection qual = GetMrnaQualifiers(list);
                string parent = qual["Parent"];
                if (parent != null && geneDictionary.ContainsKey(parent))
                {
                    string tmp = geneDictionary[parent];
                    if (tmp.Length > 0)
                        qual["Name"] = System.Uri.UnescapeDataString(tmp);
                }

                // Records whether the exon lines produced a gene for this transcript.
                bool mrnaNotNeeded = false;
                Gene gene = CreateGene(list, geneName, Exon);
                if (gene != null)
                {
                    gene.GeneCoords.Method = GenomeAnnot.GENE_MRNA;
                    string seqName = gene.Qualifiers[SeqNameTag];
                    // NameValueCollection.Add appends, so a key already on the gene gets its
                    // values joined with a comma rather than replaced.
                    gene.Qualifiers.Add(qual);
                    if (!dictionaryGenes.ContainsKey(seqName))
                        dictionaryGenes.Add(seqName, new List<Gene>());
                    dictionaryGenes[seqName].Add(gene);
                    mrnaNotNeeded = true;
                }

                gene = CreateGene(list, geneName, CDS);
                if (gene != null)
                {
                    gene.GeneCoords.Method = GenomeAnnot.GENE_CDS;
                    string seqName = gene.Qualifiers[SeqNameTag];
                    gene.Qualifiers.Add(qual);
                    if (!dictionaryGenes.ContainsKey(seqName))
                        dictionaryGenes.Add(seqName, new List<Gene>());
                    dictionaryGenes[seqName].Add(gene);
                    if (!mrnaNotNeeded)//i.e. only include utrs if no mrna gene is defined
                    {
                        bool haveUtr = false;
                        // Uses the exact spellings "five_prime_UTR" and "three_prime_UTR".
                        GeneCoords utrGeneCoords = GetGeneCoords(list, geneName, FivePrimeUtr);
                        GeneCoords mrnaCoords = new GeneCoords();
                        mrnaCoords.Method = GenomeAnnot.GENE_MRNA;
                        if (utrGeneCoords != null)
                        {
                            foreach (Exon exon in utrGeneCoords.Exons)
                            {
                                mrnaCoords.AddExonOnly(exon);
                                haveUtr = true;
                            }
                        }
                        utrGeneCoords = GetGeneCoords(list, geneName, ThreePrimeUtr);
                        if (utrGeneCoords != null)
                        {
                            foreach (Exon exon in utrGeneCoords.Exons)
                            {
                                mrnaCoords.AddExonOnly(exon);
                                haveUtr = true;
                            }
                        }

                        if (haveUtr)
                        {

                            // The CDS exons are copied so the merge below does not alter the CDS
                            // gene. The UTR exons come from freshly built coordinates and are
                            // added as they are.
                            foreach (Exon exon in gene.GeneCoords.Exons)
                                mrnaCoords.AddExonOnly(new Exon(exon.Start, exon.End, exon.Ori));
                            mrnaCoords.ReorderExons();
                            // Uses the same adjacent-exon merge as the UTR/CDS strategy: each join
                            // extends the first exon to the second's End and restarts the scan
                            // from the first pair.
                            for (int i = 0; i < mrnaCoords.Exons.Count - 1; ++i)
                            {
                                Exon e1 = mrnaCoords.Exons[i];
                                Exon e2 = mrnaCoords.Exons[i + 1];
                                int incrementPos = (e1.Ori == ORI.DIR) ? 1 : -1;
                                if (e1.End + incrementPos == e2.Start)
                                {
                                    e1.End = e2.End;
                                    mrnaCoords.Exons.RemoveAt(i + 1);
                                    i = -1;
                                }
                            }

                            gene = new Gene(mrnaCoords);
                            mrnaCoords.GeneNo = new NumId(GetGeneNo());
                            gene.Qualifiers.Add(qual);
                            // Filed under the CDS gene's seqname, whose list was created just
                            // above.
                            dictionaryGenes[seqName].Add(gene);
                        }
                    }
                }
            }

            if (dictionaryGenes.Count == 0) return null;
            return dictionaryGenes;
        }

        /// <summary>
        /// Each of these list helpers returns true if any record in the group has that type, and
        /// false for an empty group.
        /// </summary>
        private static bool IsMicroRna(IEnumerable<GffGeneFeature> features)
        {
            foreach (GffGeneFeature gff in features)
            {
                if (IsMicroRna(gff))
                    return true;
            }
            return false;
        }

        private static bool IsTransferRna(IEnumerable<GffGeneFeature> features)
        {
            foreach (GffGeneFeature gff in features)
            {
                if (IsTransferRna(gff))
                    return true;
            }
            return false;
        }

        private static bool IsNonCodingRna(IEnumerable<GffGeneFeature> features)
        {
            foreach (GffGeneFeature gff in features)
            {
                if (IsNonCodingRna(gff))
                    return true;
            }
            return false;
        }

        private static bool IsMRnaTeGene(IEnumerable<GffGeneFeature> features)
        {
            foreach (GffGeneFeature gff in features)
            {
                if (IsMrnaTeGene(gff))
                    return true;
            }
            return false;
        }

        private static bool IsSnoRna(IEnumerable<GffGeneFeature> features)
        {
            foreach (GffGeneFeature gff in features)
            {
                if (IsSnoRna(gff))
                    return true;
            }
            return false;
        }

        private static bool IsSnRna(IEnumerable<GffGeneFeature> features)
        {
            foreach (GffGeneFeature gff in features)
            {
                if (IsSnRna(gff))
                    return true;
            }
            return false;
        }

        private static bool IsRRna(IEnumerable<GffGeneFeature> features)
        {
            foreach (GffGeneFeature gff in features)
            {
                if (IsRRna(gff))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps only the seqname of the first feature; the other attributes reach the genes
        /// through GetMrnaQualifiers.
        /// </summary>
        protected override System.Collections.Specialized.NameValueCollection GatherQualifiers(List<GffGeneFeature> features)
        {
            System.Collections.Specialized.NameValueCollection qual = new System.Collections.Specialized.NameValueCollection();
            foreach (GffGeneFeature feature in features)
            {
                if (string.IsNullOrEmpty(qual[SeqNameTag]))
                {
                    qual[SeqNameTag] = feature.SeqName;
                    break;
                }
            }

            return qual;
        }

        /// <summary>
        /// Copies all attributes of the first mRNA record (matched case-insensitively) and ignores
        /// later ones. Returns an empty collection when the group has none.
        /// </summary>
        private static System.Collections.Specialized.NameValueCollection GetMrnaQualifiers(IEnumerable<GffGeneFeature> features)
        {
            System.Collections.Specialized.NameValueCollection qual = new System.Collections.Specialized.NameValueCollection();
            foreach (GffGeneFeature feature in features)
            {
                if (feature.Feature.ToLower() == (mRNA.ToLower()))
                {
                    foreach (var pair in feature.Attributes)
                        qual[pair.Key] = pair.Value;
                    break;
                }
            }

            return qual;
        }

        /// <summary>
        /// IsGene, IsCDS and the two UTR checks compare case-insensitively and treat null as false,
        /// like the shared checks in the base class.
        /// </summary>
        private static bool IsGene(GffGeneFeature gf)
        {
            if (gf == null)
                return false;
            return gf.Feature.ToLower() == Gene.ToLower();
        }

        private static bool IsCDS(GffGeneFeature gf)
        {
            if (gf == null)
                return false;
            return gf.Feature.ToLower() == CDS.ToLower();
        }

        private static bool IsFivePrimeUtr(GffGeneFeature gf)
        {
            if (gf == null)
                return false;
            return gf.Feature.ToLower() == FivePrimeUtr.ToLower();
        }

        private static bool IsThreePrimeUtr(GffGeneFeature gf)
        {
            if (gf == null)
                return false;
            return gf.Feature.ToLower() == ThreePrimeUtr.ToLower();
        }
    }

    /// <summary>
    /// Base for the format strategies. It holds the feature-type constants, a gene counter and the
    /// shared code that turns one gene name's records of one type into a Gene.
    /// </summary>
    public abstract class GffParseStrategy
    {
        // ReSharper disable InconsistentNaming
        protected const string CDS = "CDS";
        protected const string mRNA = "mRNA";
        protected const string microRNA = "miRNA";
        protected const string SeqNameTag = "seqname";
        protected const string Exon = "exon";
        protected const string Gene = "gene";
        protected const string FivePrimeUtr = "five_prime_UTR";
        protected const string ThreePrimeUtr = "three_prime_UTR";
        protected const string tRNA = "tRNA";
        protected const string ncRNA = "ncRNA";
        protected const string mRNA_TE_gene = "mRNA_TE_gene";
        protected const string snoRna = "snoRNA";
        protected const string snRna = "snRNA";
        protected const string rRNA = "rRNA";


        // ReSharper restore InconsistentNaming

        private int geneNo = 0;

        public abstract string GetGeneName(GffGeneFeature feature);

        public abstract bool IsNeeded(GffGeneFeature feature);

        public abstract Dictionary<string, List<Gene>> CreateGeneList(Dictionary<string, List<GffGeneFeature>> dictionary);

        protected abstract System.Collections.Specialized.NameValueCollection GatherQualifiers(List<GffGeneFeature> features);

        /// <summary>
        /// Pre-increments the counter held by this strategy instance, so the first gene gets 1 and
        /// each later gene from the same instance gets the next number.
        /// </summary>
        protected int GetGeneNo()
        {
            return ++geneNo;
        }

        /// <summary>
        /// Returns null when no record in the list has both this gene name and exactly this type.
        /// Otherwise it numbers the gene, sets Method to the type string and asks the subclass for
        /// qualifiers built from the same records.
        /// </summary>
        public Gene CreateGene(List<GffGeneFeature> list, string geneName, string feature)
        {
            GeneCoords geneCoords = GetGeneCoords(list, geneName, feature);

            if (geneCoords == null) return null;

            Gene gene = new Gene(geneCoords);
            geneCoords.GeneNo = new NumId(GetGeneNo());
            geneCoords.Method = feature;
            // This list cannot be null here, because GetGeneCoords already found records for the
            // same name and type.
            List<GffGeneFeature> features = GetFeaturesByNameAndType(list, geneName, feature);
            gene.Qualifiers = GatherQualifiers(features);
            return gene;
        }

        /// <summary>
        /// Compares the name each record reports through its own strategy, and compares the type
        /// string with ==, which is case-sensitive. Returns null instead of an empty list.
        /// </summary>
        private static List<GffGeneFeature> GetFeaturesByNameAndType(IEnumerable<GffGeneFeature> list, string geneName, string feature)
        {
            List<GffGeneFeature> ret = new List<GffGeneFeature>();
            foreach (GffGeneFeature gffGeneFeature in list)
            {
                if (gffGeneFeature.GetGeneName() == geneName && gffGeneFeature.Feature == feature)
                    ret.Add(gffGeneFeature);
            }
            if (ret.Count > 0) return ret;
            return null;
        }

        /// <summary>
        /// Converts each matching record to an Exon with both coordinates reduced by 1, turning
        /// GFF's 1-based positions into 0-based ones. On ORI.OPP the two are swapped, so a "-" line
        /// from 5612 to 5861 becomes an Exon from 5860 to 5611. ORI.DIR and ORI.NO lines keep their
        /// order.
        /// </summary>
        protected static GeneCoords GetGeneCoords(List<GffGeneFeature> list, string geneName, string feature)
        {
            GeneCoords geneCoords = new GeneCoords();

            List<GffGeneFeature> features = GetFeaturesByNameAndType(list, geneName, feature);
            if (features == null) return null;

            List<Interval> exonList = new List<Interval>();
            foreach (GffGeneFeature f in features)
            {
                if (f.Strand == ORI.OPP)
                    exonList.Add(new Exon(f.End - 1, f.Start - 1, f.Strand));
                else
                    exonList.Add(new Exon(f.Start - 1, f.End - 1, f.Strand));
            }
            // This is always true once features is non-null, since each feature adds one exon.
            if (exonList.Count > 0)
            {
                geneCoords.AssignExons(exonList);
                return geneCoords;
            }

            return null;
        }

        /// <summary>
        /// Each shared type check compares case-insensitively with its constant and returns false
        /// for null.
        /// </summary>
        protected static bool IsMrna(GffGeneFeature gf)
        {
            if (gf == null)
                return false;
            return gf.Feature.ToLower() == mRNA.ToLower();
        }

        protected static bool IsMicroRna(GffGeneFeature gf)
        {
            if (gf == null)
                return false;
            return gf.Feature.ToLower() == microRNA.ToLower();
        }

        protected static bool IsTransferRna(GffGeneFeature gf)
        {
            if (gf == null)
                return false;
            return gf.Feature.ToLower() == tRNA.ToLower();
        }

        protected static bool IsNonCodingRna(GffGeneFeature gf)
        {
            if (gf == null)
                return false;
            return gf.Feature.ToLower() == ncRNA.ToLower();
        }

        protected static bool IsMrnaTeGene(GffGeneFeature gf)
        {
            if (gf == null)
                return false;
            return gf.Feature.ToLower() == mRNA_TE_gene.ToLower();
        }

        protected static bool IsSnoRna(GffGeneFeature gf)
        {
            if (gf == null)
                return false;
            return gf.Feature.ToLower() == snoRna.ToLower();
        }

        protected static bool IsSnRna(GffGeneFeature gf)
        {
            if (gf == null)
                return false;
            return gf.Feature.ToLower() == snRna.ToLower();
        }

        protected static bool IsRRna(GffGeneFeature gf)
        {
            if (gf == null)
                return false;
            return gf.Feature.ToLower() == rRNA.ToLower();
        }

        protected static bool IsExon(GffGeneFeature gf)
        {
            if (gf == null)
                return false;
            return gf.Feature.ToLower() == Exon.ToLower();
        }
    }

}
