/*
 * Turns a query-string style launch text into one action: opening an external data file, opening a
 * bookmark, or starting a search. OnArgumentsReceived calls ParseArguments, which normalizes and
 * orders the keys. ParseArguments returns the first key that reads as subject_topic as a
 * SearchQuery, with options filled in by SetQueryOptions. A search runs through a lazily created
 * GarvanorLaunchController, with this handler and a new LaunchProgressForm attached as views.
 * Update takes a LaunchSearchStatus and hands any result to DisplaySearchResult on the UI thread.
 * There, one hit is shown on the map stage and several are shown in a search dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using NorveRel.Search;
using NorveRel.Session;
using Qualara;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using LandaNor;
using Garvanor.Controls;
using Garvanor.Controls.Bookmarks;
using Garvanor.Controls.Search;
using Garvanor.Files;
using Garvanor.Forms.Search;
using Garvanor.IoC;

namespace Garvanor.Launch
{
	public class ArgumentsHandler : IGarvanorLaunchView
	{
		public const string ORGANISM_ID = "organism_id";
		public const string ORGANISM_NAME = "organism_name";
		public const string FROM = "from";
		public const string TO = "to";
		public const string MAP_SET_NAME = "mapset_name";
		public const string MAP_SET_ACCESSION = "mapset_accession";
		public const string MAP_NAME = "map_name";
		public const string FILE = "file";
		
		/// <summary> Bookmark URI = Garvanor:Bookmark="BookmarkId" </summary>
		public const string BOOKMARK = "bookmark";

		/// <summary> Hidden argument to pass product license. </summary>
		public static readonly string LICENSE_ARGUMENT_KEY = "license";

		public static readonly string CLEAR_LICENSE_ARGUMENT_KEY = "reset_license";

		/// <summary>
		/// Search keys have the form subject_topic, and the key must split on this character into
		/// exactly two parts.
		/// </summary>
		private static readonly char[] SEPARATOR = { '_' };

		private static readonly string[] SPECIAL_KEYS =
		{
			MAP_NAME, MAP_SET_NAME, MAP_SET_ACCESSION
		};

		/// <summary>
		/// These keys do not count as a launch request. If they are the only keys present,
		/// bypassSearchExecution stays true and OnArgumentsReceived does nothing.
		/// </summary>
		private static readonly string[] IGNORE_KEYS =
		{
			LICENSE_ARGUMENT_KEY, CLEAR_LICENSE_ARGUMENT_KEY, "sqltrace"
		};
		
		/// <summary>
		/// Compares keys of the two key-value pair by using string comparison.
		/// </summary>
		private class ArgsComparer : IComparer<KeyValuePair<string, string>>
		{
			/// <summary>
			/// The ordinal comparison fixes the order in which ParseArguments tries keys, whatever
			/// the culture. For example, "bookmark" sorts before "file", so when both are given the
			/// bookmark wins.
			/// </summary>
			public int Compare(KeyValuePair<string, string> k1, KeyValuePair<string, string> k2)
			{
				return string.Compare(k1.Key, k2.Key, StringComparison.Ordinal);
			}
		}
        
        private static readonly IComparer<KeyValuePair<string, string>> ARGS_COMPARER = new ArgsComparer();

		/// <summary>
		/// This is created on the first launch that reaches a search or an error, and it is reused
		/// for later launches.
		/// </summary>
		private GarvanorLaunchController garvanorLaunchController;

		#region Properties
		public ISessionLogger Logger
		{
			get;
			set;
		}

		public MapStage MapStage
		{
			get;
			set;
		}

		public MapBrowserControl MapBrowserControl
		{
			get;
			set;
		}

		public ExternalFileManager ExternalFileManager
		{
			get;
			set;
		}
		#endregion Properties

		#region ContructorMethod
		/// <summary>
		/// The logger is resolved for the map stage, or for the map browser control when mapStage
		/// is null.
		/// </summary>
		public ArgumentsHandler(MapStage mapStage, MapBrowserControl mapBrowserControl)
		{
			MapStage = mapStage;
			MapBrowserControl = mapBrowserControl;
			Logger = Hades.Get<ISessionLogger>(mapStage ?? (Control)mapBrowserControl);
			ExternalFileManager = Hades.Get<ExternalFileManager>();
		}
		#endregion ContructorMethod

		/// <summary>
		/// Gets an instanceof SearchQuery from the launch arguments.
		/// Returns its subclass MarkerSearchQuery instance if the subject is
        /// singe marker or QTL experiment.
		/// </summary>
		/// <param name="argsString">Command-line arguments as string</param>
		/// <param name="argsList">Output all existing key-value pairs</param>
		/// <param name="externalFilePath">External file</param>
		/// <param name="bookmarkId">Id of associated Bookmark</param>
        /// <param name="bypassSearchExecution">Whether search execution is to be bypassed</param>
		/// <returns>A SearchQuery instance if success, null otherwise</returns>
		protected internal SearchQuery ParseArguments(string argsString, 
                out List<KeyValuePair<string, string>> argsList, out string externalFilePath, out string bookmarkId, out bool bypassSearchExecution)
		{
            // This starts as true and turns false as soon as any key outside IGNORE_KEYS is seen.
            // An empty argument string therefore returns with the bypass still set.
            bypassSearchExecution = true;

			argsList = null;
			externalFilePath = null;
			bookmarkId = null;
			if (string.IsNullOrEmpty(argsString))
			{
				return null;
			}

			NameValueCollection argsCollection = ArgumentUtils.ParseQueryString(argsString);
			if (argsCollection == null || argsCollection.Count == 0)
			{
				return null;
			}

			var argsMap = new Dictionary<string, string>();
			// Null keys are skipped. Keys are trimmed and lower-cased, so " File" and "file"
			// collapse into one entry, and the later value wins.
			foreach (string key in argsCollection.AllKeys.Where(k => k != null))
			{
				argsMap[key.Trim().ToLower()] = argsCollection[key];
			}

			// Special keys are to be parsed at the end
			var specialKeys = new string[SPECIAL_KEYS.Length];
			// Map and map set keys are held back and appended after the sorted list because they
			// also split into two parts, and "mapset" can parse as SearchSubject.MAPSET; a real
			// subject_topic key must be tried first.
			for (int i = 0; i < SPECIAL_KEYS.Length; ++i)
			{
				string val;
				if (argsMap.TryGetValue(SPECIAL_KEYS[i], out val))
				{
					specialKeys[i] = val;
				}
			}

			// Others
			argsList = new List<KeyValuePair<string, string>>();
			foreach(KeyValuePair<string, string> kv in argsMap)
			{
                // Special keys still clear the bypass flag, but they are held out of the list
                // until after the sort.
                if (!IGNORE_KEYS.Contains(kv.Key))
                {
                    bypassSearchExecution = false;

                    if (!SPECIAL_KEYS.Contains(kv.Key))
                    {
                        argsList.Add(new KeyValuePair<string, string>(kv.Key, kv.Value));
                    }
                }
			}
			argsList.Sort(ARGS_COMPARER);

			// Put special keys back
			for (int i = 0; i < SPECIAL_KEYS.Length; ++i)
			{
				// A special key whose value is empty is not put back, so it is never tried as a
				// search key.
				if (!string.IsNullOrEmpty(specialKeys[i]))
				{
					argsList.Add(new KeyValuePair<string, string>(SPECIAL_KEYS[i], specialKeys[i]));
				}
			}

			foreach(KeyValuePair<string, string> kv in argsList)
			{
				string key = kv.Key;

				// A non-empty file or bookmark value ends parsing with a null query and the
				// matching out value set. An empty value falls through to the subject_topic
				// attempt.
				if (FILE.Equals(key, StringComparison.InvariantCultureIgnoreCase))
				{
					string filePath = (kv.Value ?? "").Trim();
					if (!string.IsNullOrEmpty(filePath))
					{
						externalFilePath = filePath;
						return null;
					}
				}

				if (BOOKMARK.Equals(key, StringComparison.InvariantCultureIgnoreCase))
				{
					string id = (kv.Value ?? "").Trim();
					if (!string.IsNullOrEmpty(id))
					{
						bookmarkId = id;
						return null;
					}
				}

				// RemoveEmptyEntries makes "qtl__name" give two parts, just like "qtl_name". A key
				// like "a_b_c" gives three parts and is skipped.
				string[] parts = key.Split(SEPARATOR, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length != 2)
				{
					continue;
				}

				// If either name does not parse as an enum value, the exception is swallowed and
				// the next key in sorted order is tried.
				try
				{
					var subject = (SearchSubject)Enum.Parse(typeof(SearchSubject), parts[0], true);
					var topic = (SearchTopic)Enum.Parse(typeof(SearchTopic), parts[1], true);
				    // MARKER and QTL subjects get the MarkerSearchQuery subclass, so
				    // SetQueryOptions can initialise its filter lists.
				    var query = (subject == SearchSubject.MARKER || subject == SearchSubject.QTL)
				        ? new MarkerSearchQuery()
				        : new SearchQuery();
				    query.Subject = subject;
				    query.Topic = topic;

					// Keywords can contain underscores, so need to check value of kv as well.
					query.Keywords = kv.Value.Trim();
					// The full argsMap is passed, not argsList, so options are read even from keys
					// that were held back or ignored.
					SetQueryOptions(query, argsMap);
					return query;
				}
				catch
				{
				}
			}

			// This is reached when no key produced a query, or when the list was empty because
			// only ignored keys were given.
			Trace.TraceError("No valid subject/topic found in query: \"" + argsString + "\"");
			return null;
		}

		/// <summary>
		/// Sets the options on the given SearchQuery from the extra arguments.
		/// </summary>
		private void SetQueryOptions(SearchQuery query, IDictionary<string, string> argsMap)
		{
			query.OrganismId = ParseNumId(argsMap, ORGANISM_ID);
			query.OrganismName = GetString(argsMap, ORGANISM_NAME);
			
			// This removes organism_name from the caller's dictionary, which is the same map
			// ParseArguments built.
			argsMap.Remove(ORGANISM_NAME);

			double? zoomFrom = ParseDouble(argsMap, FROM);
            // A missing or unparsable "to" falls back to "from". For example, from=12.5 alone
            // gives ZoomRange(12.5, 12.5). A "to" without a valid "from" sets no range.
            double? zoomTo = ParseDouble(argsMap, TO) ?? zoomFrom;
			if (zoomFrom != null)
			{
				query.ZoomRange = new IntervalD((double) zoomFrom, (double) zoomTo);
			}

			var markerQuery = query as MarkerSearchQuery;
            if (markerQuery != null)
			{
				// Marker queries start with empty organism, map-type and marker-type filters.
				markerQuery.Organisms = new List<NumId>();
				markerQuery.MapTypes = new List<string>();
				markerQuery.MarkerTypes = new List<string>();
			}

			query.MapSetName = GetString(argsMap, MAP_SET_NAME);
			query.MapSetAccession = GetString(argsMap, MAP_SET_ACCESSION);
			query.MapName = GetString(argsMap, MAP_NAME);
		}

		private string GetString(IDictionary<string, string> argsMap, string key)
		{
			string val;
			if (argsMap.TryGetValue(key, out val))
			{
				// A key that is present with an empty value returns "" rather than null.
				return val.Trim();
			}
			return null;
		}

		private NumId? ParseNumId(IDictionary<string, string> argsMap, string key)
		{
			string val;
			if (!argsMap.TryGetValue(key, out val))
			{
				return null;
			}

			NumId numId;
			// An unparsable id yields null, so the option is silently left unset.
			if (!NumId.TryParse(val, out numId))
			{
				return null;
			}

			return numId;
		}

		private double? ParseDouble(IDictionary<string, string> argsMap, string key)
		{
			string val;
			if (!argsMap.TryGetValue(key, out val))
			{
				return null;
			}

			double d;
			// Parsed with the invariant culture, so "." is the decimal point in from/to whatever
			// the user's locale.
			if (!double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
			{
				return null;
			}
			return d;
		}

		/// <summary>
		/// Handles the actions in a fixed order: external file first, then bookmark, then search. A
		/// null query or one that fails validation is reported on the progress form instead of
		/// searched. The trimmed text is used for the emptiness check and the error display, while
		/// the untrimmed text is logged and parsed.
		/// </summary>
		public void OnArgumentsReceived(object sender, ArgumentsReceivedEventArgs args)
		{
			// Sometimes there is space at the start of the URL. e.g.: Chrome
			string argsStr = args.Args.Trim();
			
			if (string.IsNullOrEmpty(argsStr))
			{
				return;
			}

			SessionLogger.LogUserEventAsync(Logger, UserEventType.LAUNCH, args.Args);
			
			using (Logger.TrackPerformance("Launch.Args", args.Args))
			{
                List<KeyValuePair<string, string>> argsList;
                string externalFilePath;
                string bookmarkId;
                bool bypassSearchExecution;
			    SearchQuery searchQuery = ParseArguments(args.Args, out argsList, out externalFilePath, out bookmarkId, out bypassSearchExecution);

                if (bypassSearchExecution)
                {
                    return;
                }

			    List<KeyValuePair<string, string>> restArgsList = argsList;

			    if (externalFilePath != null)
			    {
			        // The file is added to the main form's map set tree only when ParseAsync
			        // returns true and a main form with a tree exists.
			        if (ExternalFileManager.ParseAsync(externalFilePath, true))
			        {
			            var tree = MainForm.MainFormInstance?.MapSetTreeModel;
			            tree?.AddExternalDataItem(externalFilePath);
			        }

			        return;
			    }

			    if (bookmarkId != null)
			    {
			        BookmarkUtilities.ShowOpenBookmarkForm(MainForm.MainFormInstance, bookmarkId);
			        return;
			    }

			    // Auto-wiring and attaching this handler happen once. Later launches reuse the
			    // same controller.
			    if (garvanorLaunchController == null)
			    {
			        garvanorLaunchController = new GarvanorLaunchController();
			        Hades.AutoWire(garvanorLaunchController);
			        garvanorLaunchController.AttachView(this);
			    }

			    // Each launch gets its own progress form, attached to the shared controller.
			    LaunchProgressForm launchProgressForm = new LaunchProgressForm();
			    garvanorLaunchController.AttachView(launchProgressForm);

			    if (searchQuery == null)
			    {
			        launchProgressForm.ShowError(
			            "Error parsing query: " + args.Args, "Could not search !",
			            argsStr, restArgsList);
			    }
			    else if (!SearchUtils.Validate(searchQuery))
			    {
			        // Suppose validation is only for values, not required field
			        launchProgressForm.ShowError(
			            "Invalid search arguments: " + searchQuery.Message, "Search failed !",
			            argsStr, restArgsList);
			    }
			    else
			    {
			        MainForm.ActivateMapAlignTab();
			        garvanorLaunchController.ExecuteSearch(argsStr, restArgsList, searchQuery);
			    }

			    // The form is shown only if it has not been disposed during the error or search
			    // handling above.
			    if (!launchProgressForm.IsDisposed)
			    {
			        launchProgressForm.Show(MainForm.MainFormInstance);
			    }
            }
		}

		public GarvanorLaunchController ParentController
		{
			get;
			set;
		}

		/// <summary>
		/// Status updates without a search result are ignored. A result is displayed on the main
		/// form's UI thread.
		/// </summary>
		public void Update(LaunchSearchStatus launchSearchStatus)
		{
            if (launchSearchStatus.SearchResult != null)
            {
				MainForm.MainFormInstance.UIThread(() => 
                {
                    DisplaySearchResult(launchSearchStatus.SearchResult);
                });
            }
		}

		/// <summary>
		/// Exactly one hit is opened directly. A map-set hit with a set id navigates to that set
		/// instead of opening a map. Several hits open a modal SearchForm, and zero hits do
		/// nothing.
		/// </summary>
		private void DisplaySearchResult(ISearchResult result)
		{
			if (result.Hits.Count == 1)
			{
				var hit = (SearchHit)result.Hits[0];
				var markerHit = hit as MarkerSearchHit;

				ShowMapInfo showMapInfo;
				if (result.Query.Subject == SearchSubject.MAPSET && hit.MapSetId != null)
				{
					MainForm.NavigateToMapSet((NumId) hit.MapSetId);
					return;
				}

				// A missing map or map set id is replaced by NumId.INVALID_ID, so a MapItem can
				// still be built.
				var mapItem = new NorveRel.CommonModels.MapItem(hit.MapId ?? NumId.INVALID_ID, hit.MapName);
				mapItem.MapSet = new NorveRel.CommonModels.MapSetItem
				{
					MapSetId = hit.MapSetId ?? NumId.INVALID_ID,
					Description = hit.MapSetName,
					DistanceUnit = hit.DistanceUnit
				};
				showMapInfo = new ShowMapInfo(mapItem);

				if (result.Query.Subject == SearchSubject.ANNOT)
				{
					showMapInfo.SelectedItems = new List<NorveRel.Highlight.IItemHighlight>
					{
						new NorveRel.Highlight.AnnotInfo(hit.Id, hit.MapId)
					};
				}

				// For a marker hit the marker is selected, and the track it lies on is unhidden
				// when the hit carries a track id.
				if (result.Query.Subject == SearchSubject.MARKER)
				{
					showMapInfo.SelectedItems = new List<NorveRel.Highlight.IItemHighlight>
					{
						new NorveRel.Highlight.MarkerInfo(hit.Id)
					};
					if (markerHit != null && markerHit.TrackId != null)
					{
						showMapInfo.TracksToUnhide = new List<NumId>{ (NumId) markerHit.TrackId};
					}
				}

				// For a mapping hit, the marker, track and QTL are each applied only when their id
				// is present. A QTL also sets the zoom region.
				if (result.Query.Subject == SearchSubject.MAPPING)
				{
					var mappingHit = hit as MappingSearchHit;
					if (mappingHit != null)
					{
						if (mappingHit.MarkerId != null)
						{
							showMapInfo.SelectedItems = new List<NorveRel.Highlight.IItemHighlight>
							{
								new NorveRel.Highlight.MarkerInfo((NumId) mappingHit.MarkerId)
							};
						}
						if (mappingHit.TrackId != null)
						{
							showMapInfo.TracksToUnhide = new List<NumId> {(NumId)mappingHit.TrackId};
						}
						if (mappingHit.QtlId != null)
						{
							showMapInfo.QtlsToShow = new List<NumId> {(NumId)mappingHit.QtlId};
							showMapInfo.SetZoomRegion(hit);
						}
					}
				}

				if (result.Query.Subject == SearchSubject.QTL)
				{
					var qtlHit = hit as QtlSearchHit;
					if (qtlHit != null)
					{
						showMapInfo.QtlsToShow = new List<NumId> {qtlHit.Id};
						showMapInfo.SetZoomRegion(hit);
					}
				}

				// These checks are independent, so a hit can have its zoom region set more than
				// once, e.g. a QTL with the REGION topic.
				if (result.Query.Subject == SearchSubject.MAP ||
					result.Query.Subject == SearchSubject.MAPSET ||
					result.Query.Topic == SearchTopic.REGION)
				{
					showMapInfo.SetZoomRegion(hit);
				}

				// The map is shown with whatever selections, unhidden tracks, QTLs and zoom region
				// were gathered above.
				MapStage.ShowMap(showMapInfo);
			}
			else if (result.Hits.Count > 1)
			{
				using (var form = new SearchForm(MapBrowserControl, MapStage))
				{
					// The dialog opens only when the form reports it can display this result. It
					// is disposed when the using block ends.
					if (form.CanDisplaySearchResult(result))
					{
						form.DisplaySearchResult(result);
						form.ShowDialog(MainForm.MainFormInstance);
					}
				}
			}
		}
	}
}
