/*
 * Lets the user search map sets by keyword text, matched either by name or by accession, and lists
 * the hits in a grid. The constructor hands BuildQuery and the search field to a SearchController,
 * which runs the searches. Results come back through the ISearchResultView members, where
 * UpdateResults fills the grid and the result label and sets which buttons are enabled. Changing
 * the "Search by" radio starts a new search while AutoSearch is on. Selecting a hit enables
 * navigation, and navigating closes the hosting form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using NorveRel.Common;
using NorveRel.Search;
using TorleNex.Common;
using TorleNex.ErrorMessageController;
using Qualara.GUI;
using QuickSearchGrid = Qualara.GUI.QuickSearchGrid;

namespace Garvanor.Controls.Search {
  [Description("Searches for map sets")]
  public partial class MapSetSearchControl : DevExpress.XtraEditors.XtraUserControl, ISearchResultView {


    private readonly SearchController<MapSetSearchControl> searchController;
    private readonly ErrorMessageController errorMessageController;

    public MapSetSearchControl() {
      this.InitializeComponent();
      // This must run after InitializeComponent, because searchField is created there and is
      // passed in here.
      searchController = new SearchController<MapSetSearchControl>(this, BuildQuery, searchField, true, "MapSetSearchControl.Search");
      AutoSearch = true;

      // Errors from failed searches are shown through the hyperlink label. Fields sets the columns
      // of the error list, with each field name followed by its caption and type.
      errorMessageController = new ErrorMessageController(new DevExpressHyperLinkLabel(hyperlinkLabelControlErrors), this, true);
      errorMessageController.FormTitle = "MapSet Search Error";
      errorMessageController.Fields = new Qualara.GUI.QuickSearchGrid.FieldList() {
          new Qualara.GUI.QuickSearchGrid.FieldInfo("Severity", "Severity", typeof(Qualara.Common.ErrorSeverity), true),
          new Qualara.GUI.QuickSearchGrid.FieldInfo("Message", "Message", typeof(string), true),         
          new Qualara.GUI.QuickSearchGrid.FieldInfo("FullMessage", "Full Message", typeof(string), true),
          new Qualara.GUI.QuickSearchGrid.FieldInfo("ExceptionType", "Type", typeof(Type), true),
          new Qualara.GUI.QuickSearchGrid.FieldInfo("Description", "Description", typeof(string), true),
      };
      // Replace label with blank text.
      
      this.labelResult.Text = String.Empty;
    }

    private void MapSetSearchControl_Load(object sender, EventArgs e) {
      // The first argument of each FieldInfo names the value read from a hit, and the second is
      // the column caption shown in the grid.
      gridResults.Fields = new Qualara.GUI.QuickSearchGrid.FieldList() {
        new Qualara.GUI.QuickSearchGrid.FieldInfo("MapSetName", "Name", typeof(string), true),
        new Qualara.GUI.QuickSearchGrid.FieldInfo("MapSetAccession", "Accession", typeof(string), true),
        new Qualara.GUI.QuickSearchGrid.FieldInfo("OrganismName", "Organism", typeof(string), true),
        new Qualara.GUI.QuickSearchGrid.FieldInfo("DistanceUnit", "Unit", typeof(string), true),
        new Qualara.GUI.QuickSearchGrid.FieldInfo("ChromosomeVersion", "Version", typeof(string), true),
      };
    }

    #region ISearchResultView Implementation

    public bool CanDisplaySearchResult(ISearchResult result) {
      return result.Query.Subject == SearchSubject.MAPSET;
    }

    public bool CanSearchSubject(SearchSubject subject) {
      return subject == SearchSubject.MAPSET;
    }

    /// <summary>
    /// Copies the result's keywords back into the search field so the box matches the result being
    /// shown, then fills the grid. It reports success every time.
    /// </summary>
    public bool DisplaySearchResult(ISearchResult result) {
      searchField.Keywords = result.Query.KeywordsArray;
      UpdateResults(result);
      return true;
    }

    public void UpdateResults(ISearchResult result) {
      // A failed search, or a query whose IsValid is not true, clears the grid. Errors are added
      // only when ErrorDetails is present. The label and the button states are left as they were.
      if (!result.Success || result.Query.IsValid != true) {
        if (result.ErrorDetails != null) errorMessageController.AddErrors(new ErrorDetails[] { result.ErrorDetails });
        gridResults.Items = null;
      } else {
        EnableSearchResults(true);
        gridResults.Items = result.Hits;
        // EnableSearchResults has just enabled every button. Calling the selection handler
        // directly turns Find and Navigate back off unless the new items have a selection.
        SearchControlUtils.AutoFitColumns(gridResults);
        this.buttonCopy.Enabled = (result.Hits != null && result.Hits.Count > 0);
        gridResults_SelectionChanged(gridResults, EventArgs.Empty);
        // A null hit list counts as 0. For example, 12 hits give a totalHits of 12, which is
        // passed to the label along with the server's TotalHits.
        int totalHits = result.Hits == null ? 0 : result.Hits.Count;
        this.labelResult.Text = SearchControlUtils.FormatResultsLabel(totalHits, result.Query.Keywords, MarkerSearchDb.MAX_ROWS, result.TotalHits, result.SearchTimeMillisec);
        // Keeps the "Search by" radio in step with the shown query. NAME and KEYWORD both map
        // to Name (index 0) and ACCESSION maps to Accession (index 1). Any other topic
        // clears the selection (-1). Setting SelectedIndex raises SelectedIndexChanged, which
        // starts a new search while AutoSearch is on.
        switch (result.Query.Topic) {
          case SearchTopic.NAME:
          case SearchTopic.KEYWORD: {
              this.radioGroupSearchBy.SelectedIndex = 0;
              break;
            }
          case SearchTopic.ACCESSION: {
              this.radioGroupSearchBy.SelectedIndex = 1;
              break;
            }
          default: {
              this.radioGroupSearchBy.SelectedIndex = -1;
              break;
            }
        }
      }
    }

    /// <summary>
    /// Empties the grid and disables the grid and all its buttons. Refresh repaints right away so
    /// the cancelled state shows at once.
    /// </summary>
    public void DisplaySearchCancelled() {
      gridResults.Items = null;
      this.labelResult.Text = "Search cancelled...";
      EnableSearchResults(false);
      Refresh();
    }

    private void EnableSearchResults(bool enabled) {
      this.buttonChooseColumns.Enabled = enabled;
      this.buttonCopy.Enabled = enabled;
      this.buttonFindMaps.Enabled = enabled;
      this.buttonShowMapSet.Enabled = enabled;
      this.gridResults.Enabled = enabled;
    }

    /// <summary>
    /// Returns null when there are no keywords. Otherwise the radio picks the kind of query. Index
    /// 1 gives ACCESSION with MapSetAccession set to the keyword text. Index 0 or -1 gives KEYWORD
    /// with MapSetName set instead. UpdateResults maps KEYWORD back to index 0.
    /// </summary>
    private SearchQuery BuildQuery(MapSetSearchControl control) {
      // Don't search if no keywords are specified
      if (searchField.Keywords == null || searchField.Keywords.Count < 1) return null;

      
      var query = new SearchQuery();
      query.Subject = SearchSubject.MAPSET;
      query.KeywordsArray = searchField.Keywords.ToArray();
      query.Keywords = searchField.KeywordsText;

      // Decide what type of search will be performed.
      if (this.radioGroupSearchBy.SelectedIndex == 1) {
        query.Topic = SearchTopic.ACCESSION;
        query.MapSetAccession = query.Keywords;
      } else {
        query.Topic = SearchTopic.KEYWORD;
        query.MapSetName = query.Keywords;
      }
      return query;
    }
    #endregion

    #region Event Handlers
    private void buttonChooseColumns_Click(object sender, EventArgs e) {
      gridResults.ShowColumnChooserPopup();
    }

    private void buttonCopy_Click(object sender, EventArgs e) {
      SearchControlUtils.CopyToClipboard(gridResults);
    }

    private void gridResults_SelectionChanged(object sender, EventArgs e) {
      // The buttons are enabled only when at least one row is selected.
      bool enabled = gridResults.SelectedItemCount > 0;
      this.buttonFindMaps.Enabled = enabled;
      this.buttonShowMapSet.Enabled = enabled;
    }

    private void buttonFindMaps_Click(object sender, EventArgs e) {
    }

    private void buttonShowMapSet_Click(object sender, EventArgs e) {
      // Only the first selected hit is used. A hit with no MapSetId is skipped, and nothing
      // happens.
      IList<SearchHit> hitsList = gridResults.GetSelectedItems<SearchHit>();
      if (hitsList == null || hitsList.Count == 0 || hitsList[0].MapSetId == null) {
        return;
      }
      MainForm.NavigateToMapSet(hitsList[0].MapSetId.Value);
      if (this.ParentForm != null) this.ParentForm.Close();

    }
    #endregion

    private void radioGroupSearchBy_SelectedIndexChanged(object sender, EventArgs e) {
      // Runs for user clicks and also when UpdateResults sets SelectedIndex.
      if (this.AutoSearch) searchController.SearchAsync();
    }

    #region Definitions
    public bool AutoSearch { get; set; }
    /// <summary>
    /// A fixed help page name for this view.
    /// </summary>
    public string HelpAnchor { get { return "Search_Map_Tab.html"; } }
    /// <summary> True when the Search view is working on a background search. </summary>
    public bool Busy { get; set; }
    #endregion
  }

}
