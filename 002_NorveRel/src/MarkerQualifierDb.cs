/*
 * Lists, for the map set that a given map belongs to, the marker qualifiers used by markers mapped
 * on tracks with order_no 0, either as name-to-display-text pairs or as the distinct values of one
 * qualifier. Each method opens its own connection, resolves the map set through MapDb.GetMapSetId,
 * and returns an empty collection if that lookup fails.
 */
using Qualara.Db;
using NorveRel.Common;
using NorveRel.Qualifier;
using System.Collections.Generic;

namespace NorveRel
{
    public class MarkerQualifierDb
    {
        public static Dictionary<string, string> GetMapSetQualifiers(NumId mapId)
        {
            Dictionary<string, string> markerQualDisplay = new Dictionary<string, string>();
            using (var crsDb = new QualaraDb(MapDb.ConnectionString, false, "Oracle.ManagedDataAccess.Client"))
            {
                // The query is built before the map set is resolved because the join fragment
                // needs the open connection.
                string query =
@"select distinct(mq.qual_name), nvl(qd.display_name,mq.qual_name) as display_text 
  from mk_mapping mg 
  inner join track t on mg.track_id = t.track_id 
  inner join mk_map m on m.map_id = t.map_id 
  inner join marker_qualifier mq on mq.marker_id = mg.marker_id " +
QualifierDb.JoinQualifierDisplay(crsDb, "mq.qual_name", QualifierTables.MARKER_QUALIFIER, "qd") +
@"where t.order_no = 0 and m.map_set_id = :mapSetId
  order by mq.qual_name";

                NumId mapSetId;
                // An unknown map gives an empty dictionary rather than an error.
                if (!MapDb.GetMapSetId(crsDb, mapId, out mapSetId))
                {
                    return markerQualDisplay;
                }
                using (var rs = QualaraDbHelper.SelectB(crsDb, query, "mapSetId", mapSetId))
                {
                    while (rs.NextRow())
                    {
                        string displayText = rs.GetString("display_text");
                        string qualName = rs.GetString("qual_name");
                        // Assigning through the indexer means a qual_name that appears in more
                        // than one row overwrites the earlier entry instead of throwing; an empty
                        // display text falls back to the qualifier name.
                        markerQualDisplay[qualName] = string.IsNullOrEmpty(displayText) ? qualName : displayText;
                    }
                }
            }
            return markerQualDisplay;
        }

        public static List<string> GetQualifierValues(string qualifier, NumId mapId)
        {
            List<string> values = new List<string>();
            using (var crsDb = new QualaraDb(MapDb.ConnectionString, false, "Oracle.ManagedDataAccess.Client"))
            {
                NumId mapSetId;
                if (!MapDb.GetMapSetId(crsDb, mapId, out mapSetId))
                {
                    return values;
                }
                // Only values of the named qualifier are returned, deduplicated by distinct and
                // sorted by value.
                const string query = 
@"select distinct(mq.qual_value) from mk_mapping mg 
inner join track t on mg.track_id = t.track_id 
inner join mk_map m on m.map_id = t.map_id 
inner join marker_qualifier mq on mq.marker_id = mg.marker_id 
where mq.qual_name = :qualifier and t.order_no = 0 and m.map_set_id = :mapSetId
order by mq.qual_value";
                using (var rs = QualaraDbHelper.SelectB(crsDb, query, "qualifier", qualifier, "mapSetId", mapSetId))
                {
                    while (rs.NextRow())
                    {
                        values.Add(rs.GetString("qual_value"));
                    }
                }
            }
            return values;
        }
    }
}
