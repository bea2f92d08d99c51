/*
 * Implements IBedGraphDao by handing every call, with its arguments unchanged, to the inherited
 * Execute over the chained daos. How Execute picks among them and what it returns is decided in
 * the base class, not here.
 */
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.Bed
{
    public class ChainedBedGraphDao : ChainedDao<IBedGraphDao>, IBedGraphDao
    {
        /// <summary>
        /// Creates the chain without passing any daos to the base.
        /// </summary>
        public ChainedBedGraphDao()
        {
        }

        /// <summary>
        /// Daos are passed to the base in the order given.
        /// </summary>
        public ChainedBedGraphDao(params IBedGraphDao[] daos) : base(daos)
        {
        }

        public CompressedBedGraphTile LoadBlock(NumId trackId, int tileStartNucs)
        {
            return Execute(d => d.LoadBlock(trackId, tileStartNucs));
        }

        public ICollection<CompressedBedGraphTile> LoadBlocks(NumId trackId, NumId quantRunId, string originalFileName, string originalMapName, ICollection<int> tileStartNucs)
        {
            return Execute(d => d.LoadBlocks(trackId, quantRunId, originalFileName, originalMapName, tileStartNucs));
        }

        public CompressedBedGraphTile LoadBlock(NumId quantRunId, string originalFileName, string originalMapName, int tileStartNucs)
        {
            return Execute(d => d.LoadBlock(quantRunId, originalFileName, originalMapName, tileStartNucs));
        }

        public NumId GetPairId(NumId quantRunId, NumId trackId, string originalMapName)
        {
            return Execute(d => d.GetPairId(quantRunId, trackId, originalMapName));
        }

        public byte[] LoadBedGraphIntermediateData(NumId trackId)
        {
            return Execute(d => d.LoadBedGraphIntermediateData(trackId));
        }

        /// <summary>
        /// Both max-value methods return the pair exactly as Execute yields it.
        /// </summary>
        public System.Tuple<double, double> GetMaxValueOnMapSet(NumId mapSetId, string trackName)
        {
            return Execute(d => d.GetMaxValueOnMapSet(mapSetId, trackName));
        }

        public System.Tuple<double, double> GetMaxValueOnTrack(NumId trackId)
        {
            return Execute(d => d.GetMaxValueOnTrack(trackId));
        }
    }
}
