/*
 * Describes a physical map measured in base pairs. It reports that it can hold sequence and starts
 * with an empty list of track models.
 */
using System.Collections.Generic;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.Tracks;
using LandaNor.Balloon;
using Garvanor.Elements.Balloon;

namespace Garvanor.Tracks.Annot
{
    public class AnnotMapModel : MapModel
    {
        public override bool CanHaveSequence
        {
            get { return true; }
        }

        public AnnotMapModel()
        {
            MapType = MapType.Physical;
            DistanceUnitType = DistanceUnitTypes.BP_DU;
            TrackModels = new List<TrackModel>();
        }
    }
}
