using System;
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Tiles;

namespace NorveRel.Bed {
    /// <summary>
    /// There are two LoadBlock overloads: one keyed by track, one by quant run, file name and map
    /// name. tileStartNucs picks the tile in both.
    /// </summary>
    public interface IBedGraphDao : IDao {
        /// <param name="trackId">Only use this in background tasks (non-interactive).</param>
        CompressedBedGraphTile LoadBlock(NumId trackId, int tileStartNucs);

        /// <param name="quantRunId">If provided, ignores originalFileName</param>
        /// <param name="trackId">If provided, ignores originalFileName and quantRunId. Only use this in background tasks (non-interactive).</param>
        /// <param name="originalFileName">Leave empty if quantRunId or trackId is provided</param>
        /// <param name="originalMapName">If provided, used to look-up appropriate quant_pair. Only valid with strand-specific data</param>
        ICollection<CompressedBedGraphTile> LoadBlocks(NumId trackId, NumId quantRunId, string originalFileName, string originalMapName, ICollection<int> tileStartNucs);

        /// <param name="quantRunId">If provided, ignores originalFileName</param>
        /// <param name="originalMapName">If provided, used to look-up appropriate quant_pair. Only valid with strand-specific data</param>
        CompressedBedGraphTile LoadBlock(NumId quantRunId, string originalFileName, string originalMapName, int tileStartNucs);

        byte[] LoadBedGraphIntermediateData(NumId trackId);

        NumId GetPairId(NumId quantRunId, NumId trackId, string originalMapName);

        /// <summary>
        /// Both max-value lookups return a pair of doubles. This one is keyed by map set and track
        /// name, the next by track id.
        /// </summary>
        Tuple<double, double> GetMaxValueOnMapSet(NumId mapSetId, string trackName);
        Tuple<double, double> GetMaxValueOnTrack(NumId trackId);
    }
}
