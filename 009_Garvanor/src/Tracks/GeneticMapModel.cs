/*
 * A map model preset to the genetic map type, measured in CM_DU distance units.
 */
using static NorveRel.CommonModels.Maps;

namespace Garvanor.Tracks
{
    public class GeneticMapModel : MapModel
    {
        public GeneticMapModel()
        {
            MapType = MapType.Genetic;
            DistanceUnitType = DistanceUnitTypes.CM_DU;
        }
    }
}
