/*
 * Models a personal-genome variant site as a map region plus its list of alleles, and classifies
 * the variant once, in the constructor, from those alleles and the span. ToString writes the site
 * as a tab-separated line whose allele, frequency and score columns are built from the same list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Qualara.BrowserExtensibleData
{
    public class PgSnpItem : MapRegion
    {
        public PgSnpItem(string mapName, int start, int end, IList<PgAllele> alleles) : base(mapName, start, end)
        {
            if (alleles == null)
                throw new ArgumentNullException("alleles");

            Alleles = alleles;

            // A "-" allele marks an indel. A zero-width site (start equals end) is an Insertion,
            // otherwise a Deletion, so alleles "A" and "-" at 10..10 give Insertion and at 10..12
            // give Deletion. Without a "-" the site is an Snp.
            if (alleles.Any(x => x.Allele == "-"))
                VariantType = start == end ? PgVariantType.Insertion : PgVariantType.Deletion;
            else
                VariantType = PgVariantType.Snp;
        }

        public IList<PgAllele> Alleles { get; private set; }

        public PgVariantType VariantType { get; private set; }

        public override string ToString()
        {
            // Start and End are shifted back by one on output, and numbers use the invariant
            // culture, so alleles A and G with frequencies 0.5 give "A/G", "2" and "0.5,0.5".
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}", MapName, Start - 1, End - 1,
                string.Join("/", Alleles.Select(x => x.Allele).ToArray()), Alleles.Count,
                string.Join(",", Alleles.Select(x => x.Frequency.ToString(CultureInfo.InvariantCulture)).ToArray()),
                string.Join(",", Alleles.Select(x => x.Score.ToString(CultureInfo.InvariantCulture)).ToArray()));
        }
    }

    public class PgAllele
    {
        /// <summary>
        /// Only allele is required. IsReference defaults to false, and frequency and score default
        /// to 0.
        /// </summary>
        public PgAllele(string allele, bool isReference = false, float frequency = 0, float score = 0)
        {
            if (allele == null)
                throw new ArgumentNullException("allele");

            Allele = allele;
            IsReference = isReference;
            Frequency = frequency;
            Score = score;
        }

        public string Allele { get; private set; }

        public bool IsReference { get; private set; }

        public float Frequency { get; private set; }

        public float Score { get; private set; }

        public override string ToString()
        {
            return Allele;
        }
    }
}
