/*
 * Describes one map at an end of a track connector. Metadata counts as present only when map set
 * name, map name and distance unit are all non-empty; MapId is not checked.
 */
using Qualara.Db;

namespace NorveRel.Plate {
	public class TrackConnectorMapDetails {
		public NumId MapId { get; set; }
		public string MapSetName { get; set; }
		public string MapName { get; set; }
		public string DistanceUnit { get; set; }

		public bool HasMetadata() {
			if (string.IsNullOrEmpty(MapSetName) || string.IsNullOrEmpty(MapName) || string.IsNullOrEmpty(DistanceUnit))
				return false;
			return true;
		}
	}
}
