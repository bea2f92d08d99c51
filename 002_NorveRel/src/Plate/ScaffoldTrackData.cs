/*
 * Track data holding scaffold mappings; count and high-resolution state follow the list.
 */
using System.Collections.Generic;
using NorveRel.CommonModels;


namespace NorveRel.Plate
{
    public class ScaffoldTrackData : TrackData
    {
        public override int? ElementCount => Scaffolds?.Count;

        public override bool HasHighRes => Scaffolds != null;

        public IList<ScaffoldMapping> Scaffolds { get; set; }
    }
}
