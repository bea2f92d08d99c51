/*
 * External map info that also carries a list of mappings.
 */
using System.Collections.Generic;
using System.Linq;

namespace NorveRel.CommonModels
{
    public class ExternalMarkerMapInfo : ExternalMapInfo
    {
        public IList<Mapping> Mappings;

        public ExternalMarkerMapInfo()
            : base()
        {
            Mappings = new List<Mapping>();
        }

        public override object Clone()
        {
            var emapInfo = (ExternalMarkerMapInfo)MemberwiseClone();
            // MemberwiseClone would share the list, so the clone gets its own copy; the Mapping
            // items themselves stay shared.
            emapInfo.Mappings = Mappings.ToList();
            return emapInfo;
        }
    }
}
