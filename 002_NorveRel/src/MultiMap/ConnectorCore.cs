/*
 * Holds the core interval that MultiMapUtils.FindCoreInterval finds over a set of anchor points. A
 * zero pointCount skips the search and leaves CoreInterval null, so IsValid is false.
 */
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Statistics;

namespace NorveRel.MultiMap
{
    public struct ConnectorCore
    {
        public readonly IntervalD CoreInterval;

        public ConnectorCore(IEnumerable<double> anchorPoints, int pointCount)
        {
            CoreInterval = null;
            if (pointCount == 0) return;
            
            CoreInterval = MultiMapUtils.FindCoreInterval(anchorPoints, 100, 0.9);
        }

        public bool IsValid
        {
            get { return CoreInterval != null && CoreInterval.IsValid; }
        }
    }
}
