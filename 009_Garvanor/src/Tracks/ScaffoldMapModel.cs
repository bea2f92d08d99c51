/*
 * Map model for scaffold maps, with an unknown distance unit.
 */
using static NorveRel.CommonModels.Maps;

namespace Garvanor.Tracks {

	public class ScaffoldMapModel : MapModel {
		public ScaffoldMapModel() {
			MapType = MapType.Scaffold;
			DistanceUnitType = DistanceUnitTypes.UNKNOWN_DU;
		}
	}
}
