/*
 * Keeps per-map-set pools of track user settings, keyed by an accession string. Each pool is
 * loaded from UserSettingsDao on first use and cached in mapSetsDict. Per-map setters read a
 * TrackUserSettings, change it and put it back. The ForAllMaps getters report a value shared by
 * every stored entry of a track, or null when the entries disagree, and the Default setters
 * overwrite every stored entry of a track. BLAST arguments and a recently used map-set list are
 * also loaded lazily and written back by SaveSettings. mapSetsDict is locked for lookups, and each
 * pool is locked on itself while it is read or changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using NorveRel.Blast;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Tracks;
using NorveRel.UserSettings;
using JetBrains.Annotations;

namespace Garvanor.UserSettings
{
	public class UserSettingsManager
	{
		public UserSettingsManager()
		{
		}

		/// <summary>
		/// Raised by MapSetUsed after the recent list has actually been reordered.
		/// </summary>
		public delegate void RecentlyUsedMapSetsChangedHander();

		/// <summary>
		/// Loaded together with WuBlast by GetUserBlastArguments and saved by SaveSettings only
		/// when both are non-null.
		/// </summary>
		public UserBlastArguments NcbiBlast;
		public IUserSettingsDao UserSettingsDao { get; set; }

		public IErrorLogger ErrorLogger { get; set; }

		/// <summary>
		/// Guarded by locking on the dictionary itself; a pool is added only after it has loaded
		/// successfully.
		/// </summary>
		private readonly Dictionary<string, MapSetSettingsPool<TrackUserSettings>> mapSetsDict =
			new Dictionary<string, MapSetSettingsPool<TrackUserSettings>>();
	  
		public UserBlastArguments WuBlast;
		/// <summary>
		/// Read at each LoadFromDao and WriteToDao call, so changing it affects only loads and
		/// writes made afterwards.
		/// </summary>
		private bool _useCompression = true;

		public bool UseCompression
		{
			get { return _useCompression; }
			set { _useCompression = value; }
		}

		/// <summary>
		/// Null until first read from the dao; the most recently used map set sits at index 0.
		/// </summary>
		private List<NumId> recentlyUsedMapSets;
		private const int MAX_RECENT_MAP_SETS = 20;

		/// <summary>
		/// Returns true when the caller should skip its work, logging an ArgumentNullException
		/// first. The exception names mapSetAccession only when that argument is null.
		/// </summary>
		private bool AssertEmptyParameters(string mapSetAccession, string trackName)
		{
			if (string.IsNullOrEmpty(mapSetAccession) || string.IsNullOrEmpty(trackName))
			{
				ErrorLogger?.LogError("MapSetAccession and TrackName can not be null!",
					new ArgumentNullException(mapSetAccession == null
						? nameof(mapSetAccession)
						: nameof(trackName)));
				return true;
			}

			return false;
		}

		/// <summary>
		/// Falls back from accession to map set name to the id's string form. For example, an empty
		/// accession and an empty name give MapSetId.ToString().
		/// </summary>
		private string GetMapSetAccession(IMapItem mapItem)
		{
			var mapSetAccession = string.IsNullOrEmpty(mapItem.MapSetAccession)
				? (string.IsNullOrEmpty(mapItem.MapSetName)
					? mapItem.MapSetId.ToString()
					: mapItem.MapSetName)
				: mapItem.MapSetAccession;

			if (string.IsNullOrEmpty(mapSetAccession))
			{
				ErrorLogger.LogError("MapSetAccession in MapItem can not be null.",
					new NullReferenceException(nameof(mapItem.MapSetAccession)));
			}

			return mapSetAccession;
		}

		/// <summary>
		/// Uses the same fallback order as GetMapSetAccession: accession, then map name, then
		/// MapId.ToString().
		/// </summary>
		private string GetMapAccession(IMapItem mapItem)
		{
			var mapAccession = string.IsNullOrEmpty(mapItem.MapAccession)
				? (string.IsNullOrEmpty(mapItem.MapName)
					? mapItem.MapId.ToString()
					: mapItem.MapName)
				: mapItem.MapAccession;
			if (string.IsNullOrEmpty(mapAccession))
			{
				ErrorLogger.LogError("MapName in MapItem can not be null or empty.",
					new NullReferenceException(nameof(mapItem.MapName)));
			}

			return mapAccession;
		}

		/// <summary>
		/// Any exception, including the ArgumentNullException Dictionary throws for a null key, is
		/// logged, and a fresh empty pool is returned that is not stored in mapSetsDict. Changes
		/// made to that pool are therefore not written by a later SaveMapSetSettings() call.
		/// </summary>
		private MapSetSettingsPool<TrackUserSettings> GetMapSetPool(string mapSetAccession)
		{
			MapSetSettingsPool<TrackUserSettings> mapSetPool = null;
			try
			{
				lock (mapSetsDict)
				{
					if (!mapSetsDict.TryGetValue(mapSetAccession, out mapSetPool))
					{
						mapSetPool = new MapSetSettingsPool<TrackUserSettings>();
						// The pool is added only after loading, so if LoadFromDao throws, no empty
						// pool is cached and a later call retries the load.
						mapSetPool.LoadFromDao(mapSetAccession, UserSettingsDao, UseCompression);

						mapSetsDict.Add(mapSetAccession, mapSetPool);
					}
				}
			}
			catch (Exception ex)
			{
				mapSetPool = new MapSetSettingsPool<TrackUserSettings>();
				ErrorLogger.LogError(@"Error loading map set/track settings: " + ex.FullMessage(), ex);
			}

			return mapSetPool;
		}

		private void PutTrackSetting(string mapSetAccession, string mapAccession,
			string trackName, TrackUserSettings value)
		{
			if (AssertEmptyParameters(mapSetAccession, trackName))
			{
				return;
			}

			var mapSetPool = GetMapSetPool(mapSetAccession);
			// The pool's own lock is taken after the dictionary lock is released, so work on one
			// map set doesn't block lookups of others.
			lock (mapSetPool)
			{
				mapSetPool.PutTrackSetting(mapAccession, trackName, value);
			}
		}

		/// <summary>
		/// Callers change the returned instance and pass it back through PutTrackSetting; invalid
		/// arguments yield a fresh default that is never stored.
		/// </summary>
		private TrackUserSettings GetTrackSetting(string mapSetAccession,
			string mapAccession, string trackName)
		{
			if (AssertEmptyParameters(mapSetAccession, trackName))
			{
				// returns default track settings instance
				return new TrackUserSettings();
			}

			var mapSetPool = GetMapSetPool(mapSetAccession);
			lock (mapSetPool)
			{
				return mapSetPool.GetTrackSetting(mapAccession, trackName);
			}
		}

		/// <summary>
		/// Track default visibility settings (map set corresponding) will not be written to the db when they were not customized to avoid unnecessary clutter 
		/// </summary>
		public void AddDefaultDbVisibility(string mapSetAccession, string trackName, bool shownFirst)
		{
			// Only null is rejected here, so unlike the per-map methods an empty accession or
			// track name passes through. A null map accession addresses the map-set-wide entry.
			if (mapSetAccession == null || trackName == null)
				return;

			var mapSetPool = GetMapSetPool(mapSetAccession);
			lock (mapSetPool)
			{
				if (!mapSetPool.IsSavedTrackSetting(null, trackName))
				{
					var settings = new TrackUserSettings();
					settings.Visibility = shownFirst;
					mapSetPool.PutTrackSetting(null, trackName, settings);
				}
			}
		}

		public void AddDefaultDbVisibility(IMapItem mapItem, string trackName, bool shownFirst)
		{
			AddDefaultDbVisibility(GetMapSetAccession(mapItem), trackName, shownFirst);
		}

		/// <summary>
		/// A null sequence is ignored; each info contributes its Name and IsShownFirst, so the
		/// GC-content and ruler infos add entries visible by default.
		/// </summary>
		public void AddDefaultDbVisibility(string mapSetAccession, [CanBeNull] IEnumerable<TrackInfo> infos)
		{
			if (infos != null)
			{
				foreach (var info in infos)
				{
					AddDefaultDbVisibility(mapSetAccession, info.Name, info.IsShownFirst);
				}
			}
		}

		/// <summary>
		/// Each Key is a track name and each Value its shown-first flag.
		/// </summary>
		public void AddDefaultDbVisibility(string mapSetAccession, IEnumerable<KeyValuePair<string,bool>> shownFirst)
		{
			foreach (var item in shownFirst)
			{
				AddDefaultDbVisibility(mapSetAccession, item.Key, item.Value);
			}
		}

		/// <summary>
		/// Sets both vertical and horizontal visibility on every stored entry whose vertical
		/// visibility differs. An entry whose Visibility already matches is left alone even if its
		/// HorizontalVisibility differs. SetChanged is called only when a value actually changes.
		/// </summary>
		public void SetDefaultVisibility([NotNull] string mapSetAccession, [NotNull] string trackName, bool showTrack)
		{
			if (AssertEmptyParameters(mapSetAccession, trackName))
			{
				return;
			}

			var mapSetPool = GetMapSetPool(mapSetAccession);
			lock (mapSetPool)
			{
				var trackSettings = mapSetPool.AllSettingsReferenceToArray(trackName);
				foreach (var pair in trackSettings)
				{
					if (pair.Value.Visibility != showTrack)
					{
						pair.Value.Visibility = showTrack;
						pair.Value.HorizontalVisibility = showTrack;
						mapSetPool.SetChanged();
					}
				}
			}
		}

		/// <summary>
		/// The vertical view reads Visibility directly. The horizontal view seeds itself once: if
		/// Visibility is true and the entry was never visited, this returns true and stores
		/// HorizontalVisibility true, so a later vertical change to false leaves the horizontal
		/// view visible.
		/// </summary>
		public bool IsTrackVisible(string mapSetAccession,
			string mapAccession, string trackName, bool vertical)
		{
			var settings = GetTrackSetting(mapSetAccession, mapAccession, trackName);

			var result = settings.Visibility;
			if (!vertical)
			{
				if (settings.HorizontalVisited)
				{
					result = settings.HorizontalVisibility;
				}
				else
				{
					settings.HorizontalVisited = true;
					result = settings.HorizontalVisibility = settings.Visibility;
					PutTrackSetting(mapSetAccession, mapAccession, trackName, settings);
				}
			}

			return result;
		}

		public bool IsTrackVisible(IMapItem mapItem, string trackName, bool vertical)
		{
			return IsTrackVisible(GetMapSetAccession(mapItem), GetMapAccession(mapItem), trackName, vertical);
		}

		public void SetTrackVisibility(string mapSetAccession,
			string mapAccession, string trackName, bool showTrack, bool vertical)
		{
			var settings = GetTrackSetting(mapSetAccession, mapAccession, trackName);

			// Marking the entry visited stops IsTrackVisible from overwriting this choice with the
			// vertical value.
			if (!vertical)
			{
				settings.HorizontalVisited = true;
				settings.HorizontalVisibility = showTrack;
			}
			else
			{
				settings.Visibility = showTrack;
			}

			PutTrackSetting(mapSetAccession, mapAccession, trackName, settings);
		}

		public void SetTrackVisibility(IMapItem mapItem, string trackName, bool showTrack, bool vertical)
		{
			SetTrackVisibility(GetMapSetAccession(mapItem), GetMapAccession(mapItem), trackName, showTrack, vertical);
		}

		/// <summary>
		/// Returns true for invalid arguments or when the track has no stored entries. Otherwise it
		/// returns the common Visibility, or null at the first disagreement: entries true, true,
		/// false give null.
		/// </summary>
		public bool? GetTrackVisibilityForAllMaps(string mapSetAccession, string trackName)
		{
			if (AssertEmptyParameters(mapSetAccession, trackName))
			{
				return true;
			}

			bool? result = null;

			var mapSetPool = GetMapSetPool(mapSetAccession);
			lock (mapSetPool)
			{
				var trackSettings = mapSetPool.AllSettingsReferenceToArray(trackName);
				if (trackSettings.Count() == 0)
				{
					return true;
				}

				foreach (var pair in trackSettings)
				{
					if (result == null)
					{
						result = pair.Value.Visibility;
					}
					else if(result != pair.Value.Visibility)
					{
						return null;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Only the vertical DisplayMode is overwritten; HorizontalDisplayMode of each entry stays
		/// as it was.
		/// </summary>
		public void SetDefaultDisplayMode([NotNull] string mapSetAccession, [NotNull] string trackName,
			DisplayMode displayMode)
		{
			if (AssertEmptyParameters(mapSetAccession, trackName))
			{
				return;
			}

			var mapSetPool = GetMapSetPool(mapSetAccession);
			lock (mapSetPool)
			{
				var trackSettings = mapSetPool.AllSettingsReferenceToArray(trackName);
				foreach (var pair in trackSettings)
				{
					if (pair.Value.DisplayMode != displayMode)
					{
						pair.Value.DisplayMode = displayMode;
						mapSetPool.SetChanged();
					}
				}
			}
		}

		public DisplayMode GetDisplayMode(string mapSetAccession,
			string mapAccession, string trackName, bool vertical)
		{
			var result = GetTrackSetting(mapSetAccession, mapAccession, trackName);

			return vertical? result.DisplayMode : result.HorizontalDisplayMode;
		}

		public DisplayMode GetDisplayMode(IMapItem mapItem, string trackName, bool vertical)
		{
			return GetDisplayMode(GetMapSetAccession(mapItem), GetMapAccession(mapItem), trackName, vertical); 
		}

		/// <summary>Sets a per-map setting for track display mode.</summary>
		public void SetDisplayMode(string mapSetAccession,
			string mapAccession, string trackName, DisplayMode displayMode, bool vertical)
		{
			var settings = GetTrackSetting(mapSetAccession, mapAccession, trackName);

			if (!vertical)
			{
				settings.HorizontalDisplayMode = displayMode;
			}
			else
			{
				settings.DisplayMode = displayMode;
			}
			
			PutTrackSetting(mapSetAccession, mapAccession, trackName, settings);
		}

		public void SetDisplayMode(IMapItem mapItem, string trackName, DisplayMode displayMode, bool vertical)
		{
			SetDisplayMode(GetMapSetAccession(mapItem), GetMapAccession(mapItem), trackName, displayMode, vertical);
		}

		/// <summary>
		/// Works like GetTrackVisibilityForAllMaps, comparing either the vertical or the horizontal
		/// mode; invalid arguments or no entries give AUTO.
		/// </summary>
		public DisplayMode? GetDisplayModeForAllMaps(string mapSetAccession, string trackName, bool vertical)
		{
			if (AssertEmptyParameters(mapSetAccession, trackName))
			{
				return DisplayMode.AUTO;
			}

			var mapSetPool = GetMapSetPool(mapSetAccession);
			DisplayMode? result = null;

			lock (mapSetPool)
			{
				var trackSettings = mapSetPool.AllSettingsReferenceToArray(trackName);
				if (trackSettings.Count() == 0)
				{
					return DisplayMode.AUTO;
				}

				foreach (var pair in trackSettings)
				{
					var curDisplayMode = vertical? pair.Value.DisplayMode : pair.Value.HorizontalDisplayMode;
					if (result == null)
					{
						result = curDisplayMode;
					}
					else if (result != curDisplayMode)
					{
						return null;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Arguments aren't checked here, so a null accession ends in GetMapSetPool's catch, which
		/// returns an empty uncached pool, and nothing changes.
		/// </summary>
		public void SetDefaultCollapsedState(string mapSetAccession, string trackName, bool collapsedState)
		{
			var mapSetPool = GetMapSetPool(mapSetAccession);
			lock (mapSetPool)
			{
				var trackSettings = mapSetPool.AllSettingsReferenceToArray(trackName);
				foreach (var pair in trackSettings)
				{
					if (pair.Value.Collapsed != collapsedState)
					{
						pair.Value.Collapsed = collapsedState;
						mapSetPool.SetChanged();
					}
				}
			}
		}

		public bool IsPanelCollapsed(string mapSetAccession, string mapAccession, string trackName)
		{
			var result = GetTrackSetting(mapSetAccession, mapAccession, trackName);

			return result.Collapsed;
		}

		public bool IsPanelCollapsed(IMapItem mapItem, string trackName)
		{
			return IsPanelCollapsed(GetMapSetAccession(mapItem), GetMapAccession(mapItem), trackName);
		}

		public void SetPanelCollapsedState(string mapSetAccession, 
			string mapAccession, string trackName, bool collapseTrack)
		{
			TrackUserSettings settings = GetTrackSetting(mapSetAccession, mapAccession, trackName);

			settings.Collapsed = collapseTrack;
			PutTrackSetting(mapSetAccession, mapAccession, trackName, settings);
		}

		public void SetPanelCollapsedState(IMapItem mapItem, string trackName, bool collapseTrack)
		{
			SetPanelCollapsedState(GetMapSetAccession(mapItem), GetMapAccession(mapItem), trackName, collapseTrack);
		}

		/// <summary>
		/// Returns false for invalid arguments or no entries, otherwise the common Collapsed value,
		/// or null if the entries disagree.
		/// </summary>
		public bool? GetCollapsedStateForAllMaps(string mapSetAccession, string trackName)
		{
			if (AssertEmptyParameters(mapSetAccession, trackName))
			{
				return false;
			}

			var mapSetPool = GetMapSetPool(mapSetAccession);
			bool? result = null;

			lock (mapSetPool)
			{
				var trackSettings = mapSetPool.AllSettingsReferenceToArray(trackName);
				if (trackSettings.Count() == 0)
				{
					return false;
				}

				foreach (var pair in trackSettings)
				{
					if (result == null)
					{
						result = pair.Value.Collapsed;
					}
					else if (result != pair.Value.Collapsed)
					{
						return null;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Reloads both argument sets from the dao whenever either is null, so UserSettingsDao must
		/// be set by then. The returned object is the stored field, so changes to it are saved by
		/// SaveSettings.
		/// </summary>
		public UserBlastArguments GetUserBlastArguments(bool isNcbi)
		{
			if (NcbiBlast == null || WuBlast == null)
			{
				UserSettingsDao.GetBlastSettings(out NcbiBlast, out WuBlast);
			}
			return (isNcbi ? NcbiBlast : WuBlast);
		}

		public event RecentlyUsedMapSetsChangedHander RecentlyUsedMapSetsChanged;

		/// <summary>
		/// AsReadOnly wraps the live list, so later MapUsed calls show through in a collection
		/// returned earlier.
		/// </summary>
		public ReadOnlyCollection<NumId> GetRecentlyUsedMapSets()
		{
			if (recentlyUsedMapSets == null)
			{
				recentlyUsedMapSets = UserSettingsDao.GetRecentlyUsedMapSets();
			}

			return recentlyUsedMapSets.AsReadOnly();
		}

		/// <summary>
		/// An invalid map-set id paired with a valid map id throws; an invalid map-set id alone is
		/// ignored. mapId is used only for this check.
		/// </summary>
		public void MapUsed(NumId mapId, NumId mapSetId)
		{
			if (!mapSetId.IsValid && mapId.IsValid)
			{
				throw new ArgumentException(@"Map set id must be valid if map id is valid.", nameof(mapSetId));
			}

			if (!mapSetId.IsValid)
			{
				return;
			}

			MapSetUsed(mapSetId);
		}

		/// <summary>
		/// Moves the map set to the front and keeps at most MAX_RECENT_MAP_SETS entries. Using C on
		/// A, B, C gives C, A, B. A 21st distinct entry pushes the oldest one off the end. If the
		/// map set is already first, nothing changes and no event is raised.
		/// </summary>
		private void MapSetUsed(NumId mapSetId)
		{
			if (recentlyUsedMapSets == null)
			{
				recentlyUsedMapSets = UserSettingsDao.GetRecentlyUsedMapSets();
			}

			if (recentlyUsedMapSets.Count > 0 && recentlyUsedMapSets.First() == mapSetId)
			{
				return;
			}

			recentlyUsedMapSets.Remove(mapSetId);
			recentlyUsedMapSets.Insert(0, mapSetId);

			int count = recentlyUsedMapSets.Count;

			if (count > MAX_RECENT_MAP_SETS)
			{
				recentlyUsedMapSets.RemoveRange(MAX_RECENT_MAP_SETS, count - MAX_RECENT_MAP_SETS);
			}

			RecentlyUsedMapSetsChanged?.Invoke();
		}


		/// <summary>
		/// Only pools already cached in mapSetsDict are cleared and written. Unlike
		/// SaveMapSetSettings, exceptions from WriteToDao are not caught here.
		/// </summary>
		public void ClearAllMapSetSettings()
		{
			if (UserSettingsDao == null)
			{
				throw new NullReferenceException("SettingsDao cannot be null");
			}

			lock (mapSetsDict)
			{
				foreach (var mapSetDictPair in mapSetsDict)
				{
					lock (mapSetDictPair.Value)
					{
						mapSetDictPair.Value.Clear();
						mapSetDictPair.Value.WriteToDao(mapSetDictPair.Key, UserSettingsDao, UseCompression);
					}
				}
			}
		}

		/// <summary>
		/// A null accession writes every cached pool. A given accession goes through GetMapSetPool,
		/// which may load that pool first. The dao null check throws, while write errors are only
		/// logged.
		/// </summary>
		public void SaveMapSetSettings(string mapSetAccession = null)
		{
			if (UserSettingsDao == null)
			{
				throw new NullReferenceException("SettingsDao cannot be null");
			}

			try
			{
				if (mapSetAccession == null)
				{
					// will be write all user settings
					lock (mapSetsDict)
					{
						foreach (var mapSetDictPair in mapSetsDict)
						{
							lock (mapSetDictPair.Value)
							{
								mapSetDictPair.Value.WriteToDao(mapSetDictPair.Key, UserSettingsDao, UseCompression);
							}
						}
					}
				}
				else
				{
					var mapSetSettings = GetMapSetPool(mapSetAccession);
					lock (mapSetSettings)
					{
						mapSetSettings.WriteToDao(mapSetAccession, UserSettingsDao, UseCompression);
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLogger.LogError(@"Error saving map set user settings: " + ex.FullMessage(), ex);
			}
		}

		/// <summary>
		/// BLAST arguments and the recent list are written only if they were loaded in this
		/// session, so values never read are not overwritten.
		/// </summary>
		public void SaveSettings()
		{
			SaveMapSetSettings();
			if (NcbiBlast != null && WuBlast != null)
			{
				UserSettingsDao.SaveBlastSettings(NcbiBlast, WuBlast);
			}
			if (recentlyUsedMapSets != null)
			{
				UserSettingsDao.SaveRecentlyUsedMapSets(recentlyUsedMapSets);
			}
		}
	}

}
