/*
 * Map model whose map type and distance unit are both set to unknown.
 */
using static NorveRel.CommonModels.Maps;

namespace Garvanor.Tracks
{
  public class UnknownMapModel : MapModel
  {
    public UnknownMapModel()
    {
      MapType = MapType.Unknown;
      DistanceUnitType = DistanceUnitTypes.UNKNOWN_DU;
    }
  }
}
