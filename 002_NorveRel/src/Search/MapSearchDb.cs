/*
 * Queries active maps joined with their map sets and turns each row into a MapGridViewItem.
 * Lookups by map id or genome DNA id use fixed SQL with one bind variable. Keyword and field
 * searches build a SimpleQueryBuilder on QUERY_BASE, add WHERE clauses, and hand it to
 * ExecuteMapQuery, which appends the shared ordering and maps rows through CreateMapGridViewItem.
 * Every search is limited to ms.is_active = 1, and positions on base-pair maps are shifted from
 * the database's 1-based form to 0-based. GetGdnaInterval separately reads a genome DNA fragment's
 * range and shifts both ends down by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Query;
using NorveRel.CommonModels;
using NorveRel.Tree;

namespace NorveRel.Search
{
    public class MapSearchDb
    {
        /// <summary>
        /// Column list shared by every query here; CreateMapGridViewItem reads these columns by
        /// name, so renaming or dropping one breaks row mapping.
        /// </summary>
        private const string QUERY_COLS = "SELECT " +
                                          "ms.display_name, " +
                                          "ms.accession_no, " +
                                          "ms.distance_unit, " +
                                          "M.MAP_NAME, m.map_id, map_set_id, genome_dna_id, m.start_pos, m.end_pos, " +
                                          "m.start_pos, m.end_pos, " +
                                          "ms.map_type ";

        /// <summary>
        /// Public so other callers can start a SimpleQueryBuilder with the same columns and join;
        /// it has no WHERE or ORDER BY, which callers and ExecuteMapQuery append.
        /// </summary>
        public const string QUERY_BASE = QUERY_COLS +
                                         "from mk_map m " +
                                         "JOIN map_set ms USING (map_set_id) ";

        /// <summary>
        /// Sorts by case-insensitive map set name, then by the map's order within its set.
        /// </summary>
        private const string QUERY_ORDER_BY = "order by lower(ms.display_name), m.order_no";

        /// <summary>
        /// Looks up maps by one identifier whose meaning searchBy picks: ID matches m.map_id and
        /// GENOME_DNA_ID matches genome_dna_id. Any other topic throws ArgumentOutOfRangeException
        /// before the database is touched.
        /// </summary>
        public static List<MapGridViewItem> SearchMaps(IQualaraDbConnection conn, NumId id, SearchTopic searchBy)
        {
            var result = new List<MapGridViewItem>();
            string queryString = "";
            string paramName = "";

            switch (searchBy)
            {

                case SearchTopic.ID:
                    queryString = QUERY_COLS +
                                  "from mk_map m " +
                                  "JOIN map_set ms USING (map_set_id) " +
                                  "WHERE ms.is_active = 1 and map_id = :mapSetId " +
                                  "order by lower(ms.display_name), m.order_no";
                    // The bind name has to match the placeholder in the SQL text chosen in the
                    // same case.
                    paramName = "mapSetId";
                    break;
                case SearchTopic.GENOME_DNA_ID:
                    queryString = QUERY_COLS +
                                  "from mk_map m " +
                                  "JOIN map_set ms USING (map_set_id) " +
                                  "WHERE ms.is_active = 1 and genome_dna_id = :genomeDnaId " +
                                  "order by lower(ms.display_name), m.order_no";
                    paramName = "genomeDnaId";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("searchBy");
            }

            // The single bind variable named by paramName carries id into whichever query the
            // switch picked.
            using (var rs = conn.Db.SelectB(queryString, paramName, id))
            {
                while (rs.NextRow())
                {
                    result.Add(CreateMapGridViewItem(rs));
                }
            }
            return result;
        }

        /// <summary>
        /// Matches keywords against the map set display name, falling back to its accession where
        /// the name is null, optionally narrowed by map name. Passes true to ExecuteMapQuery
        /// because the keyword clause is always added.
        /// </summary>
        public static List<MapGridViewItem> SearchMapsByMapSet(IQualaraDbConnection conn, IEnumerable<string> mapSetKeywords,
            string mapName)
        {
            var query = new SimpleQueryBuilder(QUERY_BASE);
            query.AddWhere("ms.is_active = 1");
            query.AddWhere(
                query.CreateLikeStatement("nvl(ms.display_name, ms.accession_no)", mapSetKeywords, true));

            if (!string.IsNullOrEmpty(mapName))
            {
                AppendMapNameClause(query, mapName);
            }

            return ExecuteMapQuery(conn, query, true);
        }

        /// <summary>
        /// Overload that splits one keyword string with SearchUtils.SplitKeywords; a null mapName
        /// adds no map name clause.
        /// </summary>
        public static List<MapGridViewItem> SearchMapsByMapSet(IQualaraDbConnection conn, string mapSetKeywords,
            string mapName = null)
        {
            return SearchMapsByMapSet(conn, SearchUtils.SplitKeywords(mapSetKeywords), mapName);
        }

        /// <summary>
        /// Runs a prepared query with QUERY_ORDER_BY appended and the builder's bind variables.
        /// When haveClauses is false it returns an empty list without querying, so a search with no
        /// criteria never reads every active map.
        /// </summary>
        public static List<MapGridViewItem> ExecuteMapQuery(IQualaraDbConnection conn, SimpleQueryBuilder query,
            bool haveClauses)
        {
            var result = new List<MapGridViewItem>();
            if (haveClauses)
            {
                using (var rs = conn.Db.SelectB(query.BuildSql() + " " + QUERY_ORDER_BY, query.BuildBindVars()))
                {
                    while (rs.NextRow())
                    {
                        result.Add(CreateMapGridViewItem(rs));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Adds a keyword comparison on m.map_name bound as mapName; when the builder returns an
        /// empty clause the query is left unchanged.
        /// </summary>
        public static void AppendMapNameClause(SimpleQueryBuilder query, string mapName)
        {
            string mapNameClause = query.CreateKeywordComparisonClause("m.map_name", "mapName", mapName);
            if (!string.IsNullOrEmpty(mapNameClause))
            {
                query.AddWhere(mapNameClause);
            }
        }

        private static MapGridViewItem CreateMapGridViewItem(QualaraResultSet rs)
        {
            string distanceUnit = rs.GetString("distance_unit");
            double start = rs.GetDouble("start_pos");
            // End can be null; the lifted subtraction below keeps a null end null.
            double? end = rs.GetDoubleNullable("end_pos");

            if (Equals("bp", distanceUnit)) // database is 1-based, convert to 0-based
            {
                // A bp map stored as 1..1000 becomes 0..999; maps in any other unit keep their
                // stored values.
                start--;
                end = end - 1;
            }

            // A map without a genome DNA link gets NumId.INVALID_ID instead of null.
            var genomeDnaId = rs.GetNumIdNullable("genome_dna_id");

            // The nested MapSet initializer sets properties on the object the constructor already
            // assigned rather than creating one, so it relies on MapSet being non-null after
            // construction.
            var result = new MapGridViewItem(rs.GetNumId("map_id"), rs.GetString("map_name"),
                rs.GetNumId("map_set_id"), rs.GetString("display_name"), distanceUnit, (decimal) start,
                (decimal?) end)
            {
                GenomeDnaId = genomeDnaId ?? NumId.INVALID_ID,
                MapSet =
                {
                    Accession = rs.GetString("accession_no"),
                    MapType = Maps.MapTypeFromString(rs.GetString("map_type"))
                }
            };

            return result;
        }

        /// <summary>
        /// Field search over map set accession, map set name, map set id and map name, joined with
        /// AND. With exactMatch the text fields use case-insensitive equality; otherwise each goes
        /// through a keyword comparison clause.
        /// </summary>
        public static List<MapGridViewItem> SearchMaps(IQualaraDbConnection conn, string mapSetName, string mapSetAccession,
            string mapName, NumId? mapSetId, bool exactMatch)
        {
            // Trimming first makes whitespace-only input count as absent in the checks below.
            mapSetName = QualaraUtil.SafeTrim(mapSetName);
            mapSetAccession = QualaraUtil.SafeTrim(mapSetAccession);
            mapName = QualaraUtil.SafeTrim(mapName);

            // Set when any criterion is supplied, even if its keyword clause comes back empty; if
            // it stays false ExecuteMapQuery returns an empty list.
            bool haveClauses = false;

            var query = new SimpleQueryBuilder(QUERY_BASE);
            query.AddWhere("ms.is_active = 1");

            if (!string.IsNullOrEmpty(mapSetAccession))
            {
                if (exactMatch)
                {
                    query.AddWhere("lower(ms.accession_no) = lower(:mapSetAccession)", "mapSetAccession",
                        mapSetAccession);
                }
                else
                {
                    string clause = query.CreateKeywordComparisonClause("ms.accession_no", "mapSetAccession",
                        mapSetAccession);
                    if (!string.IsNullOrEmpty(clause))
                    {
                        query.AddWhere(clause);
                    }
                }
                haveClauses = true;
            }

            if (!string.IsNullOrEmpty(mapSetName))
            {
                if (exactMatch)
                {
                    query.AddWhere("lower(ms.display_name) = lower(:mapSetName)", "mapSetName", mapSetName);
                }
                else
                {
                    string clause = query.CreateKeywordComparisonClause("ms.display_name", "mapSetName", mapSetName);
                    if (!string.IsNullOrEmpty(clause))
                    {
                        query.AddWhere(clause);
                    }
                }
                haveClauses = true;
            }

            // The map set id is matched exactly whatever exactMatch says.
            if (mapSetId.HasValue)
            {
                query.AddWhere("map_set_id = :mapSetId", "mapSetId", mapSetId.Value);
                haveClauses = true;
            }

            if (!string.IsNullOrEmpty(mapName))
            {
                if (exactMatch)
                {
                    query.AddWhere("lower(m.map_name) = lower(:mapName)", "mapName", mapName);
                }
                else
                {
                    AppendMapNameClause(query, mapName);
                }
                haveClauses = true;
            }

            return ExecuteMapQuery(conn, query, haveClauses);
        }

        /// <summary>
        /// Returns a genome DNA fragment's start and end each shifted down by one, e.g. 1..500
        /// becomes 0..499, or null when no fragment has that id. Only the first row is read, by
        /// column position.
        /// </summary>
        public static Interval GetGdnaInterval(IQualaraDbConnection conn, NumId gdnaId)
        {
            using (var rs = conn.Db.SelectB("select start_pos, end_pos from genome_dna_frag where gdna_id=:gdnaId",
                "gdnaId", gdnaId))
            {
                if (rs.NextRow())
                {
                    return new Interval(rs.GetInt32(0) - 1, rs.GetInt32(1) - 1);
                }
            }

            return null;
        }
    }
}
