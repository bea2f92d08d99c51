/*
 * Assigns each interval to a numbered level so that no two intervals on one level touch, as judged
 * by the Touches extension in IntervalUtils. SeedInterval preloads levels without any check and
 * marks the key order stale. PlaceInterval then sorts the keys once before its next scan and puts
 * the interval on the first level it fits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;

namespace Qualara.Common
{
    public class LevelDistributor
    {
        /// <summary>
        /// False after any seeding, until PlaceInterval re-sorts the keys.
        /// </summary>
        private bool sorted;
        private readonly LinkedDictionary<int, IList<IntervalD>> levels;

        public int LastLevel { get; private set; }

        public LevelDistributor()
        {
            levels = new LinkedDictionary<int, IList<IntervalD>>();
            LastLevel = 0;
            sorted = true;
        }
        
        public void SeedInterval(IntervalD iv, int level)
        {
            if (!levels.TryGetValue(level, out var list))
            {
                list = new List<IntervalD>();
                levels[level] = list;
            }

            list.Add(iv);
            LastLevel = Math.Max(level, LastLevel);
            sorted = false;
        }
        
        public int PlaceInterval(IntervalD iv)
        {
            if (!sorted)
            {
                levels.SortKeys();
                sorted = true;
            }

            var placed = false;
            // If no level fits, keyInt holds the last key scanned and the new level is one past
            // it; with no levels at all, -1 becomes 0.
            var keyInt = -1;
            foreach (KeyValuePair<int, IList<IntervalD>> level in levels)
            {
                var levelList = level.Value;
                keyInt = level.Key;
                var touches = levelList.Any(iv.Touches);
                if (!touches)
                {
                    levelList.Add(iv);
                    placed = true;
                    break;
                }
            }

            if (!placed)
            {
                keyInt ++;
                levels[keyInt] = new List<IntervalD> { iv };
                LastLevel = keyInt;
            }
            return (keyInt);
        }
    }
}
