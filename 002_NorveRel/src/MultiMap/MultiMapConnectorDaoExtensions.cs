using System.Linq;
using NorveRel.Orth;
using JetBrains.Annotations;

namespace NorveRel.MultiMap
{
    /// <summary>
    /// Extension helpers on the connector DAO for single line-pair queries.
    /// </summary>
    public static class MultiMapConnectorDaoExtensions
    {
        /// <summary>
        /// Execute a query for pre-compressed line connector data efficiently. This typically belongs to
        /// <see cref="IMultiMapConnectorDao.LoadCompressedLineConnectors"/>, but it's faster to provide specialized
        /// queries via VarietyLineLoader.
        /// </summary>
        /// <param name="multiMapConfig">Optional filtering configuration.</param>
        /// <param name="fromLine">The from-line.</param>
        /// <param name="toLine">The to-line.</param>
        public static CompressedTrackRelationSet LoadCompressedConnectors(this IMultiMapConnectorDao dao, [CanBeNull] IMultiMapControllerConfig multiMapConfig,
            VarietyLineKey fromLine, VarietyLineKey toLine)
        {
            var linePair = new VarietyLinePair(fromLine, toLine);
            // Legacy connectors are allowed when either side of the pair is a legacy line.
            var legacyAllowed = fromLine.IsLegacy || toLine.IsLegacy;
            var resultMap = dao.LoadCompressedLineConnectors(new[] { linePair }, multiMapConfig, legacyAllowed);
            // Returns null when nothing was loaded; otherwise it takes the first entry, since only
            // one pair was requested.
            return resultMap == null || resultMap.Count == 0 ? null : resultMap.First().Value;
        }
    }
}
