/*
 * Extends the bed graph data access contract with write operations. It creates quant runs and
 * pairs, inserts or updates compressed tiles per pair, and saves a track's scaler data. A pair
 * links a quant run to a track and an original map name, and the pair's id keys the tile writes.
 */
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Files;
using NorveRel.QuantModels;
using NorveRel.Tiles;
using Qualara.IO;

namespace NorveRel.Bed {
    public interface IBedGraphDaoInternal : IBedGraphDao, IDao {
        NumId CreateQuantRun(QuantRun model, IExternalFileRecord metaData = null);
        NumId CreatePair(NumId quantRunId, NumId trackId, string originalMapName);
        QuantRunPair LoadPair(NumId quantRunId, NumId trackId, string originalMapName);

        int InsertBlocks(NumId quantPairId, IEnumerable<CompressedBedGraphTile> blocks);
        int UpdateBlocks(NumId quantPairId, IEnumerable<CompressedBedGraphTile> blocks);

        IList<BedGraphMap> GetBedGraphMaps(NumId quantRunId, string filePath, out ICollection<KeyValuePair<string, NumId>> loadedMatches);

        void SaveTrackMiddleData(NumId trackId, byte[] scalerBinary);
    }
}
