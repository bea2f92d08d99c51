/*
 * Annotation name search panel. A keyword field feeds a SearchController, which is given
 * BuildQuery to build its queries. Results arrive through the ISearchResultView members:
 * UpdateResults fills the grid and the result label. Every change of selection or results
 * re-evaluates the two Display buttons. Showing a hit on a map needs the stage passed to
 * Initialize; until then both buttons stay disabled and DisplaySelectedHit returns without acting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Qualara.GUI;
using Qualara.GUI.QuickSearchGrid;
using NorveRel.CommonModels;
using NorveRel.Highlight;
using NorveRel.Search;
using DevExpress.XtraEditors;
using TorleNex.Grid;

namespace Garvanor.Controls.Search
{
	/// <summary>
	/// Searches annotations by gene name (an id first when idThenKeyword finds one) and lists the
	/// hits. A hit is shown on the map stage with Display, which opens its map zoomed to the hit
	/// with the annotation highlighted and its track unhidden; Display and Close also closes the
	/// form; its matched value (the gene name) opens the annotation details. SelectDisplaySearchHit
	/// selects a hit in the list from elsewhere (the hit summary).
	/// </summary>
	[Description("Searches annotations and lists the hits")]
	public class AnnotationSearchControl : XtraUserControl, ISearchResultView
	{
		/// <summary>
		/// Only passed to FormatResultsLabel for the result label text; nothing here trims
		/// grid.Items to this count.
		/// </summary>
		private const int MAX_ROWS = 1000;
		private readonly SearchField searchField;
		private readonly QuickSearchGridEx grid;
		private readonly LabelControl labelResult;
		private readonly SimpleButton buttonDisplay;
		private readonly SimpleButton buttonDisplayClose;
		private readonly SimpleButton buttonCopy;
		private readonly SearchController<AnnotationSearchControl> searchController;
		/// <summary>
		/// Null until Initialize. UpdateDisplayButtons and DisplaySelectedHit treat null as "cannot
		/// display", while ShowDetails passes it on unchanged.
		/// </summary>
		private IMapStage mapStage;

		public AnnotationSearchControl()
		{
			searchField = new SearchField { Dock = DockStyle.Top };
			grid = new QuickSearchGridEx { Dock = DockStyle.Fill };
			labelResult = new LabelControl { Dock = DockStyle.Fill, AutoSizeMode = LabelAutoSizeMode.None };
			buttonDisplay = new SimpleButton { Text = "Display", Dock = DockStyle.Right, Enabled = false };
			// The doubled ampersand shows one "&", since a single one would mark a mnemonic.
			buttonDisplayClose = new SimpleButton { Text = "Display && Close", Dock = DockStyle.Right, Enabled = false, Width = 100 };
			buttonCopy = new SimpleButton { Text = "Copy", Dock = DockStyle.Right, Enabled = false };
			var panelButtons = new PanelControl { Dock = DockStyle.Bottom, Height = 28 };
			panelButtons.Controls.Add(labelResult);
			panelButtons.Controls.Add(buttonCopy);
			panelButtons.Controls.Add(buttonDisplay);
			panelButtons.Controls.Add(buttonDisplayClose);
			Controls.Add(grid);
			Controls.Add(panelButtons);
			// The control added last docks first. So searchField takes the top and panelButtons
			// the bottom before the grid fills what is left.
			Controls.Add(searchField);

			grid.DataSource.ItemType = typeof(AnnotSearchHit);
			grid.Fields = new FieldList
			{
				new FieldInfo("MapSetName", "Map Set", typeof(string), true),
				new FieldInfo("MapName", "Map", typeof(string), true),
				new FieldInfo("QualifierName", "Qualifier", typeof(string), true),
				new FieldInfo("QualifierValue", "Value", typeof(string), true) { IsLink = true },
				new FieldInfo("DisplayStart", "Start", typeof(double?), true),
				new FieldInfo("DisplayEnd", "End", typeof(double?), true),
				new FieldInfo("DistanceUnit", "Unit", typeof(string), true),
			};
			grid.SelectionChanged += (s, e) => UpdateDisplayButtons();
			// Only the QualifierValue column is a link. A row item that is not an AnnotSearchHit
			// becomes null, which ShowDetails ignores.
			grid.CellLinkClicked += (s, e) => ShowDetails(e.RowItem as AnnotSearchHit);
			buttonDisplay.Click += (s, e) => DisplaySelectedHit();
			buttonDisplayClose.Click += (s, e) =>
			{
				DisplaySelectedHit();
				// The map is shown before the hosting form closes. When the control sits on no
				// form, ParentForm is null and nothing closes.
				ParentForm?.Close();
			};
			buttonCopy.Click += (s, e) => SearchControlUtils.CopyToClipboard(grid);

			AutoSearch = true;
			// In design mode searchController stays null, so the designer never builds a live
			// search.
			if (!GuiUtils.IsDesignMode(this))
				searchController = new SearchController<AnnotationSearchControl>(this, BuildQuery, searchField, true, "AnnotationSearchControl.Search");
		}

		public bool AutoSearch { get; set; }

		public string HelpAnchor => "AnnotationSearch.html";

		public bool Busy
		{
			get => grid.SpinnerVisible;
			set
			{
				grid.SpinnerVisible = value;
				searchField.Busy = value;
				// Starting a search blanks the result label, so an old count is not shown while
				// the spinner runs.
				if (value)
					labelResult.Text = "";
			}
		}

		/// <summary>The stage that shows the hits; it must be given before a hit is displayed.</summary>
		public void Initialize(MapStage ms)
		{
			// Initialize does not refresh the Display buttons; they reflect the stage only at the
			// next selection or result change.
			mapStage = ms ?? throw new ArgumentNullException(nameof(ms));
		}

		/// <summary>
		/// Selects the hit in the list when it is there; null (a hit of another kind) clears the
		/// selection.
		/// </summary>
		public void SelectDisplaySearchHit(AnnotSearchHit hit)
		{
			var items = grid.Items as IList;
			// A null hit, or Items that is not an IList, gives -1, as does a hit IndexOf cannot
			// find. An empty index array then clears the selection.
			var index = hit == null || items == null ? -1 : items.IndexOf(hit);
			grid.SelectedRowIndexes = index < 0 ? new int[0] : new[] { index };
		}

		private SearchQuery BuildQuery(AnnotationSearchControl control)
		{
			var keywords = searchField.Keywords;
			// With no keywords, no query is built and null is returned.
			if (keywords == null || keywords.Count < 1)
				return null;
			return new SearchQuery
			{
				Subject = SearchSubject.ANNOT,
				Topic = SearchTopic.NAME,
				Keywords = searchField.KeywordsText,
				KeywordsArray = keywords.ToArray()
			};
		}

		public bool CanDisplaySearchResult(ISearchResult result)
		{
			// DisplaySearchResult repeats none of these checks, so it assumes a successful ANNOT
			// result.
			return result != null && result.Success && CanSearchSubject(result.Query.Subject);
		}

		public bool CanSearchSubject(SearchSubject subject)
		{
			return subject == SearchSubject.ANNOT;
		}

		public bool DisplaySearchResult(ISearchResult result)
		{
			// Puts the query's keywords back into the field, so a result shown from elsewhere
			// matches the visible search text.
			searchField.Keywords = result.Query.KeywordsArray;
			UpdateResults(result);
			return true;
		}

		public void UpdateResults(ISearchResult result)
		{
			// A failed search, or a query whose IsValid is not true, empties the grid. The label
			// then takes the query's message first, then the result's, then a fixed text.
			if (!result.Success || result.Query.IsValid != true)
			{
				grid.Items = null;
				labelResult.Text = result.Query.Message ?? result.Message ?? "Search failed";
			}
			else
			{
				grid.Items = result.Hits;
				SearchControlUtils.AutoFitColumns(grid);
				labelResult.Text = SearchControlUtils.FormatResultsLabel(result, MAX_ROWS);
			}
			// Enabled only when Items is an ICollection with at least one row; the null Items left
			// by failure or cancel disables it.
			buttonCopy.Enabled = grid.Items is ICollection c && c.Count > 0;
			UpdateDisplayButtons();
		}

		public void DisplaySearchCancelled()
		{
			grid.Items = null;
			labelResult.Text = "Search cancelled...";
			UpdateDisplayButtons();
		}

		private void UpdateDisplayButtons()
		{
			var hit = SearchControlUtils.GetSingleSelectedHit<AnnotSearchHit>(grid);
			// Display needs a stage and a selected hit with both a map id and a map set id. The
			// stage must also accept that single map through CanShowMaps.
			var canDisplay = mapStage != null && hit != null && hit.MapId.HasValue && hit.MapSetId.HasValue
				&& mapStage.CanShowMaps(new[] { hit.MapId.Value });
			buttonDisplay.Enabled = canDisplay;
			buttonDisplayClose.Enabled = canDisplay;
		}

		private void ShowDetails(AnnotSearchHit hit)
		{
			if (hit == null) return;
			// A missing MapId is sent as INVALID_ID. The details form's owner falls back from the
			// main form to the parent form, then to this control.
			Garvanor.Forms.Annot.AnnotDetailsForm.ShowForm(hit.Id, hit.MapId ?? Qualara.Db.NumId.INVALID_ID, hit.MapSetId, hit.Method, mapStage,
				MainForm.MainFormInstance ?? (Control)ParentForm ?? this);
		}

		private void DisplaySelectedHit()
		{
			var hit = SearchControlUtils.GetSingleSelectedHit<AnnotSearchHit>(grid);
			// These guards are looser than UpdateDisplayButtons: a missing MapSetId passes here
			// and becomes INVALID_ID in the MapSetItem.
			if (hit == null || mapStage == null || !hit.MapId.HasValue)
				return;
			var mapItem = new MapItem(hit.MapId.Value, hit.MapName)
			{
				MapSet = new MapSetItem
				{
					MapSetId = hit.MapSetId ?? Qualara.Db.NumId.INVALID_ID,
					DisplayName = hit.MapSetName,
					DistanceUnit = hit.DistanceUnit
				}
			};
			var info = new ShowMapInfo(mapItem)
			{
				SelectedItems = new List<IItemHighlight> { new AnnotInfo(hit.Id, hit.MapId, hit.Method) }
			};
			// Only a hit with a known track id asks for its track to be unhidden; otherwise
			// TracksToUnhide is left as ShowMapInfo set it.
			if (hit.TrackId.HasValue)
				info.TracksToUnhide = new List<Qualara.Db.NumId> { hit.TrackId.Value };
			// The zoom region is applied last, after the map, highlight and track are set, just
			// before ShowMap.
			SearchControlUtils.SetZoomRegion(info, hit);
			mapStage.ShowMap(info);
		}
	}
}
