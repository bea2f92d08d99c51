/*
 * Track data holding scaffold base-pair mappings; count and high-resolution state follow whether
 * the list is set.
 */
using System.Collections.Generic;
using NorveRel.CommonModels;

namespace NorveRel.Plate
{
    public class ScaffoldBpTrackData : TrackData
    {
        public override int? ElementCount => ScaffoldMappings?.Count;

        public override bool HasHighRes => ScaffoldMappings != null;

        public IList<ScaffoldBpMapping> ScaffoldMappings { get; set; }
    }
}
