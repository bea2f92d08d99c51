using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Db;
using JetBrains.Annotations;

namespace NorveRel.Tree
{
	/// <summary>
	/// Forwards every call to the wrapped model; only the three map-list getters pass through
	/// FilterMaps, so a subclass can narrow lists without touching lookups, search or selection.
	/// </summary>
	public class DelegatingMapListModel : MapListModelImpl
	{
		private readonly IMapListModel model;

		public DelegatingMapListModel(IMapListModel model)
		{
			this.model = model;
		}

		/// <summary>
		/// Hook for subclasses; the base returns the list unchanged, including null.
		/// </summary>
		protected virtual MapItemList FilterMaps(MapItemList maps)
		{
			return maps;
		}

		public override MapItemList GetMapsForMapSet(NumId mapSetId)
		{
			return FilterMaps(model.GetMapsForMapSet(mapSetId));
		}

		public override MapItemList GetMapsForMapSet(NumId mapSetId, int maxMaps)
		{
			return FilterMaps(model.GetMapsForMapSet(mapSetId, maxMaps));
		}

		public override MapItemList GetCachedMapsForMapSet(NumId mapSetId)
		{
			return FilterMaps(model.GetCachedMapsForMapSet(mapSetId));
		}

		public override NumId GetMapSetForMap(NumId mapId)
		{
			return model.GetMapSetForMap(mapId);
		}

		public override MapGridViewItem GetMapItem(NumId mapId)
		{
			return model.GetMapItem(mapId);
		}

		public override MapGridViewItem GetMapItemAsync(NumId mapId)
		{
			return model.GetMapItemAsync(mapId);
		}

		public override bool SearchMaps(NumId mapSetId, string mapName)
		{
			return model.SearchMaps(mapSetId, mapName);
		}

		public override bool ShowMapSearchResults(string mapName, IList<MapGridViewItem> foundMaps)
		{
			return model.ShowMapSearchResults(mapName, foundMaps);
		}
	}

	public class FilteredMapListModel : DelegatingMapListModel
	{
		private HashSet<NumId> retainedMapIds;

		public FilteredMapListModel(IMapListModel model)
			: base(model)
		{
			retainedMapIds = new HashSet<NumId>();
		}

		public void RetainMaps(IEnumerable<NumId> mapIds)
		{
			// Clear and refill under one lock so FilterMaps never sees a half-replaced set.
			lock (this.SyncRoot)
			{
				retainedMapIds.Clear();
				retainedMapIds.AddRange(mapIds);
			}
		}

		protected override MapItemList FilterMaps(MapItemList maps)
		{
			// Null or empty input is returned as is, so callers can still tell "no data" (null)
			// from "nothing kept".
			if (maps == null || maps.Maps == null || maps.Maps.Count == 0)
			{
				return maps;
			}

			lock (this.SyncRoot)
			{
				// Replaces Maps on the passed-in object, so the list held by the caller is
				// narrowed as well; with an empty kept set every map is dropped.
				maps.Maps = maps.Maps.Where(m => retainedMapIds.Contains(m.MapId)).ToList();
				return maps;
			}
		}
	}
}
