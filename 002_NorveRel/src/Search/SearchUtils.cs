/*
 * Helpers that turn user input into search queries and database rows into hits. Validate fills in
 * a query in place: it splits the keyword string when no array is given, parses IDs for ID
 * searches, then passes the query to the handler registered for its subject and topic pair.
 * PopulateMarkerSearchHit copies a result row onto a marker hit and shifts its positions into
 * storage coordinates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Qualara.Db;
using NorveRel.CommonModels;

namespace NorveRel.Search
{
    public static class SearchUtils
    {
        private static readonly char[] SEPARATOR = new[] {','};

        public static IList<IDropdownItem> FilterSelectedItems(IList<IDropdownItem> allItems,
            IEnumerable selectedValues)
        {
            var selectedItems = new List<IDropdownItem>();
            // The output follows the order of selectedValues, taking the first item whose Value
            // equals each one. A value with no match adds nothing, and a repeated value adds its
            // item again.
            foreach (object value in selectedValues)
            foreach (IDropdownItem item in allItems)
            {
                if (!Equals(item.Value, value)) continue;
                selectedItems.Add(item);
                break;
            }

            return selectedItems;
        }

        public static string[] SplitKeywords(string text)
        {
            // Null gives an empty array. For example, " a, ,b ," gives ["a", "b"], because entries
            // that are blank after trimming are dropped too.
            return text == null ? new string[0] :
                text.Split(SEPARATOR, StringSplitOptions.RemoveEmptyEntries)
                    .Select(k => k.Trim()).Where(k => !string.IsNullOrEmpty(k)).ToArray();
        }

        public static IEnumerable<T> RemoveDefaultValue<T>(IEnumerable values, T defaultValue)
        {
            // OfType drops elements that are not T, including nulls, before values equal to the
            // default are filtered out.
            return values.OfType<T>().Where(v => !Equals(v, defaultValue));
        }


        public static IEnumerable<T> RemoveDefaultValueSafe<T>(this IEnumerable values, T defaultValue)
        {
            return values == null ? Enumerable.Empty<T>() : RemoveDefaultValue(values, defaultValue);
        }

        internal static void PopulateMarkerSearchHit(MarkerSearchHit hit, QualaraResultSet rs)
        {
            var unit = rs.GetString("distance_unit");

            double? start = rs.GetDoubleNullable("map_start_pos");
            double? stop = rs.GetDoubleNullable("map_end_pos");

            hit.Organism = rs.GetString("organism_name");
            hit.MapSetName = rs.GetString("map_set_name");
            hit.MapName = rs.GetString("map_name");
            hit.MapId = rs.GetNumIdNullable("map_id");
            hit.MapSetId = rs.GetNumIdNullable("map_set_id");
            hit.Score = rs.GetDoubleNullable("score");

            hit.TrackId = rs.GetNumIdNullable("track_id");
            hit.TrackName = rs.GetString("track_name");
            hit.TrackType = rs.GetString("track_type");

            hit.MappingId = rs.GetNumIdNullable("mapping_id");

            double valueToReport;

            // Position text is set only when a start exists. End is converted either way, so a row
            // with only an end gets End but no Start or Position.
            if (start != null)
            {
                // Convert from 1-based inclusive for reference into storage coordinate system
                hit.Start = SearchUtils.ToZeroBased(start, unit);
                // The location text gets the database values before conversion, while Start holds
                // the shifted value; for example, a start of 100 bp is stored as Start 99.
                valueToReport = (double) start;
                hit.Position = ModelUtils.GetLocationText(valueToReport, stop, unit);
            }

            // Convert from 1-based inclusive for reference into storage coordinate system
            hit.End = SearchUtils.ToZeroBased(stop, unit);

            hit.DistanceUnit = unit;
        }


        public static double? ToZeroBased(this double? coord, string distanceUnit)
        {
            // Reverses SearchHit.ToDisplayCoords: base-pair coordinates drop by one, other units
            // stay the same, and null stays null.
            return coord == null ? null : "bp".Equals(distanceUnit) ? coord - 1.0 : coord;
        }


        public static void SplitKeywordList(IEnumerable<string> listInputKeywords,
            out IList<string> listWildCard, out IList<string> listNoWildCard)
        {
            listNoWildCard = new List<string>();
            listWildCard = new List<string>();
            foreach (string word in listInputKeywords)
            {
                string loweredWord = word.Trim().ToLowerInvariant();
                // A word with '*' anywhere goes to the first output list and every other word goes
                // to the second; both lists hold the trimmed, lowercased form.
                if (word.Contains("*"))
                {
                    listWildCard.Add(loweredWord);
                }
                else
                {
                    listNoWildCard.Add(loweredWord);
                }
            }
        }


        public static bool Validate(SearchQuery query)
        {
            // An existing KeywordsArray is kept as it is, even when empty. Keywords is split only
            // when the array is missing, and an empty result makes the query invalid.
            if (query.KeywordsArray == null)
            {
                query.KeywordsArray = SplitKeywords(query.Keywords);
                if (query.KeywordsArray.Length == 0)
                {
                    query.SetInvalid("No keywords");
                    return false;
                }
            }

            // For ID searches, Ids come from the keywords unless already set. Keywords that fail
            // NumId.TryParse are skipped, so the query fails only when none of them parse.
            if (query.Topic == SearchTopic.ID && query.Ids == null)
            {
                query.Ids = ParseIds(query.KeywordsArray);
                if (query.Ids.Count == 0)
                {
                    query.SetInvalid("No valid IDs");
                    return false;
                }
            }

            var pair = new SearchPair(query.Subject, query.Topic);
            // Subject and topic together pick the handler, and that handler's own Validate gives
            // the final answer.
            if (!CrsDbSearchDao.SearchHandlers.TryGetValue(pair, out SearchHandler listers))
            {
                query.SetInvalid($"No search handlder for {pair.Subject}.{pair.Topic}");
                return false;
            }

            return listers.Validate(query);
        }

        private static IList<NumId> ParseIds(IEnumerable<string> keywords)
        {
            var list = new List<NumId>();
            if (keywords != null)
            {
                foreach (var keyword in keywords)
                {
                    NumId id = default;
                    if (NumId.TryParse(keyword, out id))
                    {
                        list.Add(id);
                    }
                }
            }

            return list;
        }
    }
}
