/*
 * Plain data holders for a multi-map connection result: connector counts per track, plus
 * NumId-keyed lookups that give names for the map sets, maps and tracks involved. LightMapItem
 * keeps only a map's id and name, given directly or copied from a MapGridViewItem.
 */
using System.Collections.Generic;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.MultiMap
{
	public class MultiConnectedTrackInfo
	{
		public ICollection<TrackConnectorCountInfo> ConnectedTracks { get; set; }
		public MultiConnectedTrackNameInfo Names { get; set; }
	}

	public class MultiConnectedTrackNameInfo
	{
		public IDictionary<NumId, MapSetItem> MapSets { get; set; }
		public IDictionary<NumId, LightMapItem> Maps { get; set; }

		public IDictionary<NumId, TrackInfo> Tracks { get; set; }
	}

	public class LightMapItem
	{
		public NumId MapId { get; set; }
		public string MapName { get; set; }

		public LightMapItem()
		{
		}

		public LightMapItem(NumId mapId, string mapName)
		{
			this.MapId = mapId;
			this.MapName = mapName;
		}

		public LightMapItem(NorveRel.Tree.MapGridViewItem mgi)
		{
			this.MapId = mgi.MapId;
			this.MapName = mgi.MapName;
		}
	}
}
