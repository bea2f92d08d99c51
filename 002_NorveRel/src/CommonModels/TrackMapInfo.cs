/*
 * Pairs a TrackInfo with a MapItem so the two travel together.
 */
using Qualara;
using Qualara.Common;
using Qualara.Db;
using log4net;

namespace NorveRel.CommonModels
{
    public class TrackMapInfo
    {
        public TrackInfo TrackInfo { get; set; }
        public MapItem MapItem { get; set; }
    }
}
