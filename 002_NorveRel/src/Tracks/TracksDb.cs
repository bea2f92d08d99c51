/*
 * Static helpers over the TRACK_OPTIONS and track_tree tables that each take the QualaraDb to run
 * on. They read track options, list a map set's track names, find or create parent group nodes,
 * and drop the TRACK_OPTIONS primary key for the search options upgrade.
 */
using System.Collections.Generic;
using System.Data;
using Qualara.Collections.Generic;
using Qualara.Db;
using JetBrains.Annotations;
using static Qualara.Db.QualaraDbHelper;

namespace NorveRel.Tracks
{
    public class TrackOptions
    {
        public string TrackName { get; set; }
        public NumId? MapSetId { get; set; }
        public bool HasQuality { get; set; }
        public bool IsMultiMap { get; set; }
        public NumId? ReferenceTrackId { get; set; }
        /// <summary>
        /// GetTrackOptions never fills this property, so it stays false there.
        /// </summary>
        public bool SkipIndexing { get; set; }
    }
    
    public static class TracksDb
    {
        public const string TRACK_OPTIONS_TABLE_NAME = "TRACK_OPTIONS";

        public static bool DropPrimaryKeyForTrackOptions(QualaraDb db)
        {
            var queries = new List<string>();
            switch (db.DbProvider)
            {
                // Only SQLite and MySQL get a statement; other providers run nothing and return
                // true.
                case QualaraDbProvider.SQLite:
                    queries.Add("ALTER TABLE TRACK_OPTIONS DROP PRIMARY KEY");
                    break;
                case QualaraDbProvider.MySQL:
                    queries.Add("DROP INDEX IF EXISTS `PRIMARY` ON TRACK_OPTIONS");
                    break;
            }
            try
            {
                foreach (var query in queries)
                {
                    db.DmlB(query);
                }
            }
            catch
            {
                // Any exception from the drop is turned into false.
                return false;
            }
            return true;
        }

        [NotNull]
        public static IList<TrackOptions> GetTrackOptions([NotNull] QualaraDb db)
        {
            var options = new List<TrackOptions>();
            // Missing table gives an empty list; the integer flags count as true when greater than
            // zero.
            if (QualaraDbHelper.TablesExist(db, TRACK_OPTIONS_TABLE_NAME))
            {
                using (var rs = db.SelectB($"select * from {TRACK_OPTIONS_TABLE_NAME}"))
                {
                    foreach (QualaraResultSet rec in rs)
                    {
                        options.Add(new TrackOptions
                        {
                            TrackName = rec.GetString("TRACK_NAME"),
                            MapSetId = rec.GetNumIdNullable("MAP_SET_ID"),
                            HasQuality = rec.GetInt32("HAS_QUALITY") > 0,
                            IsMultiMap = rec.GetInt32("IS_MULTI_MAP") > 0,
                            ReferenceTrackId = rec.GetNumIdNullable("REFERENCE_TRACK_ID"),
                        });
                    }
                }
            }
            return options;
        }

        [NotNull]
        public static IList<string> GetTrackNamesForMapset([NotNull] QualaraDb db, NumId mapSetId)
        {
            var ret = new List<string>();
            // Returns the distinct track names of tracks whose map belongs to the map set, joined
            // through map_id.
            using (var rs = db.SelectB(
                @"select distinct track_name tn from track join mk_map using(map_id) where map_set_id=:mapSetId",
                "mapSetId", mapSetId))
            {
                while (rs.NextResult())
                {
                    ret.Add(rs.GetString("tn"));
                }
            }
            return ret;
        }

        public static bool ParentGroupExists(QualaraDb db, string parentGroupName)
        {
            return db.ExistsB(
                "select 1 from track_tree where display_name=:groupName", "groupName", parentGroupName);
        }

        public static NumId GetParentGroupNodeId(QualaraDb db, string parentGroupName)
        {
            NumId ret;
            using (var rs = db.SelectB(
                "select node_id from track_tree where display_name=:groupName", "groupName", parentGroupName))
            {
                // Takes node_id of the first matching node, or INVALID_ID when none has this
                // display name.
                ret = rs.NextResult() ? rs.GetNumId(0) : NumId.INVALID_ID;
            }
            return ret;
        }

        public static NumId InsertParentGroup(QualaraDb db, string parentGroupName, out string reason)
        {
            var colLength = QualaraDbHelper.GetColumnLength(db, "track_tree", "display_name");
            // The name is checked against the column length read from the database; too long
            // returns INVALID_ID with reason filled, and reason is empty on the insert path.
            if (parentGroupName.Length > colLength)
            {
                reason = $"Parent group name is too long (>{colLength})";
                return NumId.INVALID_ID;
            }
            reason = "";
            // The group is inserted as a root node with a NULL parent, and the generated node_id
            // comes back through the out bind.
            return (NumId)QualaraDbHelper.InsertReturningB(db, 
                "insert into track_tree(parent_node_id,display_name) values(NULL,:displayName) returning node_id into :nodeId<numid,out>",
                "nodeId", "displayName", parentGroupName);
        }
    }
}
