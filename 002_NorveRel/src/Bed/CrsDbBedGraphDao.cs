/*
 * Reads and writes bedgraph tiles and the records that own them in the quant_tile, quant_run_pair,
 * quant_run and quant_run_qualifier tables. Each operation is a static method that takes an open
 * QualaraDb, paired with an instance wrapper that opens its own connection: OpenConnection(true)
 * for reads, OpenConnection(false) for writes, with a commit after the static call returns. Tile
 * positions are 0-based in CompressedBedGraphTile and 1-based in the database, so every write and
 * lookup adds 1 to a position and every read subtracts 1. A quant_pair_id from LoadPair or
 * CreatePair ties a run and map name (and optionally a track) to its tiles, so the pair must exist
 * before InsertBlocks or UpdateBlocks use it. NaN tile limits are stored as SQL null and come back
 * as NaN.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using NorveRel.Files;
using NorveRel.QuantModels;
using NorveRel.Tiles;

namespace NorveRel.Bed {
    /// <summary>
    /// This DAO contains methods specifically for reading/writing BedGraph
    /// data in the quant tile database.
    /// </summary>
    public class CrsDbBedGraphDao : CrsDbDao, IBedGraphDaoInternal {

        /// <summary>
        /// LoadTrackMiddleData uses this name for both its column-existence check and its read.
        /// SaveTrackMiddleData and both SQL texts spell the column out literally, so a rename has
        /// to change all of them together.
        /// </summary>
        public const string MIDDLE_DATA_COLUMN_NAME = "lowres_data";
        /// <summary>
        /// The trailing space lets callers append a join directly. The column list must match what
        /// CreateTile reads by name.
        /// </summary>
        private const string SELECT_TILE_BASE =
            "select start_pos, end_pos, min_value, max_value, block from quant_tile ";

        /// <summary>
        /// The tile is found through the pair's track_id, with stored start_pos equal to
        /// tileStartNucs + 1 (tileStartNucs 64000 matches start_pos 64001). Only the first row is
        /// used, and null is returned when no row matches.
        /// </summary>
        public static CompressedBedGraphTile LoadBlock(QualaraDb db, NumId trackId, int tileStartNucs) {
            using (QualaraResultSet rs = db.SelectB(
                $"{SELECT_TILE_BASE}join quant_run_pair using (quant_pair_id) " +
                $"where track_id = :pairId and start_pos = :tileStart",
                "pairId", trackId, "tileStart", tileStartNucs + 1)) {
                if (rs.NextRow()) {
                    return CreateTile(rs);
                }
            }
            return null;
        }

        public CompressedBedGraphTile LoadBlock(NumId trackId, int tileStartNucs) {
            using (var conn = OpenConnection(true)) {
                return LoadBlock(conn.Db, trackId, tileStartNucs);
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when trackId is invalid. Only trackId and the start
        /// positions reach the query. Rows come back in database order, and a start with no stored
        /// tile is simply absent, so the result can hold fewer tiles than tileStartNucs.
        /// </summary>
        public static ICollection<CompressedBedGraphTile> LoadBlocks(QualaraDb db, NumId trackId, NumId quantRunId, string originalFileName, string originalMapName, ICollection<int> tileStartNucs) {
            if (!trackId.IsValid) {
                return null;
            }
            
            var results = new List<CompressedBedGraphTile>(tileStartNucs.Count);
            // This value is passed as the fetch-size argument of every subset query below.
            int oneMbInRows = 1048576;
            // Starts are shifted to 1-based before splitting, so {0, 64000} queries {1, 64001}.
            // SplitInClause yields subsets, and each subset runs as its own in-list query whose
            // rows are appended to the same results list.
            foreach (var blockSubset in QueryUtils.SplitInClause(tileStartNucs.Select(nuc => nuc + 1))) {
                using (QualaraResultSet rs = db.SelectWithFetchSizeB(
                    $"{SELECT_TILE_BASE}join quant_run_pair using (quant_pair_id) where track_id = :trackId and start_pos in (:tileStart<list(int)>)",
                    oneMbInRows, "trackId", trackId, "tileStart", blockSubset.CastList<int>())) {
                    while (rs.NextRow()) {
                        results.Add(CreateTile(rs));
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// The invalid-track check is repeated here so that no connection is opened for a call that
        /// would return null anyway.
        /// </summary>
        public ICollection<CompressedBedGraphTile> LoadBlocks(NumId trackId, NumId quantRunId, string originalFileName, string originalMapName, ICollection<int> tileStartNucs) {
            if (!trackId.IsValid) {
                return null;
            }
            using (var conn = OpenConnection(true)) {
                return LoadBlocks(conn.Db, trackId, quantRunId, originalFileName, originalMapName, tileStartNucs);
            }
        }

        /// <summary>
        /// Matches on quant_run_id, the original map name and the 1-based tile start; the file name
        /// is not used, as the run id names the file. Throws when quantRunId is invalid instead of
        /// returning null.
        /// </summary>
        public static CompressedBedGraphTile LoadBlock(QualaraDb db, NumId quantRunId, string originalFileName, string originalMapName, int tileStartNucs) {
            // Unlike the track-based overloads, an invalid id throws here rather than yielding
            // null.
            if (!quantRunId.IsValid) {
                throw new ArgumentException("quantRunId must be valid", "quantRunId");
            }
            using (QualaraResultSet rs = db.SelectB(
                $"{SELECT_TILE_BASE}join quant_run_pair using (quant_pair_id) " +
                $"where quant_run_id = :quantRunId and original_map_name = :mapName and start_pos = :tileStart",
                "quantRunId", quantRunId, "mapName", originalMapName, "tileStart", tileStartNucs + 1)) {
                if (rs.NextRow()) {
                    return CreateTile(rs);
                }
            }
            return null;
        }

        public CompressedBedGraphTile LoadBlock(NumId quantRunId, string originalFileName, string originalMapName, int tileStartNucs) {
            if (!quantRunId.IsValid) {
                throw new ArgumentException("quantRunId must be valid", "quantRunId");
            }
            using (var conn = OpenConnection(true)) {
                return LoadBlock(conn.Db, quantRunId, originalFileName, originalMapName, tileStartNucs);
            }
        }

        /// <summary>
        /// Both start_pos and end_pos lose 1, so a row with start_pos 64001 and end_pos 128000
        /// becomes a tile spanning 64000 to 127999. Null limits become NaN, which the insert and
        /// update methods map back to null.
        /// </summary>
        private static CompressedBedGraphTile CreateTile(QualaraResultSet rs) {
            return new CompressedBedGraphTile(
                    rs.GetInt32("start_pos") - 1,
                    rs.GetInt32("end_pos") - 1,
                    rs.GetDoubleNullable("min_value") ?? double.NaN,
                    rs.GetDoubleNullable("max_value") ?? double.NaN,
                    rs.GetBytes("block"));
        }

        /// <summary>
        /// Creates a new quant_tile rows for given block.  Expected to
        /// run within a CrsDbTranaction
        /// </summary>
        /// <param name="db">an existing connection to the database</param>
        /// <param name="quantPairId">the quant_pair.id foreign key.</param>
        /// <param name="blocks">block to insert</param>
        /// <returns>rows affected (should be same as count)</returns>
        public static int InsertBlocks(QualaraDb db, NumId quantPairId, IEnumerable<CompressedBedGraphTile> blocks) {
            int result = 0;
            foreach (CompressedBedGraphTile block in blocks) {
                // Each tile is a separate insert statement, and the method returns the sum of the
                // rows each statement reports. Nothing is committed here; the caller's connection
                // or transaction decides that.
                result += db.DmlB(
                    $"insert into quant_tile " +
                    $"  (quant_pair_id, min_value, max_value, start_pos, end_pos, block)" +
                    $" values " +
                    $"  (:quantPairId, :minValue, :maxValue, :startPos, :endPos, :blockBytes)", 
                    "quantPairId", quantPairId, "minValue", double.IsNaN(block.MinValue) ? (double?)null : block.MinValue,
                    "maxValue", double.IsNaN(block.MaxValue) ? (double?)null : block.MaxValue,
                    "startPos", block.Start + 1, "endPos", block.End + 1, "blockBytes", block.Buffer);
            }
            return result;
        }

        /// <summary>
        /// Inserts blocks to the database and commits.
        /// </summary>
        /// <param name="quantPairId">the quant_pair.id foreign key.</param>
        /// <param name="blocks">block to insert</param>
        /// <returns>rows affected (should be same as count)</returns>
        public int InsertBlocks(NumId quantPairId, IEnumerable<CompressedBedGraphTile> blocks) {
            int result = 0;
            // The commit runs only after every block has been inserted. An exception during the
            // loop skips this method's commit.
            using (var conn = OpenConnection(false)) {
                result = InsertBlocks(conn.Db, quantPairId, blocks);
                conn.Commit();
            }
            return result;
        }

        public static int UpdateBlocks(QualaraDb db, NumId quantPairId, IEnumerable<CompressedBedGraphTile> blocks) {
            int result = 0;
            foreach (CompressedBedGraphTile block in blocks) {
                // Rows are matched on pair id and the 1-based start only. end_pos is left
                // unchanged, and a tile whose start has no row adds 0 to the count instead of
                // being inserted.
                result += db.DmlB(
                    "update quant_tile set " +
                    "  min_value = :minValue, " +
                    " max_value = :maxValue, " +
                    "  block = :blockBytes " +
                    "where " +
                    "quant_pair_id = :quantPairId and start_pos = :startPos",
                    "quantPairId", quantPairId, "minValue", double.IsNaN(block.MinValue) ? (double?)null : block.MinValue,
                    "maxValue", double.IsNaN(block.MaxValue) ? (double?)null : block.MaxValue,
                    "startPos", block.Start + 1, 
                    "blockBytes", block.Buffer);
            }
            return result;
        }

        public int UpdateBlocks(NumId quantPairId, IEnumerable<CompressedBedGraphTile> blocks) {
            int result = 0;
            using (var conn = OpenConnection(false)) {
                result = UpdateBlocks(conn.Db, quantPairId, blocks);
                conn.Commit();
            }
            return result;
        }

        /// <summary>
        /// Lookup order is as follows. With a valid trackId, match run plus track when the run id
        /// is valid, otherwise track alone. If that finds nothing, or the track is invalid, fall
        /// back to run plus map name when a map name is given. Each query returns its first row
        /// only.
        /// </summary>
        public static QuantRunPair LoadPair(QualaraDb db, NumId quantRunId, NumId trackId, string originalMapName) {
            // Query by track ID?
            if (trackId.IsValid) {
                // A valid run id narrows the track lookup to that run. Without one, any pair
                // carrying the track matches.
                if (quantRunId.IsValid) {
                    using (QualaraResultSet rs = db.SelectB(
                        "select quant_pair_id, original_map_name, track_id from quant_run_pair "
                        + "where quant_run_id = :quantRunId and track_id = :trackId",
                        "quantRunId", quantRunId, "trackId", trackId)) {
                        if (rs.NextRow()) {
                            return GetPair(rs);
                        }
                    }
                }
                else {
                    using (QualaraResultSet rs = db.SelectB(
                    "select quant_pair_id, original_map_name, track_id from quant_run_pair "
                    + "where track_id = :trackId",
                    "trackId", trackId)) {
                        if (rs.NextRow()) {
                            return GetPair(rs);
                        }
                    }
                }
            }

            // Query by quant run and nuc map name?
            if (!String.IsNullOrEmpty(originalMapName)) {
                using (QualaraResultSet rs = db.SelectB(
                    "select quant_pair_id, original_map_name, track_id from quant_run_pair "
                    + "where quant_run_id = :quantRunId and original_map_name = :mapName",
                    "quantRunId", quantRunId, "mapName", originalMapName)) {
                    if (rs.NextRow()) {
                        return GetPair(rs);
                    }
                }
            }

            // Didn't find one
            return null;
        }

        public QuantRunPair LoadPair(NumId quantRunId, NumId trackId, string originalMapName) {
            using (var conn = OpenConnection(true)) {
                return LoadPair(conn.Db, quantRunId, trackId, originalMapName);
            }
        }

        /// <summary>
        /// Returns NumId.INVALID_ID when no pair is found, which lets callers test IsValid instead
        /// of null.
        /// </summary>
        public NumId GetPairId(NumId quantRunId, NumId trackId, string originalMapName) {
            QuantRunPair pair = LoadPair(quantRunId, trackId, originalMapName);
            return (pair != null) ? pair.QuantPairId : NumId.INVALID_ID;
        }

        /// <summary>
        /// track_id is read as nullable because CreatePair stores null for an invalid track.
        /// </summary>
        private static QuantRunPair GetPair(QualaraResultSet rs) {
            return new QuantRunPair {
                QuantPairId = rs.GetNumId("quant_pair_id"),
                OriginalMapName = rs.GetString("original_map_name"),
                TrackId = rs.GetNumIdNullable("track_id"),
            };
        }

        public static NumId CreatePair(QualaraDb db, NumId quantRunId, NumId trackId, string originalMapName) {
            // An invalid trackId is bound as null rather than as its id value. The new
            // quant_pair_id comes back through the returning clause's out parameter and becomes
            // the scalar result.
            return (NumId)db.InsertScalarB(
                "insert into quant_run_pair " +
                "  (quant_run_id, track_id, original_map_name) " +
                "values " +
                "  (:quantRunId, :trackId, :originalMapName) " +
                "returning quant_pair_id into :quantPairId<numid,out>",
                "quantRunId", quantRunId, "trackId", trackId.IsValid ? trackId : (NumId?)null,
                "originalMapName", originalMapName);
        }

        public NumId CreatePair(NumId quantRunId, NumId trackId, string originalMapName) {
            // Opens a non-read-only connection and commits the insert.
            using (var conn = OpenConnection(false)) {
                NumId pairId = CreatePair(conn.Db, quantRunId, trackId, originalMapName);
                conn.Commit();
                return pairId;
            }
        }

        /// <summary>
        /// Validates the process run id, inserts the description first when one is given without a
        /// DecrId, then inserts the run and one quant_run_qualifier row per qualifier. The model is
        /// updated in place with DecrId and QuantRunId, so calling again with the same model reuses
        /// the stored description id.
        /// </summary>
        public static NumId CreateQuantRun(QualaraDb db, QuantRun model, IExternalFileRecord metaData = null) {
            if (!model.RunId.IsValid) {
                throw new ArgumentException("Supplied process run id for creating Quant Run is invalid.", "model.RunId");
            }
            if (model.Description != null && !model.DecrId.IsValid) {
                // The description id is stored on the model before the run insert so that the run
                // row can reference it through descr_id.
                model.DecrId = MapDb.InsertDescription(db, model.Description, true);
            }
            // RenderType is stored as its ToString text, so reading it back depends on those names
            // staying unchanged.
            model.QuantRunId = (NumId)db.InsertScalarB(
                "insert into quant_run " +
                "(run_id, render_type, log_base, display_name, descr_id) " +
                "values " +
                "(:runId, :renderType, :logBase, :displayName, :descrId) " +
                "returning quant_run_id into :quantRunId<numid,out>",
                "runId", model.RunId, "renderType", model.RenderType.ToString(), 
                "logBase", model.LogBase, "displayName", model.DisplayName, 
                "descrId", model.DecrId);
            // A null Qualifiers collection is skipped. Each entry becomes one row keyed by the
            // QuantRunId just assigned, so duplicate keys produce duplicate rows.
            if(model.Qualifiers != null) {
                foreach(var pair in model.Qualifiers) {
                    db.DmlB(
                        "insert into quant_run_qualifier (quant_run_id, qual_name, qual_value) values (:quantRunId, :qualName, :qualValue)",
                        "quantRunId", model.QuantRunId, "qualName", pair.Key, 
                        "qualValue", pair.Value);
                }
            }
            return model.QuantRunId;
        }

        public NumId CreateQuantRun(QuantRun model, IExternalFileRecord metaData = null) {
            // The same check is done before opening a connection, so an invalid model never opens
            // a writable connection.
            NumId runId = model.RunId;
            if (!runId.IsValid) {
                throw new ArgumentException("Supplied process run id for creating Quant Run is invalid.", "model.RunId");
            }
            // Opens a non-read-only connection and commits the inserts.
            using (var conn = OpenConnection(false)) {
                runId = CreateQuantRun(conn.Db, model, metaData);
                conn.Commit();
            }
            return runId;
        }

        public IList<BedGraphMap> GetBedGraphMaps(NumId quantRunId, string filePath, out ICollection<KeyValuePair<string, NumId>> loadedMatches) {
            loadedMatches = null;
            return null;
        }

        /// <summary>
        /// Writes the binary to every quant_run_pair row with this track_id, and to none if no row
        /// has it. There is no commit here.
        /// </summary>
        public static void SaveTrackMiddleData(QualaraDb db, NumId trackId, byte[] scalerBinary) {
            db.DmlB(@"
update 
   quant_run_pair 
set 
   lowres_data = :middleData
where 
   track_id = :trackId",
                "middleData", scalerBinary, "trackId", trackId);
        }

        public void SaveTrackMiddleData(NumId trackId, byte[] scalerBinary) {
            using (var conn = OpenConnection(false)) {
                SaveTrackMiddleData(conn.Db, trackId, scalerBinary);
                conn.Commit();
            }
        }

        public static byte[] LoadTrackMiddleData(QualaraDb db, NumId trackId) {
            // When the schema has no lowres_data column, this returns null instead of running a
            // query that would fail.
            if(!QualaraDbHelper.ColumnsExist(db, "quant_run_pair", MIDDLE_DATA_COLUMN_NAME)) {
                return null;
            }
            using (QualaraResultSet rs = db.SelectB(@"
select
   lowres_data
from
   quant_run_pair
where
   track_id = :trackId", 
                "trackId", trackId)) {
                // Only the first matching pair's data is returned, and null is returned when no
                // pair has the track.
                if (rs.NextRow()) {
                    return rs.GetBytes(MIDDLE_DATA_COLUMN_NAME);
                }
            }    
            return null;
        }

        public byte[] LoadBedGraphIntermediateData(NumId trackId) {
            using (var conn = OpenConnection(true)) {
                return LoadTrackMiddleData(conn.Db, trackId);
            }
        }

        /// <summary>
        /// Builds two lists of 0-based rectangles per tile: one carrying the tile's minimum and one
        /// its maximum. A tile with a null limit is left out of that limit's list only, so the two
        /// lists can differ in length.
        /// </summary>
        public static void GetLowResolutionTiles(QualaraDb db, NumId trackId, out IList<BedRectangleInt> minLowResRectangles, out IList<BedRectangleInt> maxLowResRectangles) {
            // The lists are created before the query so that both out parameters are non-null, and
            // empty when the track has no tiles.
            minLowResRectangles = new List<BedRectangleInt>();
            maxLowResRectangles = new List<BedRectangleInt>();
            using (QualaraResultSet rs = db.SelectB(@"
select 
   start_pos, 
   end_pos, 
   min_value, 
   max_value, 
   line_count 
from 
   quant_tile 
   join quant_run_pair using (quant_pair_id) 
where track_id = :trackId", "trackId", trackId)) {
                foreach(QualaraResultSet r in rs) {
                    int startPos = r.GetInt32("start_pos") - 1;
                    int endPos = r.GetInt32("end_pos") - 1;
                    double minValue = r.GetDoubleNullable("min_value") ?? double.NaN;
                    double maxValue = r.GetDoubleNullable("max_value") ?? double.NaN;
                    if(!double.IsNaN(minValue)) {
                        minLowResRectangles.Add(new BedRectangleInt { StartNuc = startPos, EndNuc = endPos, Value = minValue });
                    }
                    if(!double.IsNaN(maxValue)) {
                        maxLowResRectangles.Add(new BedRectangleInt { StartNuc = startPos, EndNuc = endPos, Value = maxValue });
                    }
                }
            }
            // The query has no order by, so each list is sorted by StartNuc here. Starts 64000 and
            // 0 end up as 0 then 64000.
            minLowResRectangles.Sort((r1, r2) => r1.StartNuc - r2.StartNuc);
            maxLowResRectangles.Sort((r1, r2) => r1.StartNuc - r2.StartNuc);
        }

        public void GetLowResolutionTiles(NumId trackId, out IList<BedRectangleInt> minLowResRectangles, out IList<BedRectangleInt> maxLowResRectangles) {
            using (var conn = OpenConnection(true)) {
                GetLowResolutionTiles(conn.Db, trackId, out minLowResRectangles, out maxLowResRectangles);
            }
        }

        /// <summary>
        /// Item1 holds the largest stored min_value and Item2 the largest max_value. A null
        /// aggregate, as when no tiles matched, becomes 0.0.
        /// </summary>
        private static Tuple<double, double> GetMaxMinFromResultSet(QualaraResultSet rs) {

            // Note the order: the negative maximum comes first, then the positive maximum.
            var negativeMax = (rs.GetDoubleNullable("max_negative") ?? 0.0);
            var positiveMax = (rs.GetDoubleNullable("max_positive") ?? 0.0);

            var maxVal = new Tuple<double, double>(negativeMax, positiveMax);
            return maxVal;
        }

        /// <summary>
        /// Aggregates over the tiles of every track with this name on any map in the map set. An
        /// aggregate query without group by returns one row even when nothing matches, so the usual
        /// no-match result is (0.0, 0.0) rather than null.
        /// </summary>
        public static Tuple<double, double> GetMaxValueOnMapSet(QualaraDb db, NumId mapSetId, string trackName) {
            using (QualaraResultSet rs = db.SelectB(@"
select 
  max(qt.max_value) as max_positive,
  max(qt.min_value) as max_negative
from
   track t
   join mk_map mm on mm.map_id = t.map_id
   join quant_run_pair qrp on qrp.track_id = t.track_id
   join quant_tile qt on qt.quant_pair_id = qrp.quant_pair_id
where
   mm.map_set_id = :mapSetId
   and t.track_name = :trackName ", "mapSetId", mapSetId, "trackName", trackName)) {
                if (rs.NextRow()) {
                    return GetMaxMinFromResultSet(rs);
                }
                else {
                    return null;
                }
            }
        }

        public Tuple<double, double> GetMaxValueOnMapSet(NumId mapSetId, string trackName) {
            using (var conn = OpenConnection(true)) {
                return GetMaxValueOnMapSet(conn.Db, mapSetId, trackName);
            }
        }

        /// <summary>
        /// Same aggregate as GetMaxValueOnMapSet, restricted to one track. A track with no tiles
        /// likewise yields (0.0, 0.0).
        /// </summary>
        public static Tuple<double, double> GetMaxValueOnTrack(QualaraDb db, NumId trackId) {
            using (QualaraResultSet rs = db.SelectB(@"
select 
  max(qt.max_value) as max_positive,
  max(qt.min_value) as max_negative
from
   track t
   join quant_run_pair qrp on qrp.track_id = t.track_id
   join quant_tile qt on qt.quant_pair_id = qrp.quant_pair_id
where
   t.track_id = :trackId ", "trackId", trackId)) {
                if (rs.NextRow()) {
                    return GetMaxMinFromResultSet(rs);
                }
                else {
                    return null;
                }
            }
        }

        public Tuple<double, double> GetMaxValueOnTrack(NumId trackId) {
            using (var conn = OpenConnection(true)) {
                return GetMaxValueOnTrack(conn.Db, trackId);
            }
        }

    }
}
