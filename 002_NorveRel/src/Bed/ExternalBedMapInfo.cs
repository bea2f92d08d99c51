/*
 * External map info for a BED track, which also carries its converted gene records and a track
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using EvvoLia.Annotation;
using NorveRel.CommonModels;

namespace NorveRel.Bed
{
    public class ExternalBedMapInfo:ExternalMapInfo
    {
        public IList<GeneCoords> Records;

        public string TrackName { get; set; }

        public ExternalBedMapInfo()
        {
            Records = new List<GeneCoords>();
        }

        /// <summary>
        /// MemberwiseClone is shallow, so Records is copied into a new list; the GeneCoords items
        /// stay shared with the original.
        /// </summary>
        public override object Clone()
        {
            ExternalBedMapInfo info = (ExternalBedMapInfo) MemberwiseClone();
            info.Records = Records.ToList();
            return info;
        }
    }
}
