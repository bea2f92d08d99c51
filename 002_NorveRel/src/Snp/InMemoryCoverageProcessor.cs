/*
 * Runs the shared coverage encoding from AbstractCoverageProcessor but keeps its output as a
 * CompressedCoverageBlock in Result instead of writing it elsewhere.
 */
using Qualara.Db;

namespace NorveRel.Snp
{
    public class InMemoryCoverageProcessor : AbstractCoverageProcessor {

        /// <summary>
        /// Stays null until the base class calls SaveBinBytes. A later call replaces the earlier
        /// block.
        /// </summary>
        public CompressedCoverageBlock Result { get; private set; }

        public InMemoryCoverageProcessor(ICoverageRowIterator provider, NumId pairId) : base(provider, pairId) {
        }

        protected override void SaveBinBytes(NumId pairId, int binStart, int sum, int max, byte[] outBytes) {
            Result = new CompressedCoverageBlock(binStart, pairId.Value, sum, max, outBytes);
        }
    }
}
