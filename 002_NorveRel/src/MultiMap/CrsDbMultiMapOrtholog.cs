/*
 * Stores and reads ortholog relation sets in the multi_map_ortholog table, either as one row per
 * track pair or as one packed row for a group of sets. Single-pair rows are written with equal min
 * and max track IDs and no meta_block. Grouped rows carry a track-ID range, map set and track
 * names, and a meta_block header. The reader tells the two apart only by whether meta_block is
 * null. Before single-pair rows are bulk-inserted, each pair is flipped so its from-track ID is
 * the smaller, and any existing row for that pair is deleted, so a repeated insert replaces rather
 * than adds. Large ID lists are cut with QueryUtils.SplitInClause before they go into IN clauses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Query;
using NorveRel.Orth;
using Utf8Json;

namespace NorveRel.MultiMap {
    public static class CrsDbMultiMapOrtholog {
        /// <summary>
        /// Upper bound on the summed EstimatedSizeBytes of the sets in one bulk-insert batch; the
        /// check runs after a set is counted, so a batch can pass it by up to one set.
        /// </summary>
        private const int MAX_BYTES_IN_BATCH = 10 * 1024 * 1024; // 10 Mb
        /// <summary>
        /// Caps both the number of pairs in one pre-insert DELETE statement and the number of rows
        /// in one bulk-insert batch.
        /// </summary>
        private const int MAX_ITEMS_IN_BATCH = 500;

        /// <summary>
        /// Reads by map set and track. With both keys the pair is put in a fixed order before
        /// matching. With only fromMapSetTrack, rows with that key on either side match. With no
        /// keys the whole table is read, minus any excluded IDs.
        /// </summary>
        public static ICollection<MultiMapRelationResult> GetMultiMapOrthologs(
                IQualaraDbConnection conn,
                MapSetTrackKey fromMapSetTrack = null,
                MapSetTrackKey toMapSetTrack = null,
                bool loadMetaOnly = false,
                IList<NumId> excludeRecords = null) {
            return DoGetMultiMapOrthologs(conn, loadMetaOnly, fromMapSetTrack, toMapSetTrack, excludeRecords);
        }
        
        public static ICollection<MultiMapRelationResult> GetMultiMapOrthologs(IQualaraDbConnection conn,
                IList<NumId> recordIds) {
            var results = new List<MultiMapRelationResult>();
            // Each part from SplitInClause becomes its own SELECT, and the results are
            // concatenated in part order; this overload always loads compressed blocks.
            foreach (var recordIdsPart in QueryUtils.SplitInClause(recordIds)) {
                results.AddRange(DoGetMultiMapOrthologs(conn, recordIdsPart.ToList()));
            }
            return results;
        }

        public static int InsertGroupedSets(
                IQualaraDbConnection conn,
                MapSetTrackKey from,
                MapSetTrackKey to,
                IList<CompressedTrackRelationSet> sets,
                string analysis,
                string idSequenceName = null) {
            // An empty list touches no table and reports zero.
            if (sets.Count == 0) {
                return 0;
            }
            // A single set is written as an ordinary single-pair row through InsertSets, so it
            // also goes through the flip and pre-delete steps; the row's analysis comes from the
            // set's own Analysis value and it reads back as a SingleSet.
            if (sets.Count == 1) {
                KeyValuePair<OrthSetKey, CompressedTrackRelationSet> pair =
                        new KeyValuePair<OrthSetKey, CompressedTrackRelationSet>(
                                new OrthSetKey(
                                    from.MapSetId, from.TrackName, sets[0].FromTrackId,
                                    to.MapSetId, to.TrackName, sets[0].ToTrackId), sets[0]);
                List<KeyValuePair<OrthSetKey, CompressedTrackRelationSet>> pairs =
                        new List<KeyValuePair<OrthSetKey, CompressedTrackRelationSet>> { pair };
                return InsertSets(conn, pairs, idSequenceName);
            }
            // Two or more sets are packed into one row.
            return DoInsertGroupedOrthSets(conn, from, to, analysis, sets, idSequenceName);
        }

        public static int InsertSets(
                IQualaraDbConnection conn,
                IEnumerable<KeyValuePair<OrthSetKey, CompressedTrackRelationSet>> trackOrthSets,
                string idSequenceName = null) {
            return InsertIndividualSetsInBatch(conn, trackOrthSets, idSequenceName);
        }

        public static void DeleteRecords(
                IQualaraDbConnection conn, MapSetTrackToMapSetTrackKey key) {
            // Grouped rows hold the map set and track names in their own columns, so they are
            // matched on those columns directly.
            conn.Db.DmlB(
@"DELETE FROM multi_map_ortholog
   WHERE FROM_MAP_SET_ID=:fm AND FROM_TRACK_NAME=:ft AND TO_MAP_SET_ID=:tm AND TO_TRACK_NAME=:tt",
                "fm", key.From.MapSetId, "ft", key.From.TrackName,
                "tm", key.To.MapSetId, "tt", key.To.TrackName);
            // Delete records in a different order: big records with
            // concrete track IDs must be deleted first
            List<NumId> recordIds = new List<NumId>();
            // Rows whose four name columns are all null are found through their track IDs, joining
            // each track to its map and map set; the two OR branches match the key in either
            // direction, because a stored pair may be flipped relative to the key.
            using (var res = conn.Db.SelectB(
@"SELECT multi_map_ortholog_id FROM multi_map_ortholog mmo
   join track t1 on (t1.track_id = mmo.from_track_id)
   join mk_map m1 on (m1.map_id = t1.map_id)
   join map_set ms1 on (ms1.map_set_id = m1.map_set_id)
   join track t2 on (t2.track_id = mmo.to_track_id)
   join mk_map m2 on (m2.map_id = t2.map_id)
   join map_set ms2 on (ms2.map_set_id = m2.map_set_id)
   WHERE (mmo.from_map_set_id is null AND mmo.from_track_name is null AND mmo.to_map_set_id is null AND mmo.to_track_name is null)
    AND ((ms1.map_set_id=:fm AND t1.track_name=:ft AND ms2.map_set_id=:tm AND t2.track_name=:tt)
         OR (ms2.map_set_id=:fm AND t2.track_name=:ft AND ms1.map_set_id=:tm AND t1.track_name=:tt))",
                    "fm", key.From.MapSetId, "ft", key.From.TrackName,
                    "tm", key.To.MapSetId, "tt", key.To.TrackName)) {
                while (res.NextRow()) {
                    recordIds.Add(res.GetNumId(0));
                }
            }
            // The collected IDs are removed in IN-clause-sized parts by the overload below.
            DeleteRecords(conn, recordIds);
        }

        public static void DeleteRecords(IQualaraDbConnection conn, ICollection<NumId> recordIds) {
            foreach (var recordIdsPart in QueryUtils.SplitInClause(recordIds)) {
                conn.Db.DmlB(@"delete from multi_map_ortholog where multi_map_ortholog_id in (:ids<list(numid)>)", "ids", recordIdsPart.ToList());
            }
        }


        private static int DoInsertGroupedOrthSets(
                IQualaraDbConnection conn,
                MapSetTrackKey from,
                MapSetTrackKey to,
                string analysis,
                IList<CompressedTrackRelationSet> setList,
                string idSequenceName) {
            // Min and max start at opposite Int64 extremes so the first set replaces both; with
            // the two or more sets that InsertGroupedSets sends here, each bound ends as a real
            // track ID.
            NumId fromTrackIdMin = new NumId(Int64.MaxValue);
            NumId fromTrackIdMax = new NumId(Int64.MinValue);
            NumId toTrackIdMin = new NumId(Int64.MaxValue);
            NumId toTrackIdMax = new NumId(Int64.MinValue);

            int orthologCount = 0;
            // Each bound is tracked on its own, so min and max can come from different sets: from
            // IDs 5 and 3 with to IDs 9 and 12 give fTr 3, fTrMax 5, tTr 9 and tTrMax 12, and
            // orthologCount is the sum of every set's Count.
            foreach (var trackSet in setList) {
                orthologCount += trackSet.Count;
                fromTrackIdMin = fromTrackIdMin > trackSet.FromTrackId
                        ? trackSet.FromTrackId : fromTrackIdMin;
                fromTrackIdMax = fromTrackIdMax < trackSet.FromTrackId
                        ? trackSet.FromTrackId : fromTrackIdMax;
                toTrackIdMin = toTrackIdMin > trackSet.ToTrackId
                        ? trackSet.ToTrackId : toTrackIdMin;
                toTrackIdMax = toTrackIdMax < trackSet.ToTrackId
                        ? trackSet.ToTrackId : toTrackIdMax;
            }
            
            // SetsBytes is stored as compressed_block and HeaderBytes as meta_block; the non-null
            // meta_block is what makes the reader treat this row as a container.
            var container = OrthMultiRelationSetCompressedContainer.PackSetsIntoContainer(setList);
            var sqlInsertFields =
                "FROM_TRACK_ID, FROM_TRACK_ID_MAX, TO_TRACK_ID, TO_TRACK_ID_MAX, " +
                "FROM_MAP_SET_ID, FROM_TRACK_NAME, TO_MAP_SET_ID, TO_TRACK_NAME, " +
                "compressed_block, ortholog_count, analysis, meta_block";
            var sqlInsertVars =
                ":fTr, :fTrMax, :tTr, :tTrMax, " +
                ":fm, :fTrName, :tm, :tTrName, " +
                ":data, :orthCount, :analysis, :meta";
            // The sequence name is spliced into the SQL text as name.nextval rather than bound;
            // with no name, the ID column is left out of the INSERT.
            if (!String.IsNullOrEmpty(idSequenceName)) {
                sqlInsertFields += ", multi_map_ortholog_id";
                sqlInsertVars += ", " + idSequenceName + ".nextval";
            }
            
            return conn.Db.DmlB(
                    "INSERT INTO multi_map_ortholog(" + sqlInsertFields + ") VALUES (" + sqlInsertVars + ")",
                        "fTr", fromTrackIdMin, "fTrMax", fromTrackIdMax, "tTr", toTrackIdMin, "tTrMax", toTrackIdMax,
                        "fm", from.MapSetId, "fTrName", from.TrackName, "tm", to.MapSetId, "tTrName", to.TrackName,
                        "data", container.SetsBytes, "orthCount", orthologCount,"analysis", analysis,
                        "meta", container.HeaderBytes);
        }

        private static ICollection<MultiMapRelationResult> DoGetMultiMapOrthologs(
                IQualaraDbConnection conn,
                bool loadMetaOnly,
                MapSetTrackKey fromMapSetTrack = null,
                MapSetTrackKey toMapSetTrack = null,
                IList<NumId> excludeRecordIds = null) {
            // meta_block is always read because its being null or not decides between single-set
            // and container decoding.
            var resQuery = "multi_map_ortholog_id, from_track_id, to_track_id, ortholog_count, analysis, " +
                "hash_from, hash_to, from_map_set_id, to_map_set_id, from_track_name, to_track_name, " +
                "from_track_id_max, to_track_id_max, meta_block";
            // compressed_block is selected only when full data is wanted, so a metadata-only read
            // never fetches the payload.
            if (!loadMetaOnly) {
                resQuery += ", compressed_block";
            }

            var where = new List<string>();
            var args = new List<object>();
            // When fromMapSetTrack is null, toMapSetTrack is ignored entirely.
            if (fromMapSetTrack != null) {
                // Puts the pair in the order where from does not compare greater than to, so both
                // argument orders build the same query.
                if (toMapSetTrack != null && fromMapSetTrack.CompareTo(toMapSetTrack) > 0) {
                    var tmp = toMapSetTrack;
                    toMapSetTrack = fromMapSetTrack;
                    fromMapSetTrack = tmp;
                }
                args.Add("fMapSetId"); args.Add(fromMapSetTrack.MapSetId);
                args.Add("fTrackName"); args.Add(fromMapSetTrack.TrackName);
                // Without a to key, the either-side clause relies on AND binding tighter than OR,
                // and its outer parentheses keep it whole under the AND join below.
                if (toMapSetTrack != null) {
                    where.Add("(from_map_set_id=:fMapSetId AND from_track_name=:fTrackName" +
                            " AND to_map_set_id=:tMapSetId AND to_track_name=:tTrackName)");
                    args.Add("tMapSetId"); args.Add(toMapSetTrack.MapSetId);
                    args.Add("tTrackName"); args.Add(toMapSetTrack.TrackName);
                } else {
                    where.Add("(from_map_set_id=:fMapSetId AND from_track_name=:fTrackName" +
                            " OR to_map_set_id=:fMapSetId AND to_track_name=:fTrackName)");
                }
            }
            // An empty exclusion list adds no clause, so no empty IN list is ever built.
            if (excludeRecordIds != null && excludeRecordIds.Count > 0) {
                where.Add("(multi_map_ortholog_id not in (:exclude<list(numid)>))");
                args.Add("exclude"); args.Add(excludeRecordIds);
            }
            
            var sqlSelect = "SELECT " + resQuery + " FROM MULTI_MAP_ORTHOLOG";
            // Clauses are joined with AND; with none, the SELECT has no WHERE.
            if (where.Count > 0) {
                sqlSelect += " WHERE " + String.Join(" AND ", where);
            }

            return DoSelectQueryMultiMapOrthologs(conn, sqlSelect, args.ToArray(), loadMetaOnly);
        }

        private static ICollection<MultiMapRelationResult> DoGetMultiMapOrthologs(
                IQualaraDbConnection conn, IList<NumId> recordIds) {
            var resQuery = "multi_map_ortholog_id, from_track_id, to_track_id, ortholog_count, analysis, " +
                "hash_from, hash_to, from_map_set_id, to_map_set_id, from_track_name, to_track_name, " +
                "from_track_id_max, to_track_id_max, meta_block, compressed_block";

            var sqlSelect = "SELECT " + resQuery + " FROM MULTI_MAP_ORTHOLOG " +
                    "WHERE (multi_map_ortholog_id in (:recordIds<list(numid)>))";

            // The caller passes a list already cut to IN-clause size by SplitInClause.
            return DoSelectQueryMultiMapOrthologs(conn, sqlSelect, new object[] { "recordIds", recordIds }, false);
        }

        private static IList<MultiMapRelationResult> DoSelectQueryMultiMapOrthologs(
                IQualaraDbConnection conn, string query, object[] args, bool loadMetaOnly) {
            var res = new List<MultiMapRelationResult>();
            using (var resSet = conn.Db.SelectB(
                    new CommandOptions { InitialLobFetchSize = -1 }, query, args)) {
                while (resSet.NextRow()) {
                    // The track_id columns hold the low end of the stored range and the _max
                    // columns the high end; for single-pair rows both are the same ID.
                    var key = new MultiMapOrthologRecordKey {
                        MultiMapOrthologId = resSet.GetNumId("multi_map_ortholog_id"),
                        FromMapSetTrack = new MapSetTrackKey(
                            resSet.GetNumId("from_map_set_id"), resSet.GetString("from_track_name")),
                        ToMapSetTrack = new MapSetTrackKey(
                            resSet.GetNumId("to_map_set_id"), resSet.GetString("to_track_name")),
                        FromTrackIdMin = resSet.GetNumId("from_track_id"),
                        FromTrackIdMax = resSet.GetNumId("from_track_id_max"),
                        ToTrackIdMin = resSet.GetNumId("to_track_id"),
                        ToTrackIdMax = resSet.GetNumId("to_track_id_max")
                    };
                    var metaBypes = resSet.GetBytes("meta_block");
                    var bytes = loadMetaOnly ? null : resSet.GetBytes("compressed_block");
                    // A null meta_block marks a single-pair row.
                    bool isSingleSet = null == metaBypes;
                    var val = new MultiMapRelationResult {
                        Key = key,
                        Analysis = resSet.GetString("analysis") ?? "MultiMap",
                        Count = resSet.GetInt32("ortholog_count"),
                        HasRelationInfoOnly = loadMetaOnly,
                    };
                    if (isSingleSet) {
                        // Null hash columns become -1; with loadMetaOnly, CompressedBlock stays
                        // null and HasRelationInfoOnly records that.
                        val.SingleSet = new CompressedTrackRelationSet {
                            FromTrackId = key.FromTrackIdMin,
                            ToTrackId = key.ToTrackIdMin,
                            Count = val.Count,
                            CompressedBlock = bytes,
                            HashFrom = resSet.GetInt64Nullable("hash_from") ?? -1,
                            HashTo = resSet.GetInt64Nullable("hash_to") ?? -1
                        };
                    } else {
                        // With loadMetaOnly, SetsBytes is null and only the header bytes are
                        // present.
                        val.MultiSetContainer = new OrthMultiRelationSetCompressedContainer {
                            HeaderBytes = metaBypes, SetsBytes = bytes,
                        };
                    }
                    res.Add(val);
                }
            }
            return res;
        }

        private static int InsertIndividualSetsInBatch(
                IQualaraDbConnection conn,
                IEnumerable<KeyValuePair<OrthSetKey, CompressedTrackRelationSet>> trackOrthSets,
                string idSequenceName = null) {
            var res = 0;
            var sizeLimit = 0;
            long sizeUsed = 0;

            // Every pair is flipped into order first, so the delete and insert loops below both
            // see the ordered keys and sets.
            var trackOrthSetsMasked = new List<KeyValuePair<OrthSetKey, CompressedTrackRelationSet>>();
            foreach (var trackOrthSetPair in trackOrthSets) {
                SwapFromToIfNeeded(trackOrthSetPair.Key, trackOrthSetPair.Value, out var outKey, out var outSet);
                trackOrthSetsMasked.Add(new KeyValuePair<OrthSetKey, CompressedTrackRelationSet>(outKey, outSet));
            }

            // Each chunk of up to 500 pairs becomes one DELETE with OR-ed conditions, with the IDs
            // written into the SQL as literals. It removes rows for the same track-ID pair whose
            // max columns equal the IDs, as InsertSet writes them, and rows whose max columns are
            // both null.
            foreach (var trackOrthSets1 in trackOrthSetsMasked.SplitSequence(MAX_ITEMS_IN_BATCH, true)) {
                // Remove sets that are already stored in DB:
                bool andClause = true;
                StringBuilder sb = new StringBuilder();
                sb.Append(@"delete from multi_map_ortholog where ");
                foreach (var trackOrthSetPair in trackOrthSets1) {
                    // andClause only tracks whether an OR separator is needed; the first condition
                    // gets none.
                    if (andClause) {
                        andClause = false;
                    } else {
                        sb.Append(" or ");
                    }
                    sb.Append("(" + $"from_track_id={trackOrthSetPair.Key.FromTrackId} and to_track_id={trackOrthSetPair.Key.ToTrackId} and " +
                        $"((from_track_id_max={trackOrthSetPair.Key.FromTrackId} and to_track_id_max={trackOrthSetPair.Key.ToTrackId}) or " +
                        $"(from_track_id_max is null and to_track_id_max is null))" + ")");
                }
                conn.Db.DmlB(sb.ToString());
            }
            
            var columns = new List<string>();
            // With a sequence name, the ID column comes first and the name is also handed to
            // SetIdOracleSequence.
            if (!String.IsNullOrEmpty(idSequenceName)) {
                columns.Add("multi_map_ortholog_id");
            }
            columns.AddRange(new [] {"from_track_id", "from_track_id_max", "to_track_id", "to_track_id_max",
                "compressed_block", "ortholog_count", "hash_from", "hash_to", "analysis",
                "from_map_set_id", "from_track_name", "to_map_set_id", "to_track_name"});
            var limit = MAX_ITEMS_IN_BATCH;
            var insert = new BulkInsertSqlOperation(conn.Db, "multi_map_ortholog",
                columns.ToArray());
            if (!String.IsNullOrEmpty(idSequenceName)) {
                insert.SetIdOracleSequence(idSequenceName);
            }
            bool isSetTooBig = false;
            foreach (var trackOrthSetPair in trackOrthSetsMasked) {
                var trackKey = trackOrthSetPair.Key;
                var trackSet = trackOrthSetPair.Value;
                // When the batch refuses another row, the pair is held back and the batch is
                // flushed before it is added.
                if (insert.CanAdd()) {
                    InsertSet(insert, trackKey, trackSet);
                } else {
                    isSetTooBig = true;
                }

                sizeLimit++;
                sizeUsed += trackSet.EstimatedSizeBytes;
                // A batch is sent when a row was refused, after 500 rows, or once the estimated
                // bytes reach 10 MB: with sets of 4 MB each, the third set takes the total to 12
                // MB and triggers the flush.
                if (isSetTooBig || sizeLimit >= limit || sizeUsed >= MAX_BYTES_IN_BATCH) {
                    res += ExecuteBatch(conn, insert);
                    sizeLimit = 0;
                    sizeUsed = 0;
                }
                // The held-back pair goes into the emptied batch as its first row, with the
                // counters restarted from that pair, so no pair is dropped.
                if (isSetTooBig) {
                    InsertSet(insert, trackKey, trackSet);
                    sizeLimit = 1;
                    sizeUsed += trackSet.EstimatedSizeBytes;
                    isSetTooBig = false;
                }
            }
            // Sends the rows left after the loop; res is the sum of what each Execute returned.
            if (sizeLimit > 0) {
                res += ExecuteBatch(conn, insert);
            }
            return res;
        }

        private static void InsertSet(
                BulkInsertSqlOperation insert,
                OrthSetKey key,
                CompressedTrackRelationSet trackSet) {
            // The track IDs fill both the min and max columns, which is what the pre-insert DELETE
            // matches; meta_block is not written, so the row reads back as a single set.
            insert.Add(key.FromTrackId, key.FromTrackId, key.ToTrackId, key.ToTrackId,
                trackSet.CompressedBlock, trackSet.Count,
                trackSet.HashFrom, trackSet.HashTo, trackSet.Analysis,
                key.FromMapSetId, key.FromTrackName, key.ToMapSetId, key.ToTrackName);
        }

        private static int ExecuteBatch(IQualaraDbConnection conn, BulkInsertSqlOperation insert) {
            int res = 0;
            // An empty batch is not executed and adds zero.
            if (!insert.IsEmpty) {
                res += insert.Execute(conn.Db, true);
            }
            return res;
        }

        // convert the pair to the form key.FromTrackId < key.ToTrackId
        private static void SwapFromToIfNeeded(
                OrthSetKey key, CompressedTrackRelationSet set, out OrthSetKey outKey, out CompressedTrackRelationSet outSet) {
            // An already ordered pair passes through with the same key and set objects.
            if (key.FromTrackId < key.ToTrackId) {
                outKey = key;
                outSet = set;
                return;
            }
            // Otherwise, equal IDs included, the set is decompressed, each connected pair is
            // flipped into a new set with swapped track IDs, and the result is recompressed; the
            // key's map sets and track names swap along with the IDs.
            var reverseSet = new TrackRelationSet(key.ToTrackId, key.FromTrackId);
            set.Decompress().GetConnectedPairsFlipped()
                .ForEach(p => reverseSet.Add(p));
            outKey = new OrthSetKey(key.ToMapSetId, key.ToTrackName, key.ToTrackId,
                    key.FromMapSetId, key.FromTrackName, key.FromTrackId);
            outSet = CompressedTrackRelationSet.Compress(reverseSet);
        }
    }
}
