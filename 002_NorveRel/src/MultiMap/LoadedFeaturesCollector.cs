/*
 * Gathers loaded features per line while tracking which requested lines have not received any yet.
 * Callers build it with the requested lines, feed loaded feature maps through AppendFeatures, and
 * then read MissingLineIds or call SortResults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;

namespace NorveRel.MultiMap {
    class LoadedFeaturesCollector {
        public readonly IList<LoadLineFeaturesResult> Results;

        private readonly IDictionary<NumId, VarietyLineKey> missingLines;

        public bool AnyMissingLines {
            get { return missingLines.Count > 0; }
        }

        public ICollection<NumId> MissingLineIds {
            get { return missingLines.Keys; }
        }

        /// <summary>
        /// A repeated LineId keeps only the last line given.
        /// </summary>
        public LoadedFeaturesCollector(ICollection<VarietyLineKey> lines) {
            Results = new List<LoadLineFeaturesResult>();
            missingLines = new Dictionary<NumId, VarietyLineKey>();
            foreach (var line in lines) {
                missingLines[line.LineId] = line;
            }
        }

        public void AppendFeatures(IDictionary<NumId, IList<ILineFeature>> loadedFeatures) {
            if (loadedFeatures == null) return;
            foreach (var entry in loadedFeatures) {
                var lineId = entry.Key;
                var features = entry.Value;
                // Null or empty feature lists add no result and leave the line in the missing set.
                if (features != null && features.Count > 0) {
                    VarietyLineKey line;
                    // An ID not in the missing set, because it was never requested or an earlier
                    // entry already filled it, leaves line null, and the result is added with a
                    // null Line.
                    if (missingLines.TryGetValue(lineId, out line)) {
                        missingLines.Remove(lineId);
                    }
                    Results.Add(new LoadLineFeaturesResult {
                        Line = line, CacheCategory = null, Features = features
                    });
                }
            }
        }

        public void SortResults() {
            IEnumerable<LoadLineFeaturesResult> items = Results;
            // Each result's features are sorted by Left ascending; with more than one result, the
            // lists are sorted in parallel, each list on its own.
            if (Results.Count > 1) {
                items = Results.AsParallel();
            }
            items
                .ForEach(res => res.Features
                .Sort((x, y) => x.Left.CompareTo(y.Left)));
        }
    }
}
