/*
 * Caches map and map-set names for synteny targets and fills the cache in the background.
 * GetMapDetails answers from the dictionary when it can. Otherwise it starts a thread-pool task
 * that loads the map item and its map set through PlateStore and TreeStore, stores the result and
 * raises MapDataReady so callers can ask again. dataLocker guards the dictionary, which both the
 * calling thread and the task use.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Plate;
using NorveRel.Tree;
using Garvanor.IoC;
using JetBrains.Annotations;

namespace Garvanor.Tracks
{
	public class SyntenyMapDetailsProvider
	{
		private readonly object dataLocker = new object();
		private readonly IDictionary<NumId, SyntenyMapDetails> mapDetailsDict;

		public event EventHandler<EventArgs> MapDataReady;

		public SyntenyMapDetailsProvider()
		{
			mapDetailsDict = new Dictionary<NumId, SyntenyMapDetails>();
			Hades.AutoWire(this);
		}

		public PlateStore PlateStore { get; set; }
		public TreeStore TreeStore { get; set; }

		
		/// <summary>
		/// Returns null on a cache miss, and every miss starts its own load. If the map item can't
		/// be loaded, or PlateStore is null, nothing is cached and no event is raised, so the next
		/// call tries again.
		/// </summary>
		public SyntenyMapDetails GetMapDetails(NumId mapId)
		{
			// first check cache
			lock (dataLocker)
			{
				if (mapDetailsDict != null && mapDetailsDict.TryGetValue(mapId, out var mapDetails))
				{
					return mapDetails;
				}
			}

			// load async if not found
			Task.Run(() =>
			{
				var synteny = new SyntenyMapDetails();
				var mapItem = PlateStore?.LoadMapItem(mapId);
				if (mapItem == null)
				{
					return;
				}

				if (mapItem.MapSetId.IsValid)
				{
					var mapSetName = TreeStore?.LoadMapSet(mapItem.MapSetId)?.DisplayName;
					if (!string.IsNullOrEmpty(mapSetName))
					{
						synteny.MapSetName = mapSetName;
					}
				}

				var mapName = mapItem.MapName;
				if (!string.IsNullOrEmpty(mapName))
				{
					synteny.MapName = mapName;
				}

				lock (dataLocker)
				{
					mapDetailsDict[mapId] = synteny;
				}

				// Runs on the task's thread, so MapDataReady handlers are called there, with null
				// event args.
				OnMapDetailsReady(null);
			} );

			return null;
		}

		public void OnMapDetailsReady(EventArgs e)
		{
			MapDataReady?.Invoke(this, e);
		}
	}

	public class SyntenyMapDetails
	{
		/// <summary>
		/// Stays null when the loaded map item has an empty name; MapSetName likewise stays null
		/// when the map set id is invalid or has no display name.
		/// </summary>
		public string MapName;
		public string MapSetName;
	}
}
