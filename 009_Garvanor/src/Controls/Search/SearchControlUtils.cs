/*
 * Builds the text shown above search results and handles small tasks on the results grid.
 * FormatResultsLabel picks a label from the row count, total hits and row limit, and shortens the
 * keywords through FormatKeywordResult. The overload taking a search result also appends the map
 * set and map constraints from BuildConstraintsLabel. The remaining helpers read hits from grid
 * rows or the selection, copy the grid, set a zoom region from a hit and auto-fit columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveRel.Search;
using TorleNex.Grid;
using Qualara.Common;
using static NorveRel.CommonModels.Maps;
using System.Windows.Forms;
using NorveRel;
using System.Collections;
using Garvanor.Tiles;

namespace Garvanor.Controls.Search
{
    public static class SearchControlUtils
    {

        public static string FormatResultsLabel(int count, string keywords, int maxRows = -1, int totalHits = 0, long searchTimeMillisec = 0)
        {
            string resultLabel = "";

            if (count > 0)
            {
                // Fewer rows than total hits means the list was cut short, so both numbers are
                // shown; count 100 with totalHits 2500 gives "Showing first 100 from  2,500
                // results".
                if (count < totalHits)
                {
                    resultLabel = String.Format("Showing first {0:N0} from  {1:N0} results for '{2}'",
                        count, totalHits, FormatKeywordResult(keywords, 25));
                }
                else if (maxRows > 0 && count == maxRows)
                {
                    // When the row limit is reached and no larger total is known, the label can
                    // only say the list may be cut short; the keywords are shortened to 25
                    // characters instead of 40.
                    resultLabel = String.Format("Showing first {0:N0} results for '{1}'",
                      count, FormatKeywordResult(keywords, 25));
                }
                else
                {
                    resultLabel = String.Format("{0:N0} results for '{1}'",
                        count, FormatKeywordResult(keywords, 40));
                }
            }
            else
            {

                resultLabel = String.Format("No results for '{0}'",
                    FormatKeywordResult(keywords, 40));
            }
            return resultLabel;
        }

        public static string FormatKeywordResult(string keywords, int resultLength)
        {
            string result = string.Empty;
            if (string.IsNullOrEmpty(keywords))
            {
                return result;
            }

            // Keyword text like "abc (5 keywords, click to edit)" loses the ", click to edit)"
            // suffix and then its last "(", giving "abc 5 keywords".
            if (keywords.Contains("(") && keywords.EndsWith(", click to edit)"))
            {
                result = keywords.Substring(0, keywords.Length - ", click to edit)".Length);
                result = result.Remove(result.LastIndexOf("("), 1);
            }
            else
            {
                result = keywords;
            }

            // Text as long as the limit or longer keeps resultLength minus 4 characters plus
            // "....", so the result has exactly resultLength characters; with limit 25 a
            // 30-character text keeps its first 21.
            result = result.Length >= resultLength ? result.Substring(0, resultLength - "....".Length) + "...." : result;

            return result;
        }

        internal static string FormatResultsLabel(ISearchResult result, int maxRows)
        {
            string resultLabel = FormatResultsLabel(result.Hits == null ? 0 : result.Hits.Count,
                result.Query.Keywords, maxRows, result.TotalHits, result.SearchTimeMillisec);
            string constraintsLabel = BuildConstraintsLabel(result.Query);
            if (!string.IsNullOrEmpty(constraintsLabel))
            {
                resultLabel += "    Additional Constraints: " + constraintsLabel;
            }
            return resultLabel;
        }

        public static string BuildConstraintsLabel(SearchQuery query)
        {
            // Each of the three query fields is added only when non-empty, in a fixed order, and
            // the parts are joined with ", ".
            var constraints = new List<string>();
            if (!string.IsNullOrEmpty(query.MapSetName))
            {
                constraints.Add(string.Format("Map Set Name is '{0}'", query.MapSetName));
            }
            if (!string.IsNullOrEmpty(query.MapSetAccession))
            {
                constraints.Add(string.Format("Map Set Accession is '{0}'", query.MapSetAccession));
            }
            if (!string.IsNullOrEmpty(query.MapName))
            {
                constraints.Add(string.Format("Map Name is '{0}'", query.MapName));
            }
            return constraints.JoinString(", ");
        }

        internal static T ExtractHit<T>(DataGridViewRow row) where T : class
        {
            var item = row.DataBoundItem;
            // Rows with no bound item, or bound to another type, yield null instead of failing on
            // the cast.
            if (item == null || !(item is T))
            {
                return null;
            }
            return (T)item;
        }

        internal static T GetSingleSelectedHit<T>(QuickSearchGridEx grid) where T: SearchHit
        {
            // Only the first selected item is used; null comes back when nothing is selected or
            // that hit lacks a map set id or map id, so a non-null result always carries both ids.
            var hits = grid.GetSelectedItems<T>();
            if (hits == null || hits.Count < 1)
            {
                return null;
            }
            var hit = hits[0];
            if (!hit.MapSetId.HasValue || !hit.MapId.HasValue)
            {
                return null;
            }
            return hit;
        }

        public static bool CopyToClipboard(QuickSearchGridEx grid)
        {
            if (grid.CopyToClipboard(true, false))
            {
                MessageBox.Show("The results have been copied to the clipboard. \r\nYou can now paste them into an Excel file.\r\nTo copy selected rows only use Ctrl-C");
                return true;
            }
            MessageBox.Show("No results to copy");
            return false;
        }

        public static void SetZoomRegion(this ShowMapInfo info, SearchHit hit)
        {
            // With no hit or no start the existing ZoomRegion is left unchanged; a hit without an
            // end gives a zero-length region at its start.
            if (hit != null && hit.Start != null)
            {
                var start = hit.Start.Value;
                var end = hit.End == null ? start : hit.End.Value;
                info.ZoomRegion = new IntervalD(start, end);
            }
        }

        
        public static void AutoFitColumns(QuickSearchGridEx grid)
        {
            var itemsCollection = grid.Items as ICollection;
            // Columns are auto-fitted only when the items form a collection of fewer than 100
            // entries; larger or non-collection item sources keep their widths.
            if (itemsCollection != null && itemsCollection.Count < 100)
            {
                grid.AutoFitColumns(null, false);
            }
        }
    }
}
