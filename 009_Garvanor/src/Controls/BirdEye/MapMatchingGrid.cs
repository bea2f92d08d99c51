/*
 * Shows the match results held by `MatchingController.AllMatches` in a grid and passes the rows
 * the user selects back to the controller. `Update` is the entry point. It ignores any change set
 * that does not touch `SupportedItems`. In `Advanced` mode it sorts each result's matches and
 * builds one column per match from the first result; otherwise it keeps only the three base
 * columns. `SetGridViewItems` then copies the results into `resultList`, the list the grid's
 * `Items` is bound to. While it does so, `resultsUpdating` is set so that the selection events it
 * causes are not sent back to the controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI.QuickSearchGrid;
using NorveRel.Match;
using TorleNex.Common;
using TorleNex.DevEx;
using TorleNex.Grid;
using DevExpress.XtraEditors;
using JetBrains.Annotations;

namespace Garvanor.Controls.BirdEye {
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
        Justification = "Need to know a lot of stuff.")]
    public partial class MapMatchingGrid : XtraUserControl, IEditableMapView {
        /// <summary>
        /// True only inside `SetGridViewItems`, so that `dataGridView_SelectionChanged` ignores the
        /// selection changes made while the rows are being rewritten.
        /// </summary>
        private bool resultsUpdating;
        /// <summary>
        /// Number of per-match columns now built. `Update` compares it with the first result's
        /// match count to decide whether to rebuild the fields, and it is set back to 0 whenever
        /// only the base fields remain.
        /// </summary>
        private int matchColumns;
        /// <summary>
        /// The grid's `Items` is set to this instance once and then only changed in place, so the
        /// grid and this control share the same list.
        /// </summary>
        [NotNull]private readonly ObservableList<MatchResults> resultList;

        /// <summary>
        /// Setting to true shows all three criteria in the list.
        /// Setting to false shows just the best result(s).
        /// </summary>
        public bool Advanced { get; set; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MapMatchingController MatchingController { get; set; }

        /// <summary>
        /// `Update` returns at once unless the changed flags overlap this set. `Busy` is not part
        /// of it, so a busy-only notification changes nothing here.
        /// </summary>
        public ExternalFileItems SupportedItems {
            get {
                var items = ExternalFileItems.BestMatches |
                            ExternalFileItems.MatchCriteria |
                            ExternalFileItems.SelectedMapSet |
                            ExternalFileItems.ParseResult;
                return items;
            }
        }

        public MapMatchingGrid() {
            InitializeComponent();
            // Keeps the grid's own Enabled in step with the control's, including when it is set
            // through `IMapViewBase.Enabled`.
            EnabledChanged += (s, e) => gridMapMatches.Enabled = Enabled;
            Advanced = false;
            // The handlers are attached after `InitializeComponent`, which set them to null.
            gridMapMatches.CellWidgetHandler = gridMapMatches_CellWidge;
            gridMapMatches.CellLinkClicked += gridMapMatches_CellLinkClicked;
            gridMapMatches.CellStyleHandler = gridMapMatches_CellStyle;
			resultList = new ObservableList<MatchResults>();
        }

        private void gridMapMatches_CellStyle(ICellStyleEventArgs e) {
        }

        /// <summary>
        /// Makes every cell whose value equals "Not Matched" a link;
        /// `gridMapMatches_CellLinkClicked` handles clicks on those links.
        /// </summary>
        private void gridMapMatches_CellWidge(ICellWidgetEventArgs widget) {
            if (widget == null || widget.FieldValue == null) return;
            if (widget.FieldValue.Equals("Not Matched")) {
                widget.Widget = FieldInfo.WidgetType.Link;
            }
        }

        /// <summary>
        /// Finds the clicked row's match whose external map name equals the clicked field's string
        /// form. With no row item or no such match, nothing is shown.
        /// </summary>
        private void gridMapMatches_CellLinkClicked(object sender, CellLinkClickedEventArgs cellLinkClickedEventArgs) {
            var matchResults = cellLinkClickedEventArgs.RowItem as MatchResults;
            var contigName = cellLinkClickedEventArgs.Field.ToString();
            if(matchResults == null) return;
            var map = matchResults.Matches.FirstOrDefault(m => m.ExternalMap.MapName.Equals(contigName));
            if(map == null) return;
            var criteria = "name";
            // The message says "accession" only for the `ACCESSION` criterion and "name" for every
            // other criterion.
            if(matchResults.Criterion == MatchCriteria.ACCESSION) criteria = "accession";
            string message;
            // A `NAME` mismatch reports the map set from `MatchingController`, so the controller
            // must be set by then. Any other reason gets the coordinates message.
            if (map.MapItem.Reason == MisMatchReason.NAME) {
                message = string.Format("The external map {0} doesn't match any map {1} in the map set {2}.",
                    map.MapItem.ErrorMessage, criteria, MatchingController.MapSetName);
            } else {
                message =
                    string.Format(
                        "The starting and ending coordinates in the external map {0} don't fit the map in the database.",
                        map.MapItem.ErrorMessage);
            }

            XtraMessageBox.Show(message, "Non-Match Information", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// The grid starts hidden and disabled; `Update` shows it once there are results and
        /// enables it when the map set id is valid.
        /// </summary>
        private void MapMatchingGrid_Load(object sender, EventArgs e) {
            gridMapMatches.Visible = false;
            gridMapMatches.Enabled = false;
            SetUpGridControl();
        }

        /// <summary>
        /// Ignores changes raised while `SetGridViewItems` is refilling the rows, and does nothing
        /// when no controller is attached.
        /// </summary>
        private void dataGridView_SelectionChanged(object sender, EventArgs e) {
            if (resultsUpdating || MatchingController == null) return;
            MatchingController.SelectedCriteria = GetCriteria();
        }

        /// <summary>
        /// Binds a data source with only the base fields, docks those three columns to the left and
        /// binds `resultList` as the items.
        /// </summary>
        private void SetUpGridControl() {
            gridMapMatches.DataSource = CreateGridDataSource();
            gridMapMatches.DockColumn("Criterion", DockStyle.Left);
            gridMapMatches.DockColumn("ExampleValue", DockStyle.Left);
            gridMapMatches.DockColumn("TotalMatches", DockStyle.Left);
            matchColumns = 0;
            gridMapMatches.Items = resultList;
            resultsUpdating = false;
        }

        private static QuickSearchDataSourceEx CreateGridDataSource() {
            var source = new QuickSearchDataSourceEx {
                ItemType = typeof (MatchResults),
                Fields = CreateBaseGridFields()
            };
            return source;
        }

        /// <summary>
        /// A new list is built on each call, so callers can append per-match fields without
        /// changing any other list.
        /// </summary>
        private static FieldList CreateBaseGridFields() {
            var fields = new FieldList {
                new FieldInfo("Criterion", "Criterion", typeof (MatchCriteria), true),
                new FieldInfo("ExampleValue", "Example Value", typeof (string), true),
                new FieldInfo("TotalMatches", "Matches", typeof (string), true)
            };
            return fields;
        }

        /// <summary>
        /// Rebinds a base-only data source and resets `matchColumns` to 0. The next advanced
        /// `Update` that has matches therefore sees a count difference and rebuilds the per-match
        /// columns.
        /// </summary>
        private void ResetGrid() {
            gridMapMatches.DataSource = CreateGridDataSource();
            gridMapMatches.Items = resultList;
            matchColumns = 0;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = "A simpler way might be found.")]
        public void Update(ExternalFileItems updatedItems, bool advanced) {
            Advanced = advanced;
            Update(updatedItems);
        }

        public void Update(ExternalFileItems updatedItems) {
            if ((updatedItems & SupportedItems) <= 0) return;
            // A new parse result or new criteria forces `SetGridViewItems` to replace every row
            // instead of only swapping each row's matches.
            var updateAllFields = (updatedItems & (ExternalFileItems.ParseResult | ExternalFileItems.MatchCriteria)) > 0;
            if (MatchingController == null) {
                return;
            }
            var results = MatchingController.AllMatches;
            if (results == null) {
                return;
            }
            // The grid is enabled only when items are bound and the controller's map set id is
            // valid.
            gridMapMatches.Enabled = gridMapMatches.Items != null && MatchingController.MapSetId.IsValid;
            gridMapMatches.SpinnerVisible = false;
            if (results.Count > 0) {
                // Grid changes are batched inside this `PerformUpdate` scope; when there are no
                // results, the grid is simply hidden.
                using (gridMapMatches.PerformUpdate()) {
                    gridMapMatches.Visible = true;
                    if (Advanced) {
                        foreach (MatchResults matchResults in results) {
                            // Sorting a copy and assigning it back replaces `Matches` on every
                            // result. The natural comparison puts "ctg2" before "ctg10", so column
                            // i refers to the same external map across rows when the rows hold the
                            // same maps.
                            var sortedMatches = matchResults.Matches.ToList();
                            sortedMatches.Sort(
                                (mm1, mm2) =>
                                    QualaraUtil.NaturalCompare(mm1.ExternalMap.MapName, mm2.ExternalMap.MapName, true));
                            matchResults.Matches = sortedMatches;
                        }
                        // Rebuilds the fields only when the match count changed. For example, with
                        // `matchColumns` 0 and three matches, the fields become the three base
                        // fields plus "[0].DisplayName", "[1].DisplayName" and "[2].DisplayName".
                        // Each of these is captioned with the first result's map name at that
                        // index.
                        if (results[0].Count - matchColumns != 0) {
                            var newFields = CreateBaseGridFields();
                            matchColumns = results[0].Count;
                            for (var i = 0; i < matchColumns; i++) {
                                var f = new FieldInfo("[" + i.ToString(CultureInfo.InvariantCulture) + "].DisplayName",
                                    results[0][i].ExternalMap.MapName, typeof (string), true);
                                if (!newFields.Contains(f)) newFields.Add(f);
                            }
                            //Figure out what fields need to actually be updated.
                            var oldFields = gridMapMatches.Fields;
                            // Fields are reassigned only if their set changed. If the old fields
                            // are not a prefix of the new ones (for example, the count dropped
                            // from 5 to 3), the row list is also fully replaced.
                            if (!oldFields.ContainsSameElements(newFields, FieldInfo.COMPARER)) {
                                if (updateAllFields == false &&
                                    !AreNewFieldsAppendedOnly(oldFields, newFields)) {
                                    //Force to update all fields if the new fields aren't appended on the existing
                                    updateAllFields = true;
                                }
                                gridMapMatches.Fields = newFields;
                            }
                        } else {
                            // Same column count: only a map set change can rename columns, so
                            // captions are refreshed in place. Match i's column is at index 3 + i,
                            // after the three base fields.
                            if ((updatedItems & ExternalFileItems.SelectedMapSet) > 0) {
                                //Refresh on fields having minor changes or adding some new fields.
                                var baseFields = CreateBaseGridFields();
                                for (var i = 0; i < results[0].Count; i++) {
                                    if (!string.Equals(gridMapMatches.Fields[baseFields.Count + i].Caption,
                                        results[0][i].ExternalMap.MapName)) {
                                        gridMapMatches.Fields[baseFields.Count + i].Caption =
                                            results[0][i].ExternalMap.MapName;
                                    }
                                }
                            }
                        }
                    } else {
                        // Simple mode shows only Criterion, Example Value and Matches.
                        gridMapMatches.Fields = CreateBaseGridFields();
                        matchColumns = 0;
                    }

                    SetGridViewItems(results, updateAllFields);
                    gridMapMatches.AutoFitColumns(null, false);
                }
            } else {
                gridMapMatches.Visible = false;
            }
        }

        /// <summary>
        /// Returns true when every old field matches, by `FieldInfo.COMPARER`, the new field at the
        /// same index. For example, [A,B,C] to [A,B,C,D] gives true, while [A,B,C] to [A,C,D] gives
        /// false. A null old list counts as appended-only, and a null or shorter new list does not.
        /// </summary>
        private static bool AreNewFieldsAppendedOnly(FieldList oldFields,
                                                     FieldList newFields) {
            if (oldFields == null) return true;
            if (newFields == null) return false;
            if (newFields.Count < oldFields.Count) return false;
            for (var i = 0; i < oldFields.Count; i++) {
                if (!FieldInfo.COMPARER.Equals(oldFields[i], newFields[i])) return false;
            }
            return true;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "No way to break this down.")]
        private static FieldList GetNewAddedFields(FieldList oldFields,
                                                   FieldList newFields) {
            var addedFields = new FieldList();
            foreach (var newField in newFields) {
                var exist = false;
                foreach (var oldField in oldFields) {
                    if (FieldInfo.COMPARER.Equals(newField, oldField)) {
                        exist = true;
                        break;
                    }
                }
                if (!exist) addedFields.Add(newField);
            }
            return addedFields;
        }

        /// <summary>
        /// Returns the criterion of each selected row, in the grid's selection order.
        /// </summary>
        private IList<MatchCriteria> GetCriteria() {
            return gridMapMatches.SelectedItems.Cast<MatchResults>().Select(selectedItem => selectedItem.Criterion).ToList();
        }

        /// <summary>
        /// `resultsUpdating` stays true for the whole body and is cleared in `finally`, even on an
        /// early return or an exception.
        /// </summary>
        private void SetGridViewItems(IList<MatchResults> results,
                                      bool updateAllFields) {
            resultsUpdating = true;
            try {
                if (results == null) {
                    resultList.Clear();
                    gridMapMatches.SelectedItems = null;
                    resultsUpdating = false;
                    return;
                }
                // An identical sequence of result objects leaves the rows and the selection
                // untouched.
                if (results.SequenceEqual(resultList)) {
                    //No need to update.
                    return;
                }
                // Rows are replaced when forced or when the count differs. Otherwise the existing
                // row objects are kept and each takes, by position, the `Matches` of the incoming
                // result.
                if (updateAllFields || resultList.Count != results.Count) {
                    resultList.Clear();
                    foreach (var matchResults in results) {
                        resultList.Add(matchResults);
                    }
                } else {
                    var i = 0;
                    foreach (var matchResults in results) {
                        resultList[i].Matches = matchResults.Matches;
                        i++;
                    }
                }
                // Reselects the results flagged `IsSelected`. If none are flagged, the grid's
                // current selection is left as it is.
                var selected = results.Where(result => result.IsSelected).ToList();
                if (selected.Count > 0) {
                    gridMapMatches.SelectedItems = selected;
                    resultsUpdating = false;
                }
            }
            finally {
                resultsUpdating = false;
            }
        }

        /// <summary>
        /// Forwards to the control's Enabled, which the `EnabledChanged` handler then copies to the
        /// grid.
        /// </summary>
        bool IMapViewBase.Enabled {
            set { Enabled = value; }
        }
    }
}
