/*
 * Groups lanes by origin into batches of lane ids, so each origin's lanes can be handled together.
 * One overload returns a single list and puts the lanes that have no origin first, under a null
 * key. The other overload counts a null origin as the database origin, then splits the groups into
 * database and non-database collections through two out parameters.
 */
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;

namespace Garvanor.Dao {
    public static class DaoUtils {
        // any db batches, with NULLs first
        public static IEnumerable<KeyValuePair<Origin, IList<NumId>>> SplitLaneList<T>(IEnumerable<T> lanes)
            where T : ILaneWithOrigin {
            // Lanes with a null origin are collected here rather than in the dictionary, because a
            // Dictionary cannot take a null key.
            var nullBatch = new List<NumId>();
            var otherBatches = new Dictionary<Origin, IList<NumId>>();
            foreach (var lane in lanes) {
                if (lane.Origin == null) {
                    nullBatch.Add(lane.LaneId);
                }
                else {
                    IList<NumId> batch;
                    if (!otherBatches.TryGetValue(lane.Origin, out batch)) {
                        otherBatches[lane.Origin]= batch = new List<NumId>();
                    }
                    batch.Add(lane.LaneId);
                }
            }

            var result = new List<KeyValuePair<Origin, IList<NumId>>>();

            // An empty null batch is left out. For example, lanes with origins null, A, null, B
            // give (null: two ids) first, then batches for A and B with one id each.
            if (nullBatch.Count > 0) {
                result.Add(new KeyValuePair<Origin, IList<NumId>>(null, nullBatch));
            }

            result.AddRange(otherBatches);

            return result;
        }

        public static void SplitLaneList<T>(IEnumerable<T> lanes,
            out ICollection<KeyValuePair<Origin, IList<NumId>>> dbBatches,
            out ICollection<KeyValuePair<Origin, IList<NumId>>> otherBatches) where T : ILaneWithOrigin {
            Dictionary<Origin, IList<NumId>> dbBatchBuilder = new Dictionary<Origin, IList<NumId>>();
            Dictionary<Origin, IList<NumId>> otherBatchBuilder = new Dictionary<Origin, IList<NumId>>();

            foreach(var lane in lanes) {
                IList<NumId> batch;
                // Unlike the overload above, a missing origin is counted as a database lane here.
                Origin keyOrigin = lane.Origin ?? Origin.DB_ORIGIN;
                var builder = Origin.IsDatabase(keyOrigin) ? dbBatchBuilder : otherBatchBuilder;
                if (!builder.TryGetValue(keyOrigin , out batch)) {
                    builder[keyOrigin] = batch = new List<NumId>();
                }
                batch.Add(lane.LaneId);
            }
            dbBatches = dbBatchBuilder;
            otherBatches = otherBatchBuilder;
        }
    }
}
