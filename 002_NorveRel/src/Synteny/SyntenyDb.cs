using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NorveRel.Plate;
using NorveRel.Tree;
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;

namespace NorveRel.Synteny {
    /// <summary>
    /// Various static utility methods for working with map comparison databases.
    /// </summary>
    public class SyntenyDb {
        /// <summary>
        /// Returns true if the given map comparison database has the column track_connector.element_color.
        /// </summary>
        /// <param name="db">A non-null open map comparison database.</param>
        /// <returns>true iff track_connector.element_color exists.</returns>
        public static bool HaveRibbonColor(QualaraDb db) {
            return QualaraDbHelper.ColumnsExist(db, "track_connector", "element_color");
        }

        /// <summary>
        /// Returns true if the given map comparison database has the column track_connector.to_map_id.
        /// </summary>
        /// <param name="db">A non-null open map comparison database.</param>
        /// <returns>true iff track_connector.to_map_id exists.</returns>
        public static bool HaveMapIdColumn(QualaraDb db) {
            return QualaraDbHelper.ColumnsExist(db, "track_connector", "to_map_id");
        }

        /// <summary>
        /// Extracts and parses the RGB color from track_connector.element_color, if that column exists.
        /// </summary>
        /// <param name="rs">The result set to read from.</param>
        /// <param name="columnName">The element color column to read from: usually "element_color", but may also be "top_color" or "bottom_color".</param>
        /// <returns>The ribbon color, or 0 color could not be parsed.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static int GetRibbonColorArgb(QualaraResultSet rs, string columnName = "element_color") {
            // A missing or null column value yields 0, which callers treat as "no color".
            string colorString = rs.GetString(columnName);
            if (!string.IsNullOrEmpty(colorString)) {
                ColorRGB c = ColorRGB.FromString(colorString);
                // An empty parse result also maps to 0, so 0 doubles as "no color" for every
                // caller.
                if (!c.IsEmpty()) {
                    // Alpha is forced to 255, so a parsed color is always fully opaque and never
                    // equals 0.
                    return c.ToArgb(255);
                }
            }
            return 0;
        }

        /// <summary>
        /// Gets the connected tracks with intervals of all ribbons referencing the given track.
        /// </summary>
        /// <param name="db">A non-null open map comparison database.</param>
        /// <param name="fromTrackId">Optional track to search. INVALID_ID to select all tracks for the two specified maps.</param>
        /// <param name="fromMapId">The 'from' map, if <paramref name="fromTrackId"/> is not provided.</param>
        /// <param name="toMapId">The 'to' map, if <paramref name="fromTrackId"/> is not provided.</param>
        /// <returns>A list of <see cref="TrackRibbonList"/>, excluding duplicates. One list per linked pair of tracks.</returns>
        public static IList<TrackRibbonList> LoadTrackConnectors(QualaraDb db, NumId fromTrackId, NumId fromMapId, NumId toMapId) {
            // Null, not an empty list, signals that the database has no ribbons table at all;
            // callers distinguish the two.
            if (!QualaraDbHelper.TablesExist(db, "track_connector")) {
                return null;
            }
            
            bool haveColor = HaveRibbonColor(db);
            // The per-row map column is read only when no target map was passed; otherwise every
            // row takes toMapId, or in a map-pair query the map of its own to track.
            bool haveMapId = !toMapId.IsValid && HaveMapIdColumn(db);
                
            bool haveFrom = fromTrackId.IsValid;
            
            string sql = "select \n" +
              "  t.track_connector_id, t.display_name, \n" +
              "  t.from_track_id, t.to_track_id, \n" +
              "  t.from_start_pos, t.from_end_pos, \n" + 
              "  t.to_start_pos, t.to_end_pos ";
            if (haveColor) {
                sql += ",\n  t.element_color";
            }
            if (haveMapId) {
                sql += ",\n  t.to_map_id";
            }
                // Find all tracks this ribbon connects to
            var otherTrackIds = new HashSet<NumId>();
            var otherTrackMapIds = new Dictionary<NumId, NumId>();
            object[] sqlParam;
            if (haveFrom) {
                // The same track is matched on either end, so rows can come back with this track
                // as the to side; LoadSyntenyTrack flips those.
                sql += "\nfrom track_connector t where (t.from_track_id = :t or t.to_track_id = :t)";
                sqlParam = new object[] { "t", fromTrackId };
            }
            else {
                // Both directions between the two maps are accepted, so one pair of maps yields
                // ribbons stored either way round.
                sql += ",\n  tr2.map_id as tr2_map_id" +
                    "\nfrom track_connector t, track tr1, track tr2 where t.from_track_id = tr1.track_id" +
                    "   and t.to_track_id = tr2.track_id" +
                    "   and (" +
                    "    (tr1.map_id = :fromMapId and tr2.map_id = :toMapId) or " +
                    "    (tr2.map_id = :fromMapId and tr1.map_id = :toMapId)) ";
                sqlParam = new object[] { "fromMapId", fromMapId, "toMapId", toMapId };
            }
            // Sorting by the track pair keeps each pair's rows together, which the grouping below
            // relies on. Within a pair, rows are ordered by from start position.
            sql += "order by t.from_track_id, t.to_track_id, ";
            // This checks the column directly rather than using haveMapId, so the sort key can
            // include to_map_id even when it is not selected.
            if (HaveMapIdColumn(db)) {
                sql += "t.to_map_id, ";
            }
            sql += "t.from_start_pos ";
            
            IList<TrackRibbonList> trackLists;
            using (QualaraResultSet rs = QualaraDbHelper.SelectB(db, sql, sqlParam)) {
                // A new group starts whenever the from/to track pair changes from the previous
                // row, so unsorted input would split one pair into several lists.
                trackLists = rs.AggregateByGroup(
                    rs2 => {
                        NumId rowFromTrackId = rs2.GetNumId("from_track_id");
                        // A null to track becomes INVALID_ID; such a list has no target track to
                        // resolve a map for.
                        NumId toTrackId = rs2.GetNumIdNullable("to_track_id") ?? NumId.INVALID_ID;
                        NumId rowToMapId = haveMapId ? rs2.GetNumId("to_map_id") : (haveFrom ? toMapId : rs2.GetNumId("tr2_map_id"));
                        // A valid target track with no known map is queued so its map can be
                        // looked up in the track table below.
                        if (toTrackId.IsValid && !rowToMapId.IsValid) {
                            otherTrackIds.Add(toTrackId);
                        }
                        // With no from map given, this row's from track is queued so its map can
                        // be looked up below.
                        if (!fromMapId.IsValid) {
                            otherTrackIds.Add(rowFromTrackId);
                        }
                        // FromMapId always starts invalid here and is filled, if at all, by the
                        // track lookup below.
                        return new TrackRibbonList(rowFromTrackId, toTrackId, NumId.INVALID_ID, rowToMapId, new List<TrackConnectorRibbon>());
                    },
                    (rs2, trl) => trl.FromTrackId == rs2.GetNumId("from_track_id")
                        && trl.ToTrackId == rs2.GetNumId("to_track_id"),
                    (trl, rs2) => {
                        trl.Ribbons.Add(CreateTrackConnectorRibbon(rs2, haveColor));
                        return trl;
                    }
                ).ToList();
            }

            // Look up the corresponding map IDs for ribbons where track_connector.to_track_id is not valid.
            // These are track references to the background-genome dataset, so the track IDs refer to tracks
            // within the background-genome file, not within the comparison file.
            if (otherTrackIds.Count > 0) {
                // Ids are queried in chunks so a large id set is not placed into a single IN
                // clause.
                foreach (IEnumerable<NumId> trackSubset in QueryUtils.SplitInClause(otherTrackIds)) {
                    using (QualaraResultSet rs = QualaraDbHelper.SelectB(db, @"
SELECT
track_id
, map_id
FROM track
WHERE track_id in (:t<list(numid)>)", "t", trackSubset.ToList())) {
                        while (rs.NextRow()) {
                            // A later row for the same track overwrites an earlier one; the last
                            // map id read wins.
                            otherTrackMapIds[rs.GetNumId(0)] = rs.GetNumId(1);
                        }
                    }
                }
                for (int i = 0; i < trackLists.Count; i++) {
                    TrackRibbonList trl = trackLists[i];
                    NumId fromMapId2 = trl.FromMapId;
                    NumId toMapId2 = trl.ToMapId;
                    bool change = false;
                    // TryGetValue writes its out value even on a miss, so the locals hold defaults
                    // afterward. The change flag decides whether they are used.
                    if (!trl.FromMapId.IsValid && otherTrackMapIds.TryGetValue(trl.FromTrackId, out fromMapId2)) {
                        change = true;
                    }
                    if (!trl.ToMapId.IsValid && otherTrackMapIds.TryGetValue(trl.ToTrackId, out toMapId2)) {
                        change = true;
                    }
                    if (change) {
                        // The list is rebuilt rather than edited, and the existing ribbon list is
                        // reused as is.
                        trackLists[i] = new TrackRibbonList(trl.FromTrackId, trl.ToTrackId, fromMapId2, toMapId2, trl.Ribbons);
                    }
                }
            }
            
            return trackLists;
        }
        
        /// <summary>
        /// Reads a track_connector row and returns a TrackConnectorRibbon.
        /// </summary>
        /// <param name="rs">The result set with the cursor positioned at the row to read from.</param>
        /// <param name="haveColor">Whether the track_connector.element_color is present or not.</param>
        /// <returns>A new TrackConnectorRibbon instance.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static TrackConnectorRibbon CreateTrackConnectorRibbon(QualaraResultSet rs, bool haveColor) {
            // Without the color column every ribbon gets 0, meaning no color.
            int colorArgb = haveColor ? GetRibbonColorArgb(rs, "element_color") : 0;
            return new TrackConnectorRibbon(
                rs.GetNumId("track_connector_id"),
                rs.GetString("display_name"),
                ReadSpan(rs, "from_start_pos", "from_end_pos"),
                ReadSpan(rs, "to_start_pos", "to_end_pos"),
                colorArgb);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static DoubleLightInterval ReadSpan(QualaraResultSet rs, string startCol, string endCol) {
            // Stored positions are 1-based and are shifted to 0-based here; for example a stored
            // 1..100 becomes 0..99.
            double start = rs.GetDouble(startCol) - 1.0;
            // A null end gives a zero-length interval at start; the null propagates through the
            // subtraction before ?? applies.
            double end = (rs.GetDoubleNullable(endCol) - 1.0) ?? start;
            return new DoubleLightInterval(start, end);
        }

        /// <summary>
        /// Gets the connected tracks with intervals of all ribbons referencing the given track.
        /// </summary>
        /// <param name="db">A non-null open map comparison database.</param>
        /// <param name="fromTrackId">The track to search. Required.</param>
        /// <returns>A list of <see cref="TrackRibbonList"/>, excluding duplicates. One list per linked pair of tracks.</returns>
        public static IList<TrackRibbonList> LoadSyntenyTrack(QualaraDb db, NumId fromTrackId) {
            IList<TrackRibbonList> lists = LoadTrackConnectors(db, fromTrackId, NumId.INVALID_ID, NumId.INVALID_ID);
            // Null is passed straight through, keeping "no table" separate from "no ribbons".
            if (lists == null) { // no track_connector table?
                return null;
            }
            var l = new List<TrackRibbonList>(lists.Count);
            foreach (TrackRibbonList i in lists) {
                // Lists are normalized so the requested track is always on the from side.
                if (Equals(i.FromTrackId, fromTrackId)) {
                    l.Add(i);
                }
                else if (Equals(i.ToTrackId, fromTrackId)) {
                    l.Add(FlipRibbons(i));
                }
                else {
                    // Both ends not matching the track should not happen given the query filter;
                    // such a list is logged and dropped.
                    Trace.TraceError("Unexpected ribbon list: " + i);
                }
            }
            return l;
        }

        /// <summary>
        /// This swaps tracks, maps and each ribbon's spans while keeping the id, name and color. A
        /// null ribbon list stays null.
        /// </summary>
        private static TrackRibbonList FlipRibbons(TrackRibbonList list) {
            TrackConnectorRibbon[] ribbons;
            if (list.Ribbons != null) {
                ribbons = new TrackConnectorRibbon[list.Ribbons.Count];
                int i = 0;
                foreach (TrackConnectorRibbon j in list.Ribbons) {
                    ribbons[i] = new TrackConnectorRibbon(j.TrackConnectorId, j.DisplayName, j.ToSpan, j.FromSpan, j.ColorArgb);
                    ++i;
                }
            }
            else {
                ribbons = null;
            }
            return new TrackRibbonList(list.ToTrackId, list.FromTrackId, list.ToMapId, list.FromMapId, ribbons);
        }
    }
}
