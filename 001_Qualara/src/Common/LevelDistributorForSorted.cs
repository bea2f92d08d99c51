/*
 * Gives levels to intervals that arrive in order of their left edge, grouping touching intervals
 * into clusters. Each interval that does not touch the current cluster opens a new cluster at
 * level 0. Within a cluster, an interval joins the first level whose last interval ends before it
 * starts, or else a new level. Levels collects every placement across clusters, while
 * clusterIntervals holds only the current cluster.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Common
{
    public class LevelDistributorForSorted
    {
        /// <summary>
        /// Holds the cluster objects themselves, so later growth of lastCluster through GrowOri
        /// also shows here.
        /// </summary>
        public List<IntervalD> SavedClusters = new List<IntervalD>();
        private IntervalD lastCluster;
        private Collections.Generic.QualaraDictionary<int, List<IntervalD>> clusterIntervals;
        public Collections.Generic.QualaraDictionary<int, List<IntervalD>> Levels { get; private set; }
        public int LastLevel { get; private set; }

        public LevelDistributorForSorted()
        {
            Levels = new Collections.Generic.QualaraDictionary<int, List<IntervalD>>();
            LastLevel = 0;
        }

        public int PlaceInterval(IntervalD iv, bool saveNotEmptyClusters = false)
        {
            if (lastCluster == null || !lastCluster.Touches(iv))
            {
                lastCluster = new IntervalD(iv.Start, iv.End);
                clusterIntervals = new Collections.Generic.QualaraDictionary<int, List<IntervalD>> {[0] = {iv}};
                Levels[0].Add(iv);

                if (saveNotEmptyClusters)
                {
                    SavedClusters.Add(lastCluster);
                }

                return 0;
            }

            lastCluster.GrowOri(iv);

            foreach (var level in clusterIntervals)
            {
                var key = level.Key;
                var levelList = level.Value;
                // Example: [1,5] then [3,8] puts the second on level 1; a following [6,9] fits
                // level 0, since 5 < 6.
                if (levelList.Count == 0 || levelList[levelList.Count - 1].Right < iv.Left)
                {
                    levelList.Add(iv);
                    Levels[key].Add(iv);
                    return key;
                }
            }

            var max = clusterIntervals.Keys.Max() + 1;
            clusterIntervals[max].Add(iv);
            Levels[max].Add(iv);
            LastLevel = Math.Max(max, LastLevel);
            return (max);
        }
    }
}
