/*
 * Serves SNP models for one library-genome pair from an in-memory list, which is either handed to
 * the constructor or loaded by GetAllSnps from inf_snp in position order. GetSnps returns that
 * list, filtered lazily to Region when a valid region is set. Two helpers build thinned providers
 * for the same data: one keeps every Nth SNP, the other keeps the first SNP in each 1000-position
 * key. Both return null when the source holds fewer than 20000 SNPs, because count / 10000 is then
 * at most 1.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Common.ByteString;
using Humanizer;
using Qualara.Db;
using Qualara.Threading;
using JetBrains.Annotations;

// ReSharper disable NonReadonlyMemberInGetHashCode

namespace NorveRel.Snp
{
    internal class DbSnpProvider : ISnpProvider
    {
        public NumId LibGenomePairId;

        private List<SnpModels.SnpModel> allSnps;

        public Interval Region;

        /// <summary>
        /// Zero until a list is supplied or loaded.
        /// </summary>
        public int SnpCount
        {
            get
            {
                if (allSnps == null) return 0;
                return allSnps.Count;
            }
        }

        public DbSnpProvider(NumId libGenomePairId)
        {
            LibGenomePairId = libGenomePairId;
        }

        public DbSnpProvider(NumId libGenomePairId, List<SnpModels.SnpModel> snps) : this(libGenomePairId)
        {
            allSnps = snps;
        }

        [CanBeNull]
        public DbSnpProvider CreateSampledProvider()
        {
            var l = new List<SnpModels.SnpModel>();

            // Example: 35000 SNPs gives sampleFreq 3, so the loop keeps the 3rd, 6th, and so on,
            // which is 11666 SNPs. This requires allSnps to be set.
            var sampleFreq = allSnps.Count / 10000;

            if (sampleFreq <= 1) return null;

            int p = sampleFreq;
            foreach (var snp in allSnps)
            {
                if (--p == 0)
                {
                    l.Add(snp);
                    p = sampleFreq;
                }
            }

            return new DbSnpProvider(LibGenomePairId, l);
        }

        /// <summary>
        /// Creates a provider to take densly distributed elements of another provider.
        /// </summary>
        /// <param name="snpProvider"></param>
        /// <param name="libGenomePairId"></param>
        /// <returns></returns>
        [CanBeNull]
        public static DbSnpProvider CreateSampledProviderWithKeys(ISnpProvider snpProvider, NumId libGenomePairId)
        {
            var snps = snpProvider.GetSnps().Snps;
            var l = new List<SnpModels.SnpModel>();

            var snpsList = snps as IList<SnpModels.SnpModel> ?? snps.ToList();  // Giving it a chance to avoid enumerating SnpTile more than once
            // Here sampleFreq serves only as the size threshold; the sampling below is by position
            // rather than by count.
            var sampleFreq = snpsList.Count() / 10000;

            if (sampleFreq <= 1) return null;

            int lastKey = -1;

            foreach (var snp in snpsList)
            {
                // Keeps the first SNP seen for each Pos / 1000 key and relies on position order.
                // For example, positions 5, 800, 1200, 1999 and 2500 keep 5, 1200 and 2500.
                int key = snp.Pos / 1000;
                if (key != lastKey)
                {
                    lastKey = key;
                    l.Add(snp);
                }
            }
            
            return new DbSnpProvider(libGenomePairId, l);
        }

        public InDelSnps GetSnps()
        {
            // The filter is a lazy Where over allSnps, so Region is read when the caller
            // enumerates, not when this method runs.
            if (Region != null && Region.IsValid)
                return new InDelSnps{Snps = allSnps.Where<SnpModels.SnpModel>(snp => Region.Contains(snp.Pos))};
            return new InDelSnps{Snps = allSnps};
        }

        /// <summary>
        /// Replaces any earlier list. Returns false on cancellation and leaves allSnps holding only
        /// the rows read so far.
        /// </summary>
        public bool GetAllSnps(QualaraDb db, [CanBeNull] ICancellableTask reporter = null)
        {
            allSnps = new List<SnpModels.SnpModel>();

            if (reporter != null)
                reporter.Progress = new ProgressInfo(0, 100, "Reading all SNPs into memory...");

            using (var reader = db.SelectB(@"
select
   pos
   , var1
   , var2
   , is_reference
from inf_snp
where lib_genome_pair_id=:libGenomePairId
order by pos",
   "libGenomePairId", LibGenomePairId))
            {
                while (reader.NextRow())
                {
                    if (reporter != null && reporter.IsCancelled()) return false;

                    // Read line
                    var pos = reader.GetInt32("pos") - 1;
                    // Only the first character of each allele string is kept; a null var2 becomes
                    // 'n' below.
                    var var1 = reader.GetString("var1")[0];
                    var var2 = reader.GetString("var2");

                    allSnps.Add(new SnpModels.SnpModel(pos, var1, var2?[0] ?? 'n', true) { IsReference = reader.GetBoolean("is_reference") });
                    // Progress text is updated once per 10000 SNPs read.
                    if (allSnps.Count%10000 == 0 && reporter != null)
                        reporter.Progress = new ProgressInfo(0, 100, 
                            "Reading all SNPs into memory... Read {0} SNPs".FormatWith(allSnps.Count));
                }
            }

            return true;
        }
    }
}
